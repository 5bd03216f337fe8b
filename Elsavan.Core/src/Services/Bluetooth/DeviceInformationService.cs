/*
 * Reads the standard device information strings from a connected Bluetooth device and keeps them
 * as properties. Setup runs a fixed sequence: it clears the service state, finds this service's
 * entry in the cached GATT profile, registers with the message broker and subscribes to its read
 * and change messages, then issues one read per characteristic and finally sends a completion
 * message. The read methods only send requests through the BLE service; values arrive later as
 * broker messages, and OnCharacteristicRead decodes them into the matching property. On iOS,
 * service and characteristic names in the profile carry a " iOS" suffix.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Xamarin.Forms;
using System.Linq;
using Elsavan.Core.Models.Bluetooth;

using MessagingCenter = Xamarin.Forms.MessagingCenter;

using Elsavan.Utility.SystemLog;
using Elsavan.Core.Models.Bluetooth.DeviceInformation;
using Elsavan.Core.Models.Bluetooth.Enum;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.DeviceInformationService))]

namespace Elsavan.Core.Services.Bluetooth
{
    public class DeviceInformationService : BluetoothGattService, IDeviceInformationService
    {
        #region Properties

        IBLEService _bleService;

        public string ManufacturerName { get; set; }

        public string ModelNumber { get; set; }

        public string SerialNumber { get; set; }

        public string HardwareRevision { get; set; }

        public string FirmwareRevision { get; set; }

        public string SoftwareRevision { get; set; }


        /// <summary>
        /// Shortens a five-part underscore-separated software revision to its middle three parts,
        /// for example "A_1_2_3_B" gives "1.2.3"; any other part count returns the whole revision
        /// string.
        /// </summary>
        public string FirmwareVersionNumber {
            get {
                var revisionParts = SoftwareRevision.Split('_');

                if (revisionParts.Length == 5)
                    return $"{revisionParts[1]}.{revisionParts[2]}.{revisionParts[3]}";
                else
                    return SoftwareRevision; // Default to Software Revision in case value is in an unknown format
            }
        }
        #endregion

        string SERVICE_NAME = "Device Information";
        string CHARACTERISTIC_MANUFACTURER_NAME = "Manufacturer Name";
        string CHARACTERISTIC_MODEL_NUMBER = "Model Number";
        string CHARACTERISTIC_SERIAL_NUMBER = "Serial Number";
        string CHARACTERISTIC_HARDWARE_REVISION = "Hardware Revision";
        string CHARACTERISTIC_FIRMWARE_REVISION = "Firmware Revision";
        string CHARACTERISTIC_SOFTWARE_REVISION = "Software Revision";

        /// <summary>
        /// Appended to every service and characteristic name looked up in the GATT profile, so iOS
        /// devices match their own profile entries.
        /// </summary>
        string _platformSuffix = "";

        public DeviceInformationService()
        {
            _bleService = Xamarin.Forms.DependencyService.Get<IBLEService>();

            if (Xamarin.Forms.Device.RuntimePlatform == "iOS")
            {
                _platformSuffix = " iOS";
            }
        }

        /// <summary>
        /// Callers can expect the device information properties to have been reset and re-requested
        /// by the time the completion message is sent.
        /// </summary>
        public async Task Setup()
        {
            // Clears the inherited service state first, so a repeated Setup does not keep a
            // service entry from an earlier run.
            _gattServiceInfo = null;
            _initialized = false;


            InitializeService();
            // Must run after InitializeService, because the broker registration and message keys
            // use the service entry found there.
            RegisterWithBroker();

            await ReadDeviceInformation();

            MessagingCenter.Send<IDeviceInformationService>(this, "DeviceInformationService Setup Complete");
        }

        /// <summary>
        /// Takes the first profile service whose name matches the platform-specific name; if none
        /// matches, the service state stays cleared and uninitialized.
        /// </summary>
        private void InitializeService() 
        {
            var service = Xamarin.Forms.DependencyService.Get<IDeviceDataService>().GetGattProfile().Service
                .Where(s => s.Name == SERVICE_NAME + _platformSuffix).FirstOrDefault();

            if (service != null) 
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        private void RegisterWithBroker() 
        {
            var broker = Xamarin.Forms.DependencyService.Get<IBLEMessageBroker>();

            if (broker != null) 
            {
                broker.RegisterService(_gattServiceInfo);

                // Removes earlier subscriptions before adding new ones, so calling Setup again
                // does not make each reply run the handler twice.
                UnsubscribeFromMessages(broker);

                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(
                    this,
                    broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicRead), 
                    async(sender, arg) => { await OnCharacteristicRead(arg); }
                );

                // Change notifications go to the same handler as read replies, so a pushed value
                // updates the properties in the same way.
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(
                    this,
                    broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged), 
                    async(sender, arg) => { await OnCharacteristicRead(arg); }
                );
            }
        }

        private void UnsubscribeFromMessages(IBLEMessageBroker broker) 
        {
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(
                this,
                broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicRead));

            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(
                this,
                broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged));
        }


        #region Read Information

        /// <summary>
        /// Properties are reset to empty strings so values from a previous device do not remain; a
        /// characteristic that never answers, or answers with no data, stays empty.
        /// </summary>
        private async Task ReadDeviceInformation() 
        {
            ManufacturerName = "";
            ModelNumber = "";
            SerialNumber = "";
            HardwareRevision = "";
            FirmwareRevision = "";
            SoftwareRevision = "";

            ReadManufacturerName();
            // Each request only starts a read and returns at once, so the pause spaces the
            // requests 250 ms apart instead of sending all six together; the whole sequence takes
            // about 1.5 seconds.
            await Task.Delay(250);

            ReadModelNumber();
            await Task.Delay(250);

            ReadSerialNumber();
            await Task.Delay(250);

            ReadHardwareRevision();
            await Task.Delay(250);

            ReadFirmwareRevision();
            await Task.Delay(250);

            ReadSoftwareRevision();
            await Task.Delay(250);
        }

        public void ReadManufacturerName()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            // If the profile has no characteristic with this name, the null-conditional leaves the
            // characteristic UUID null.
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_MANUFACTURER_NAME + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            charInfo.Notify = true;

            // The result is not returned here; it arrives through the broker message that
            // OnCharacteristicRead handles.
            _bleService?.ReadCharacteristic(charInfo);
        }

        public void ReadModelNumber()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_MODEL_NUMBER + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            charInfo.Notify = true;

            _bleService?.ReadCharacteristic(charInfo);
        }

        public void ReadSerialNumber()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_SERIAL_NUMBER + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            charInfo.Notify = true;

            _bleService?.ReadCharacteristic(charInfo);
        }

        public void ReadHardwareRevision()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_HARDWARE_REVISION + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            charInfo.Notify = true;

            _bleService?.ReadCharacteristic(charInfo);
        }

        public void ReadFirmwareRevision()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_FIRMWARE_REVISION + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            // Unlike the other five reads, this request sets Notify to false.
            charInfo.Notify = false;

            _bleService?.ReadCharacteristic(charInfo);
        }

        public void ReadSoftwareRevision()
        {
            var charInfo = new BLECharacteristicInfo();

            charInfo.ServiceUUID = _gattServiceInfo.Uuid;
            charInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_SOFTWARE_REVISION + _platformSuffix).FirstOrDefault()?.Uuid;
            charInfo.DescriptorUUID = _characteristicDescriptorUUID;
            charInfo.Data = null;
            charInfo.Notify = true;

            _bleService?.ReadCharacteristic(charInfo);
        }
        #endregion Read

        #region BLE Event Handlers
        /// <summary>
        /// Matches the reply's UUID against both the standard and the iOS constant for each
        /// characteristic, so one handler serves both platforms; a UUID matching none of them is
        /// ignored.
        /// </summary>
        private async Task OnCharacteristicRead(BLECharacteristicData bcd)
        {
            if (bcd.UUID == DeviceInformationCharacteristic.ManufacturerName || bcd.UUID == DeviceInformationCharacteristic.ManufacturerNameiOS)
            {
                // An empty payload keeps the current value, which after ReadDeviceInformation is
                // the empty string, and the value is still logged.
                if (bcd.Data.Length > 0)
                    ManufacturerName = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read Manufacturer Name --> " + ManufacturerName);
            }
            else if (bcd.UUID == DeviceInformationCharacteristic.ModelNumber || bcd.UUID == DeviceInformationCharacteristic.ModelNumberiOS)
            {
                if (bcd.Data.Length > 0)
                    ModelNumber = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read Model Number --> " + ModelNumber);
            }
            else if (bcd.UUID == DeviceInformationCharacteristic.SerialNumber || bcd.UUID == DeviceInformationCharacteristic.SerialNumberiOS)
            {
                if (bcd.Data.Length > 0)
                    SerialNumber = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read Serial Number --> " + SerialNumber);
            }
            else if (bcd.UUID == DeviceInformationCharacteristic.HardwareRevision || bcd.UUID == DeviceInformationCharacteristic.HardwareRevisioniOS)
            {
                if (bcd.Data.Length > 0)
                    HardwareRevision = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read Hardware Revision --> " + HardwareRevision);
            }
            else if (bcd.UUID == DeviceInformationCharacteristic.FirmwareRevision || bcd.UUID == DeviceInformationCharacteristic.FirmwareRevisioniOS)
            {
                if (bcd.Data.Length > 0)
                    FirmwareRevision = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read Firmware Revision --> " + FirmwareRevision);
            }
            else if (bcd.UUID == DeviceInformationCharacteristic.SoftwareRevision || bcd.UUID == DeviceInformationCharacteristic.SoftwareRevisioniOS)
            {
                // The decoded string feeds FirmwareVersionNumber, which splits it on underscores.
                if (bcd.Data.Length > 0)
                    SoftwareRevision = Encoding.UTF8.GetString(bcd.Data);
                DependencyService.Get<ISystemLog>().Info("Device Information Service: Read SoftwareRevision --> " + SoftwareRevision);
            }
        }
        #endregion
    }
}
