/*
 * Declares one synchronous method that returns a GATT profile object.
 */
using Elsavan.Core.Models.Bluetooth;

namespace Elsavan.Core.Contracts
{
    public interface IDeviceDataService
    {
        GATT GetGattProfile();
    }
}
