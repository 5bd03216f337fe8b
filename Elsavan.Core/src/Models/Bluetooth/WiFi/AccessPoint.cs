namespace Elsavan.Core.Models.Bluetooth.WiFi
{
    /// <summary>
    /// A Wi-Fi network the module sees or has saved.
    /// </summary>
    public class AccessPoint
    {
        public int Index { get; set; }

        public bool AutoConnect { get; set; }

        public string SSID { get; set; }

        public string BSSID { get; set; }

        public int Channel { get; set; }

        public WiFiSecurity Security { get; set; }

        public short SignalStrength { get; set; }

        public string Passphrase { get; set; }

        public bool IsHidden { get; set; }

        /// <summary>
        /// The module sends the security type as the byte SaveAccessPoint writes.
        /// </summary>
        public void SetSecurity(byte value)
        {
            Security = (WiFiSecurity)value;
        }
    }
}
