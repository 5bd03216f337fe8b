/*
 * Message keys the Bluetooth service layer sends on to the app. Each value starts with "BLE_",
 * unlike the "BLEDevice_" keys in BLEConstants' sibling class, so same-named constants such as
 * BLE_STATE_CHANGED never collide between the two layers.
 */
namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// Message keys IBLEService sends to the message broker and the app.
    /// </summary>
    public static class BLEConstants
    {
        public const string BLE_DEVICE_DISCOVERED_RSSI = "BLE_DeviceDiscoveredRSSI";
        public const string BLE_STATE_CHANGED = "BLE_StateChanged";
        public const string MODULE_DISCONNECTED = "BLE_ModuleDisconnected";
        public const string BLE_CHARACTERISTIC_CHANGED = "BLE_CharacteristicChanged";
        public const string BLE_CHARACTERISTIC_READ = "BLE_CharacteristicRead";
        public const string BLE_CHARACTERISTIC_WRITE = "BLE_CharacteristicWrite";
        public const string BLE_DESCRIPTOR_WRITE = "BLE_DescriptorWrite";
    }
}
