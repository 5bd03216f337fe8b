/*
 * Declares one asynchronous method yielding a GATT profile, unlike IDeviceDataService's
 * synchronous one.
 */
using Elsavan.Core.Models.Bluetooth;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IFileManager
    {
        Task<GATT> GetGattProfile();
    }
}
