/*
 * Loads the GATT profile through the file manager on the first request and caches it, so later
 * calls return the same object without loading again.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.DeviceDataService))]

namespace Elsavan.Core.Services.Bluetooth
{
    public class DeviceDataService: IDeviceDataService
    {
        IFileManager _fileManager;
        GATT _gatt;
        public DeviceDataService()
        {
            _fileManager = Xamarin.Forms.DependencyService.Get<IFileManager>();
        }

        public GATT GetGattProfile() 
        {
            if (_gatt == null) 
            {
                // Blocks the caller until the asynchronous load finishes.
                _gatt = _fileManager.GetGattProfile().Result;
            }
            return _gatt;
        }

    }
}
