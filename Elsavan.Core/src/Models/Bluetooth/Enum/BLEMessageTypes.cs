/*
 * Lists four BLE message kinds; CharacteristicChanged is 0, the default.
 */
namespace Elsavan.Core.Models.Bluetooth.Enum
{
    public enum BLEMessageTypes
    {
        CharacteristicChanged,
        CharacteristicRead,
        CharacteristicWrite,
        DescriptorWrite
    }
}
