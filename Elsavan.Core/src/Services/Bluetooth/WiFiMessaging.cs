/*
 * Defines string names for WiFi message kinds (connection status, scan and read responses, signal
 * strength and access-point reads) as static fields reached through the type.
 */
using System.Net.NetworkInformation;

namespace Elsavan.Core.Services.Bluetooth
{
    /// <summary>
    /// Message Bus
    /// </summary>
    public class WiFiMessaging
    {
        /// <summary>
        /// Instances hold nothing; callers use the static fields directly.
        /// </summary>
        public WiFiMessaging()
        {

        }

        /// <summary>
        /// WiFi Connection
        /// </summary>
        public static string ConnectionStatus = "WiFi Connection Status";

        /// <summary>
        /// WiFi Scan Results
        /// </summary>
        public static string ScanResponse = "WiFi Scan Response";

        public static string ReadResponse = "WiFi Read Response";

        public static string SignalStrength = "WiFi Signal Strength";

        public static string ReadAccessPoints = "WiFi Read Access Points";
    }
}
