/*
 * Wraps the platform IBLEDeviceService behind IBLEService and relays its MessagingCenter events.
 * Device events arrive as IBLEDeviceService messages and are republished as IBLEService messages,
 * which the message broker then routes by characteristic. Connection state drives a sequence.
 * CONNECTED starts service discovery, SERVICES_DISCOVERED sets up the device information, WiFi and
 * module cloud services in that order, and DISCONNECTED reconnects unless the user disconnected.
 * The device service sits in a static field shared by all instances, fetched by the first
 * constructor, and most other public members pass straight through to it.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.Enum;
using Elsavan.Utility.SystemLog;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using System.Collections.Generic;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.BLEService))]

namespace Elsavan.Core.Services.Bluetooth
{
    /// <summary>
    /// Keeps all members from being stripped by the Xamarin linker, since DependencyService creates
    /// the instance by reflection.
    /// </summary>
    [Preserve(AllMembers = true)]
    public class BLEService : IBLEService
    {
        protected string _devicePrefix = "VVM_";
        protected string _devicePrefixCallisto = "R";
        /// <summary>
        /// Static, so every BLEService instance shares the device service obtained by the first
        /// one.
        /// </summary>
        private static IBLEDeviceService _BLEDeviceService;
        private IBLEMessageBroker _broker;
        private IDeviceInformationService _deviceInformationService;
        private IWiFiService _wiFiService;
        private IModuleCloudService _moduleCloudService;
        /// <summary>
        /// Set from the user-initiated connection message. When true, a DISCONNECTED state does not
        /// trigger a reconnect.
        /// </summary>
        private bool _userDisconnected;

        /// <summary>
        /// Tracks whether the handlers are registered. SubscribeToMessages sets it and
        /// UnsubscribeFromMessages clears it.
        /// </summary>
        public bool IsSubscribed = false;

        public bool IsVvmModule
        {
            get
            {
                // False when no device is connected, as GetConnectedBLEDevice then returns null.
                return _BLEDeviceService.GetConnectedBLEDevice()?.Name.StartsWith(_devicePrefix) == true;
            }
        }

        public BLEService()
        {
            // Setup runs before subscribing, so the device service exists before any of its events
            // can reach handlers that call into it.
            SetUpBLE();
            // Unsubscribing first leaves each message with at most one handler for this instance.
            UnsubscribeFromMessages();
            SubscribeToMessages();
        }

        private void SetUpBLE()
        {
            // Only the first instance in the process does this setup. Later instances find the
            // static field already set and leave their own _broker unassigned.
            if (_BLEDeviceService == null)
            {
                // Fetching the broker here makes DependencyService create it. Its constructor
                // subscribes to the IBLEService messages this class relays, so it is listening
                // before any characteristic event is forwarded.
                _broker = DependencyService.Get<IBLEMessageBroker>();
                _BLEDeviceService = DependencyService.Get<IBLEDeviceService>();
                _BLEDeviceService.SetScanTimeout(10);
            }
        }

        public void SubscribeToMessages()
        {
            IsSubscribed = true;
            // The handler is an async lambda passed as an Action, so the sender does not wait for
            // the state handling, including the service setups, to finish.
            MessagingCenter.Subscribe<IBLEDeviceService, BLEStates>(
this,
BLEDeviceConstants.BLE_STATE_CHANGED,
async (sender, arg) =>
{
    await BLEDeviceService_StateChanged(arg);
});

            MessagingCenter.Subscribe<IBLEDeviceService, BLEDeviceInfo>(
this,
BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI,
(sender, arg) =>
{
    BLEDeviceService_DeviceDiscoveredRSSI(arg);
});

            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED,
(sender, arg) =>
{
  BLEDeviceService_CharacteristicChanged(arg);
});

            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_READ,
(sender, arg) =>
{
    BLEDeviceService_CharacteristicRead(arg);
});

            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE,
(sender, arg) =>
{
    BLEDeviceService_CharacteristicWrite(arg);
});

            MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_DESCRIPTOR_WRITE,
(sender, arg) =>
{
    BLEDeviceService_DescriptorWrite(arg);
});
            MessagingCenter.Subscribe<IBLEDeviceService, bool>(
this,
BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT,
(sender, arg) =>
{
    // The bool payload becomes the user-disconnected flag that the DISCONNECTED case checks.
    _userDisconnected = arg;
});
        }

        public void UnsubscribeFromMessages()
        {
            IsSubscribed = false;
            MessagingCenter.Unsubscribe<IBLEDeviceService, BLEStates>(
this,
BLEDeviceConstants.BLE_STATE_CHANGED);

            MessagingCenter.Unsubscribe<IBLEDeviceService, BLEDeviceInfo>(
this,
BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI);

            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED);

            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_READ);

            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE);

            MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(
this,
BLEDeviceConstants.BLE_DESCRIPTOR_WRITE);

            MessagingCenter.Unsubscribe<IBLEDeviceService, bool>(
this,
BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT);
        }

        private void BLEDeviceService_DeviceDiscoveredRSSI(BLEDeviceInfo device)
        {
            // Copies name, address and RSSI into a ModuleInfo, so listeners receive the
            // IDeviceInfo contract instead of the device-layer type.
            ModuleInfo messageDevice = new ModuleInfo(device.Name, device.Address, device.RSSI);
            MessagingCenter.Send<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, messageDevice);
        }

        private async Task BLEDeviceService_StateChanged(BLEStates state)
        {
            // Every state is first published as its enum name, before any state-specific action
            // runs.
            MessagingCenter.Send<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, state.ToString());
            switch (state)
            {
                case BLEStates.CONNECTED:
                    DependencyService.Get<ISystemLog>().Info("BLEService Status: Connected.");
                    StartServiceDiscovery();
                    break;
                case BLEStates.SERVICES_DISCOVERED:
                    DependencyService.Get<ISystemLog>().Info("BLEService Status: Services Discovered.");
                    // These run in sequence: WiFi setup starts only after device information setup
                    // completes. An exception in one step skips the steps after it.
                    await StartDeviceInformationService();
                    await StartWiFiService();
                    await StartModuleCloudService();
                    break;
                case BLEStates.DISCONNECTED:                    
                    MessagingCenter.Send<IBLEService, string>(this, BLEConstants.MODULE_DISCONNECTED, state.ToString());
                    // If the device layer still reports a connected device, its address is reused
                    // for an automatic reconnect. A null result or a user-initiated disconnect
                    // skips the reconnect.
                    IDeviceInfo deviceConnected = GetConnectedDeviceInfo();
                    if (deviceConnected != null && !_userDisconnected)
                    {
                        ConnectToDevice(deviceConnected.Address);
                    }
                    break;
                case BLEStates.INACTIVE:
                    break;
                case BLEStates.SCANNING:
                    break;
                case BLEStates.TIMEOUT:
                    break;
                case BLEStates.DEVICE_FOUND:
                    break;
                case BLEStates.TARGET_DEVICE_FOUND:
                    break;
                case BLEStates.CONNECTING:
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The four forwarders change only the sender type, from IBLEDeviceService to IBLEService,
        /// and the constant class. The broker subscribes with IBLEService as sender, so it receives
        /// these.
        /// </summary>
        private void BLEDeviceService_CharacteristicChanged(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_CHANGED, bcd);
        }

        private void BLEDeviceService_CharacteristicRead(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_READ, bcd);
        }

        private void BLEDeviceService_CharacteristicWrite(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_CHARACTERISTIC_WRITE, bcd);
        }

        private void BLEDeviceService_DescriptorWrite(BLECharacteristicData bcd)
        {
            MessagingCenter.Send<IBLEService, BLECharacteristicData>(this, BLEConstants.BLE_DESCRIPTOR_WRITE, bcd);
        }

        /// <summary>
        /// Determines if Bluetooth LE is enabled
        /// </summary>
        /// <returns>True if enabled, false if disabled (or BLE not supported)</returns>
        public bool IsBluetoothEnabled
        {
            get
            {
                return _BLEDeviceService.IsBluetoothEnabled;
            }
        }

        /// <summary>
        /// Determines if a module is connected.
        /// </summary>
        /// <returns>True if a module is connected</returns>
        public bool IsModuleConnected
        {
            get
            {
                return _BLEDeviceService.IsModuleConnected;
            }
        }

        /// <summary>
        /// Determines if a previous device has connected.
        /// </summary>
        /// <returns>True if device has connected</returns>
        public bool HadPreviousConnection
        {
            get
            {
                return _BLEDeviceService.HadPreviousConnection;
            }
        }

        /// <summary>
        /// Gets information info about the connected device
        /// </summary>
        /// <returns>IDeviceInfo or Null</returns>
        public IDeviceInfo GetConnectedDeviceInfo()
        {
            // Stays null when no device is connected; otherwise holds a new ModuleInfo built from
            // the device's name, address and RSSI.
            IDeviceInfo device = null;
            BLEDeviceInfo bleInfo = _BLEDeviceService.GetConnectedBLEDevice();
            if (bleInfo != null)
            {
                device = new ModuleInfo(bleInfo.Name, bleInfo.Address, bleInfo.RSSI);
            }

            return device;
        }

        /// <summary>
        /// Start BLE scanning.
        /// </summary>
        /// <returns>Task</returns>
        public async Task StartScanning()
        {
            await _BLEDeviceService.BeginScanningForDevices();
        }

        /// <summary>
        /// Discover Services on device.
        /// </summary>
        public void StartServiceDiscovery()
        {
            _BLEDeviceService.DiscoverServices();
        }

        /// <summary>
        /// Stops BLE scanning.
        /// </summary>
        public void StopScanning()
        {
            _BLEDeviceService.StopScanningForDevices(false);
        }

        /// <summary>
        /// Connects to the given device, or to the default device when no address is given.
        /// </summary>
        public void ConnectToDevice(string deviceAddress)
        {
            // An empty string is treated like null, and both select the parameterless overload.
            if (string.IsNullOrEmpty(deviceAddress))
            {
                _BLEDeviceService.ConnectToDevice();
            }
            else
            {
                _BLEDeviceService.ConnectToDevice(deviceAddress);
            }
        }

        /// <summary>
        /// Checks if the device with the given address is in range.
        /// </summary>
        public bool IsDeviceInRange(string deviceAddress)
        {
            return _BLEDeviceService.IsDeviceInRange(deviceAddress);
        }

        public void WriteCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _BLEDeviceService.WriteCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.Data);
        }

        public void ReadCharacteristic(BLECharacteristicInfo bleCharacteristicInfo)
        {
            _BLEDeviceService.ReadCharacteristic(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID);
        }

        public void SetCharacteristicNotification(BLECharacteristicInfo bleCharacteristicInfo, bool indicate)
        {
            // The flag chooses indications over notifications. In both cases the descriptor UUID
            // and bleCharacteristicInfo.Notify are passed through unchanged.
            if (indicate)
            {
                _BLEDeviceService.SetCharacteristicIndicate(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, bleCharacteristicInfo.Notify);
            }
            else
            {
                _BLEDeviceService.SetCharacteristicNotification(bleCharacteristicInfo.ServiceUUID, bleCharacteristicInfo.CharacteristicUUID, bleCharacteristicInfo.DescriptorUUID, bleCharacteristicInfo.Notify);
            }
        }

        public List<string> GetDiscoveredDevices()
        {
            return _BLEDeviceService.GetDiscoveredDevices();
        }

        /// <summary>
        /// Disconnects from any connected BLE devices.
        /// </summary>
        public async Task Disconnect(bool showAlert = true, bool turnOffBroadcast = true)
        {
            // Does nothing if the device service was never obtained. Only showAlert is passed on.
            if (_BLEDeviceService != null)
                await _BLEDeviceService.Disconnect(showAlert);
        }

        private async Task ForceDisconnect()
        {
            await Disconnect(true, true);
        }

        private async Task StartDeviceInformationService()
        {
            // Each Start method fetches its service into a field and then awaits its Setup. All
            // three run only from the SERVICES_DISCOVERED state.
            _deviceInformationService = DependencyService.Get<IDeviceInformationService>();
            await _deviceInformationService.Setup();
        }

        private async Task StartWiFiService()
        {
            _wiFiService = DependencyService.Get<IWiFiService>();
            await _wiFiService.Setup();
        }

        private async Task StartModuleCloudService()
        {
            _moduleCloudService = DependencyService.Get<IModuleCloudService>();
            await _moduleCloudService.Setup();
        }
    }
}
