/*
 * Lists four characteristic access kinds; Notify is 0 and therefore the default value.
 */
namespace Elsavan.Core.Models.Bluetooth
{
    public enum CharacteristicType
    {
        Notify,
        NotifyWrite,
        ReadOnly,
        ReadWrite
    }
}
