/*
 * Message keys the platform driver raises, each prefixed "BLEDevice_" so they stay apart from
 * BLEConstants. BLE_DEVICE_DISCOVERED and BLE_USER_INITIATED_CONNECTION_EVENT have no same-named
 * constant in BLEConstants; the other six do.
 */
namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// Message keys the platform driver (IBLEDeviceService) sends to BLEService.
    /// </summary>
    public static class BLEDeviceConstants
    {
        public const string BLE_STATE_CHANGED = "BLEDevice_StateChanged";
        public const string BLE_DEVICE_DISCOVERED = "BLEDevice_DeviceDiscovered";
        public const string BLE_DEVICE_DISCOVERED_RSSI = "BLEDevice_DeviceDiscoveredRSSI";
        public const string BLE_CHARACTERISTIC_CHANGED = "BLEDevice_CharacteristicChanged";
        public const string BLE_CHARACTERISTIC_READ = "BLEDevice_CharacteristicRead";
        public const string BLE_CHARACTERISTIC_WRITE = "BLEDevice_CharacteristicWrite";
        public const string BLE_DESCRIPTOR_WRITE = "BLEDevice_DescriptorWrite";
        public const string BLE_USER_INITIATED_CONNECTION_EVENT = "BLEDevice_UserInitiatedConnectionEvent";
    }
}
