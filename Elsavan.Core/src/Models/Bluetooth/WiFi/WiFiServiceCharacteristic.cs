/*
 * Custom WiFi service characteristics that share one 128-bit base, which differs from the
 * Bluetooth base UUID, so no 16-bit short forms are given for them. Only the first group changes,
 * counting from 00000601 through 00000608.
 */
namespace Elsavan.Core.Models.Bluetooth.WiFi
{
    /// <summary>
    /// WiFi Service characteristic UUIDs (lower case, as Android reports them).
    /// </summary>
    public static class WiFiServiceCharacteristic
    {
        public const string Version = "00000601-0000-1000-8000-ec55f9f5b963";
        public const string ScanControlPoint = "00000602-0000-1000-8000-ec55f9f5b963";
        public const string ScanResponse = "00000603-0000-1000-8000-ec55f9f5b963";
        public const string ReadSavedAP = "00000604-0000-1000-8000-ec55f9f5b963";
        public const string ConnectControlPoint = "00000605-0000-1000-8000-ec55f9f5b963";
        public const string DeleteSavedAP = "00000606-0000-1000-8000-ec55f9f5b963";
        public const string CreateUpdateSavedAP = "00000607-0000-1000-8000-ec55f9f5b963";
        public const string SignalStrength = "00000608-0000-1000-8000-ec55f9f5b963";
    }
}
