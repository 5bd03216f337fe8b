/*
 * Drives a cloud-related GATT service on a connected module. Setup finds the service by name in
 * the device's GATT profile, registers it with the BLE message broker, subscribes to its
 * characteristic-changed messages and configures control point notifications. Commands such as
 * starting or stopping OTA and syncing twin data are written as one-byte payloads to the control
 * point characteristic. Incoming Version and Control Point data is decoded in
 * OnCharacteristicChanged and republished through MessagingCenter under the keys in
 * ModuleCloudServiceMessaging. The assembly attribute registers the class with DependencyService,
 * and every public command reads _gattServiceInfo, so Setup must have found the service first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Elsavan.Core.Models;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.ModuleCloud;
using Elsavan.Core.Models.Bluetooth.Enum;
using Elsavan.Utility.SystemLog;


[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.ModuleCloudService))]

namespace Elsavan.Core.Services.Bluetooth
{
    public class ModuleCloudService : BluetoothGattService, IModuleCloudService
    {

        private bool _configuringNotification = false;
        /// <summary>
        /// Holds the characteristics whose notifications are configured during Setup. It is rebuilt
        /// on each call to CreateCharacteristicNotificationList.
        /// </summary>
        private List<BLECharacteristicInfo> _characteristicNotificationList;
        private IBLEService _bleService;

        /// <summary>
        /// These strings are matched exactly against Name values in the GATT profile, not against
        /// UUIDs. A mismatch leaves the service uninitialized or a characteristic UUID null.
        /// </summary>
        private string SERVICE_NAME = "Cloud Service";
        private string CHARACTERISTIC_VERSION = "Version";
        private string CHARACTERISTIC_CONTROL_POINT = "Control Point";

        /// <summary>
        /// Holds the last version decoded from a Version response. It stays 0 until a response with
        /// at least two bytes is handled.
        /// </summary>
        public int ServiceVersion { get; private set; }
        

        public ModuleCloudService()
        {
            _bleService = DependencyService.Get<IBLEService>();
        }

        public async Task Setup()
        {
            // Clearing the inherited state first keeps a repeated Setup from reusing service info
            // from an earlier call when the lookup now fails.
            _gattServiceInfo = null;
            _initialized = false;

            InitializeService();
            // Registration and notifications need the service info, so they run only when the
            // lookup found the service.
            if (_initialized)
            {
                RegisterWithBroker();
                await ConfigureCharacteristicNotification();
            }
            

            // Sent whether or not the service was found, so listeners learn that Setup finished,
            // not that it succeeded.
            MessagingCenter.Send<IModuleCloudService>(this, "ModuleCloudService Setup Complete");

        }



        private void InitializeService()
        {
            var deviceDataService = DependencyService.Get<IDeviceDataService>();
            // Takes the first service whose name equals SERVICE_NAME. If there is none, both
            // fields stay as Setup reset them.
            var service = deviceDataService.GetGattProfile().Service.Where(s => s.Name == SERVICE_NAME).FirstOrDefault();
            if (service != null)
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        private void RegisterWithBroker()
        {
            var bleMessageBroker = DependencyService.Get<IBLEMessageBroker>();

            if (bleMessageBroker != null)
            {
                bleMessageBroker.RegisterService(_gattServiceInfo);

                // Removing any earlier subscription before adding one keeps repeated Setup calls
                // from stacking handlers that would each process the same change.
                UnsubscribeFromMessages(bleMessageBroker);


                // The key combines the service name and the message type, so only characteristic
                // changes for this service reach OnCharacteristicChanged.
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this, bleMessageBroker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), async (sender, arg) =>
                {
                    await OnCharacteristicChanged(arg);
                });
            }
        }


        private void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {

            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this, broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged));

        }

        private async Task ConfigureCharacteristicNotification()
        {


            // Set here and never cleared.
            _configuringNotification = true;

            DependencyService.Get<ISystemLog>().Info($"ConfigureCharacteristicNotification");
            CreateCharacteristicNotificationList();
            foreach (var characteristicConfiguration in _characteristicNotificationList)
            {
                _bleService.SetCharacteristicNotification(characteristicConfiguration, false);
                // Waits 250 ms after each notification request so the requests go out one at a
                // time rather than back to back.
                await Task.Delay(250);
            }

        }

        private void CreateCharacteristicNotificationList()
        {
            _characteristicNotificationList = new List<BLECharacteristicInfo>();

            // CharacteristicUUID is null when the profile has no characteristic named Control
            // Point.
            var controlPointNotification = new BLECharacteristicInfo()
            {
                ServiceUUID = _gattServiceInfo.Uuid,
                CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_CONTROL_POINT).FirstOrDefault()?.Uuid,
                DescriptorUUID = _characteristicDescriptorUUID,
                Notify = true
            };

            _characteristicNotificationList.Add(controlPointNotification);

        }

        /// <summary>
        /// Requests the Version characteristic through SetCharacteristicNotification with true
        /// rather than a direct read. The value is decoded in OnCharacteristicChanged and stored in
        /// ServiceVersion.
        /// </summary>
        public void ReadServiceVersion()
        {
            var info = new BLECharacteristicInfo()
            {
                ServiceUUID = _gattServiceInfo.Uuid,
                CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_VERSION).FirstOrDefault()?.Uuid,
                DescriptorUUID = _characteristicDescriptorUUID,
                Data = null,
                Notify = true
            };

            _bleService?.SetCharacteristicNotification(info, true);
        }




        public void StartOTA(bool isTestRun = false)
        {
            // A test run is posted to the main thread and writes nothing to the device. Otherwise
            // the StartOTA command byte is written to the control point.
            if (isTestRun)
                Device.BeginInvokeOnMainThread(async () => await StartOTATestRun());
            else
            {
                // The payload is the single command byte taken from the enum value. StopOTA and
                // SyncTwinData build theirs the same way.
                List<byte> payload = new List<byte>();
                payload.Add((byte)ModuleCloudServiceControlPointCommand.StartOTA);

                var info = new BLECharacteristicInfo()
                {
                    ServiceUUID = _gattServiceInfo.Uuid,
                    CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_CONTROL_POINT).FirstOrDefault()?.Uuid,
                    DescriptorUUID = _characteristicDescriptorUUID,
                    Data = payload.ToArray(),
                    Notify = true
               };
                _bleService.WriteCharacteristic(info);
            }

        }

        public void StopOTA(bool isTestRun = false)
        {
            // Unlike StartOTA, the test path here runs directly on the calling thread.
            if (isTestRun)
                StopOTATestRun();
            else
            {
                List<byte> payload = new List<byte>();
                payload.Add((byte)ModuleCloudServiceControlPointCommand.StopOTA);

                var info = new BLECharacteristicInfo()
                {
                    ServiceUUID = _gattServiceInfo.Uuid,
                    CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_CONTROL_POINT).FirstOrDefault()?.Uuid,
                    DescriptorUUID = _characteristicDescriptorUUID,
                    Data = payload.ToArray(),
                    Notify = true
                };
                _bleService.WriteCharacteristic(info);
            }
        }


        /// <summary>
        /// Writes the one-byte SyncTwinData command to the control point with no test-run option.
        /// </summary>
        public void SyncTwinData()
        {
            List<byte> payload = new List<byte>();
            payload.Add((byte)ModuleCloudServiceControlPointCommand.SyncTwinData);

            var info = new BLECharacteristicInfo()
            {
                ServiceUUID = _gattServiceInfo.Uuid,
                CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_CONTROL_POINT).FirstOrDefault()?.Uuid,
                DescriptorUUID = _characteristicDescriptorUUID,
                Data = payload.ToArray(),
                Notify = true
            };
            _bleService.WriteCharacteristic(info);
        }

        private async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {


            if (bcd.UUID == ModuleCloudServiceCharacteristic.Version)
            {
                // Reads the first two bytes with BitConverter, which uses the device's byte order;
                // on a little-endian device the bytes 0x02 0x01 give 258. Shorter data leaves the
                // previous ServiceVersion in place, and that value is still logged.
                if (bcd.Data.Length >= 2)
                    ServiceVersion = BitConverter.ToUInt16(bcd.Data, 0);
                DependencyService.Get<ISystemLog>().Info($"Module Cloud Service: Read Version response --> Version {ServiceVersion}.");
            }
            else if (bcd.UUID == ModuleCloudServiceCharacteristic.ControlPoint)
            {
                // Empty data or an unrecognized first byte keeps this Idle default, and Idle is
                // still published.
                ModuleCloudState controlPointStatus = ModuleCloudState.Idle;
                int progress = 0;

                if (bcd.Data.Length >= 1)
                {
                    // Byte 0 selects the state, from 0x00 Idle to 0x05 UpdateFailed, and only 0x03
                    // also reads byte 1 as progress. For example, data [0x03, 0x2A] gives Updating
                    // with progress 42.
                    if (bcd.Data[0] == 0x00)
                        controlPointStatus = ModuleCloudState.Idle;
                    else if (bcd.Data[0] == 0x01)
                        controlPointStatus = ModuleCloudState.Syncing;
                    else if (bcd.Data[0] == 0x02)
                        controlPointStatus = ModuleCloudState.Synced;
                    else if (bcd.Data[0] == 0x03)
                    {
                        controlPointStatus = ModuleCloudState.Updating;
                        progress = bcd.Data[1];
                    }
                    else if (bcd.Data[0] == 0x04)
                        controlPointStatus = ModuleCloudState.UpdateComplete;
                    else if (bcd.Data[0] == 0x05)
                        controlPointStatus = ModuleCloudState.UpdateFailed;
                }

                MessagingCenter.Send<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus, controlPointStatus);

                // Progress is sent only for Updating, as a second message after the status, so
                // subscribers receive the state before the progress value.
                if (controlPointStatus == ModuleCloudState.Updating)
                    MessagingCenter.Send<IModuleCloudService, int>(this, ModuleCloudServiceMessaging.ControlPointUpdateProgress, progress); 
            }


        }



        private async Task StartOTATestRun()
        {

        }

        private void StopOTATestRun()
        {

        }

    }
}
