/*
 * Declares one parameterless CloseApplication call that returns a Task.
 */
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IMethods
    {
        Task CloseApplication();
    }
}
