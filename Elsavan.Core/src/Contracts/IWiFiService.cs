/*
 * Declares Wi-Fi control: signal strength, connection state, a list of AccessPoint entries, and
 * scan, connect, delete and save calls. Setup is the only asynchronous member.
 */
using Elsavan.Core.Models.Bluetooth.WiFi;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IWiFiService
    {
        int SignalStrength { get; }

        bool WiFiConnected { get; }

        List<AccessPoint> AccessPoints { get; }

        Task Setup();

        /// <summary>
        /// Like the other void calls here, this returns nothing, so any value read is not handed
        /// back by the call itself.
        /// </summary>
        void ReadServiceVersion();

        void ReadConnectionStatus();

        void StartControlPointScan();

        void StopControlPointScan();

        void ConnectControlPoint();

        void ConnectControlPoint(int index);

        void DisconnectControlPoint();

        void DeleteAccessPoint(int index);

        void DeleteAllAccessPoint();

        void SaveAccessPoint(AccessPoint accessPoint);

        void ReadAccessPoints();
    }
}
