/*
 * Declares an async connectivity check; useThreashold defaults to true when omitted.
 */
using Elsavan.Core.Models;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IInternetConnectionStatus
    {
        Task<InternetConnectionStatusModel> IsInternetConnected(bool useThreashold = true);
    }
}
