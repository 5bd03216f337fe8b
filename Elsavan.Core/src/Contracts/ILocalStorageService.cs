/*
 * Generic store for a single model; T must be a reference type.
 */
namespace Elsavan.Core.Contracts
{
    public interface ILocalStorageService<T> where T : class
    {
        void Clear();

        void Save(T model);

        T Load();
    }
}
