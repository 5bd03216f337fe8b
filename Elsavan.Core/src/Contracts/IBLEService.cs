/*
 * Declares the Bluetooth LE contract: state flags, scanning, connection, GATT characteristic read,
 * write and notification calls, and a range check by device address. Only StartScanning and
 * Disconnect return a Task; the other methods return at once or hand back a value directly.
 */
using Elsavan.Core.Models.Bluetooth;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IBLEService
    {
        bool IsBluetoothEnabled { get; }

        bool IsModuleConnected { get; }

        bool IsVvmModule { get; }

        bool HadPreviousConnection { get; }

        IDeviceInfo GetConnectedDeviceInfo();

        Task StartScanning();

        List<string> GetDiscoveredDevices();

        void StopScanning();

        /// <summary>
        /// Both flags default to true, so a bare Disconnect() call passes true for each.
        /// </summary>
        Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true);

        void StartServiceDiscovery();

        void ConnectToDevice(string deviceAddress);

        void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

        void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo);

        void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate);

        bool IsDeviceInRange(string deviceAddress);
    }
}
