/*
 * Lists three Wi-Fi security modes; Open is 0, the default value.
 */
namespace Elsavan.Core.Models.Bluetooth.WiFi
{
    public enum WiFiSecurity
    {
        Open,
        WEP,
        WPA_WPA2_PSK
    }
}
