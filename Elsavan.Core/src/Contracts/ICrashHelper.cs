/*
 * Declares a single method, GetSystemLog, that returns a string.
 */
namespace Elsavan.Core.Contracts
{
    public interface ICrashHelper
    {
        string GetSystemLog();
    }
}
