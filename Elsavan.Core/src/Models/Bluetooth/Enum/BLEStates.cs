/*
 * Lists sixteen connection states, numbered from INACTIVE at 0 to BONDED at 15. INACTIVE is the
 * default value, and inserting a member renumbers every member after it.
 */
namespace Elsavan.Core.Models.Bluetooth.Enum
{
    public enum BLEStates
    {
        INACTIVE,
        SCANNING,
        TIMEOUT,
        DEVICE_FOUND,
        TARGET_DEVICE_FOUND,
        CONNECTING,
        CONNECTED,
        DISCOVERING_SERVICES,
        SERVICES_DISCOVERED,
        START_CONFIGURATION,
        CONFIGURING,
        COMMUNICATING,
        DISCONNECTING,
        DISCONNECTED,
        DISCONNECT,
        BONDED
    }
}
