using Elsavan.Core.Models.Bluetooth;

namespace Elsavan.Core.Services.Bluetooth
{
    /// <summary>
    /// Base of the GATT service wrappers: the profile entry of the service and the client
    /// characteristic configuration descriptor used to switch notifications.
    /// </summary>
    public class BluetoothGattService
    {
        protected GATTService _gattServiceInfo;
        protected bool _initialized;
        protected string _characteristicDescriptorUUID = "00002902-0000-1000-8000-00805f9b34fb";

        public BluetoothGattService()
        {
        }
    }
}
