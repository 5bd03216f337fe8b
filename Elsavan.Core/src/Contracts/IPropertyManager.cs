/*
 * Declares string key and value access through a setter and getter method pair.
 */
namespace Elsavan.Core.Contracts
{
    public interface IPropertyManager
    {
        void SetProperty(string key, string value);

        string GetProperty(string key);
    }
}
