/*
 * Describes the platform Bluetooth LE layer: scanning, connecting with or without an explicit
 * address, and reading, writing and subscribing to characteristics named by service and
 * characteristic UUID strings. Read, write and notification calls return nothing; their results
 * come back later as messages keyed by BLEDeviceConstants. A caller must therefore subscribe to
 * those messages before making the call.
 */
using Elsavan.Core.Models.Bluetooth;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    /// <summary>
    /// Platform Bluetooth LE driver that BLEService drives; it reports back through MessagingCenter
    /// with the BLEDeviceConstants keys.
    /// </summary>
    public interface IBLEDeviceService
    {
        bool IsBluetoothEnabled { get; }

        bool IsModuleConnected { get; }

        bool HadPreviousConnection { get; }

        void SetScanTimeout(int timeout);

        BLEDeviceInfo GetConnectedBLEDevice();

        Task BeginScanningForDevices();

        void StopScanningForDevices(bool sendmessage);

        List<string> GetDiscoveredDevices();

        void DiscoverServices();

        void ConnectToDevice();

        void ConnectToDevice(string deviceAddress);

        bool IsDeviceInRange(string deviceAddress);

        void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data);

        void ReadCharacteristic(string serviceuuid, string charuuid);

        void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify);

        void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate);

        /// <summary>
        /// showAlert defaults to true, so a caller that wants a silent disconnect has to pass
        /// false.
        /// </summary>
        Task Disconnect(bool showAlert = true);
    }
}
