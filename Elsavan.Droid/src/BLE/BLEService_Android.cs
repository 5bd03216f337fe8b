using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Bluetooth;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Android.App;
using Android.Runtime;
using Elsavan.Utility.SystemLog;
using Xamarin.Forms;
using Android.Content;
using Android.Bluetooth.LE;
using System.Linq;
using System.Timers;
using Elsavan.Core.Models.Bluetooth.Enum;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Droid.BLE.BLEService_Android))]

namespace Elsavan.Droid.BLE
{
    /// <summary>
    /// Android specific implementation of IBLEDeviceService
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class BLEService_Android : Java.Lang.Object, IBLEDeviceService, BluetoothAdapter.ILeScanCallback
    {
        /// <summary>
        /// The manager and adapter are static, so every instance shares them and only the first
        /// instance to be constructed fills them in.
        /// </summary>
        protected static BluetoothAdapter _adapter;
        protected static BluetoothManager _manager;
        protected GattCallback _gattCallback;

        protected List<BluetoothDevice> _discoveredDevices;
        protected List<string> _deviceNames;

        protected BluetoothDevice _targetDevice;
        protected BluetoothGatt _targetGatt;

        protected string _targetName;
        protected string _targetAddress;

        private static bool _hadPreviousConnection = false;

        public bool HadPreviousConnection { get { return _hadPreviousConnection; } }

        protected bool _isScanning;
        protected bool _showDisconnectAlert = true;

        protected string _genericGattServiceUUID;
        protected BLEStates _state;

        private bool _reconnecting;
        private bool _longReconnect;

        /// <summary>
        /// Name of the system service that provides the BluetoothManager
        /// </summary>
        protected const string BLUETOOTH_SYSTEM_SERVICE = "bluetooth";

        /// <summary>
        /// Stop scanning after this number of milliseconds
        /// </summary>
        protected int _scanTimeout = 10000;
        /// <summary>
        /// The watchdog period in seconds. It is used both as the timer interval (multiplied by
        /// 1000) and as the silence limit checked on each tick.
        /// </summary>
        protected int _watchdogTimeout = 5;

        /// <summary>
        /// Number of soft reconnects made.  After two soft reconnects
        /// a hard reconnect is invoked
        /// </summary>
        private int _softReconnectCount;

        Timer _scanTimer;
        Timer _watchdogTimer;
        DateTime _lastDataRecieved;
        bool _watchingData;

        /// <summary>
        /// Only the first instance sets up the shared manager, adapter and GATT callback. Later
        /// instances start with no callback; ConnectToDevice creates one when it is needed.
        /// </summary>
        public BLEService_Android()
        {
            if(_manager == null)
            {
                _hadPreviousConnection = false;
                _manager = (BluetoothManager)Android.App.Application.Context.GetSystemService(BLUETOOTH_SYSTEM_SERVICE);
                _adapter = _manager.Adapter;
                _gattCallback = new GattCallback(this);
            }
            
            // Timers are per instance and are created after the shared setup, so each instance
            // gets its own scan and watchdog timer.
            SetTimers();
        }

        #region Private Methods

        private void SetTimers()
        {
            //set scan timeout
            _scanTimer = new Timer(_scanTimeout);
            // The scan timer fires once per scan. ResetScanTimer arms it again for the next scan.
            _scanTimer.AutoReset = false;
            _scanTimer.Elapsed += ScanTimer_Elapsed;

            //set watchdog timer
            _watchdogTimer = new Timer(_watchdogTimeout * 1000);
            // The watchdog keeps firing every period until StopWatchdog stops it.
            _watchdogTimer.AutoReset = true;
            _watchdogTimer.Elapsed += _watchdogTimer_Elapsed;
        }

        /// <summary>
        /// Runs on a timer thread. With a 5 second limit, a tick that finds the last data 6.2
        /// seconds old triggers a reconnect, but one that finds it 4.9 seconds old does not.
        /// </summary>
        private async void _watchdogTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            var diff = (DateTime.Now - _lastDataRecieved).TotalSeconds;
            DependencyService.Get<ISystemLog>().Debug("***elapsed time = ***" + diff.ToString());

            // Strictly greater than the limit. A gap equal to the period does not trigger a
            // reconnect.
            if (diff > _watchdogTimeout)
            {
                DependencyService.Get<ISystemLog>().Debug("***No Data in received!!! Try Reconnect***");
                // no data received in time period. Try reconnect
                await Reconnect();
            }
        }

        /// <summary>
        /// Elapsed is raised off the UI thread, so the scan is stopped and the state is published
        /// on the main thread.
        /// </summary>
        private void ScanTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                if(_isScanning)
                {
                    // Passing false stops the scan without sending INACTIVE, so the TIMEOUT below is
                    // the only state published.
                    StopScanningForDevices(false);

                    // This relies on the declared order of BLEStates. Every state ordered before
                    // CONNECTING counts as not yet connected.
                    if(_state < BLEStates.CONNECTING)
                    {
                        // if bluetooth module is not connected change state to timeout
                        // and stop scan
                        UpdateBLEState(BLEStates.TIMEOUT);
                    }
                }
            });

        }

        #endregion Private Methods

        #region BluetoothAdapter.ILeScanCallback implemntation
        /// <summary>
        /// Device callback after scanning for BLE devices.  Given a BLE device, we check to see
        /// if it's already in the list.  If it's not we add the device to the list and then
        /// send the deivce information to invoke the DeviceDiscovered MessagingCenter message.
        /// </summary>
        /// <param name="device">The discovered BLE device</param>
        /// <param name="rssi">The received signal strength indicator</param>
        /// <param name="scanRecord">The GATT attributes for device scan</param>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            // Devices are unique by address, and devices with no name are never listed. The name
            // list and the device list grow together, so index i in one matches index i in the
            // other.
            if (!DeviceExistsInDiscoveredList(device) && !string.IsNullOrEmpty(device.Name))
            {
                _discoveredDevices.Add(device);
                _deviceNames.Add(device.Name);
                SendDeviceDiscoveredwithRSSI(device.Name, device.Address, rssi);
            }
        }
        #endregion BluetoothAdapter.ILeScanCallback implemntation

        /// <summary>
        /// Adds a device found by a scan result to the discovered list if it is new
        /// and informs subscribers about it
        /// </summary>
        /// <param name="result">The scan result</param>
        public void OnScanResult(ScanResult result)
        {
            // This applies the same uniqueness-by-address and name rules as OnLeScan, for results
            // that carry a ScanResult.
            if (!DeviceExistsInDiscoveredList(result.Device) && !string.IsNullOrEmpty(result.Device.Name))
            {
                _discoveredDevices.Add(result.Device);
                _deviceNames.Add(result.Device.Name);
                SendDeviceDiscoveredwithRSSI(result.Device.Name, result.Device.Address, result.Rssi);
            }
        }

        /// <summary>
        /// Sends a message to inform subscribers a device has been 
        /// discovered during a scan
        /// </summary>
        /// <param name="device">The name of the discvered device</param>
        private void SendDeviceDiscovered(string device)
        {
            MessagingCenter.Send<IBLEDeviceService, string>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED, device);
        }

        private void SendDeviceDiscoveredwithRSSI(string device, string address, int rssi)
        {
            var bleDevice = new BLEDeviceInfo(device,address, rssi);
            MessagingCenter.Send<IBLEDeviceService, BLEDeviceInfo>(this, BLEDeviceConstants.BLE_DEVICE_DISCOVERED_RSSI, bleDevice);
        }

        /// <summary>
        /// Determines if a BLE device already exists in the discovered devices list
        /// </summary>
        /// <param name="device">The device to check for</param>
        /// <returns>True if the device is present</returns>
        protected bool DeviceExistsInDiscoveredList(BluetoothDevice device)
        {
            // This throws if no scan has started yet, because the list is only created in
            // BeginScanningForDevices.
            foreach(var d in _discoveredDevices)
            {
                if(device.Address == d.Address)
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
        }

        #region IBLEDeviceService implmentation

        /// <summary>
        /// Implementation of OnConnectionStateChange.  Method invoked via GattCallback for BluetoothGatt
        /// connection to device via Device.ConnectGatt
        /// </summary>
        /// <param name="gatt">The GATT server proxy</param>
        /// <param name="status">The GATT status</param>
        /// <param name="newState">The new state</param>
        public async Task OnGattStateChanged(BluetoothGatt gatt, GattStatus status, ProfileState newState)
        {
            // Every platform state is mapped to a BLEStates value and broadcast through
            // UpdateBLEState.
            switch (newState)
            {
                //disconnected
                case ProfileState.Disconnected:
                    UpdateBLEState(BLEStates.DISCONNECTED);
                    break;

                //connecting
                case ProfileState.Connecting:
                    UpdateBLEState(BLEStates.CONNECTING);
                    break;

                //connected.  Discover services here after a long reconnect
                case ProfileState.Connected:
                    //set connected device
                    SetConnectedDevice(gatt);

                    // CONNECTED is published before service discovery. Subscribers must wait for
                    // SERVICES_DISCOVERED before they use characteristics.
                    UpdateBLEState(BLEStates.CONNECTED);

                    // Only a long reconnect discovers services here. On other paths the caller
                    // must call DiscoverServices itself.
                    if(_longReconnect)
                    {
                        // A short pause after the connection is reported, before discovery is
                        // requested.
                        await Task.Delay(100);
                        DiscoverServices();
                    }
                    break;

                //disconnecting
                case ProfileState.Disconnecting:
                    //inform interested parties that we have been disconnected
                    UpdateBLEState(BLEStates.DISCONNECTING);
                    break;
            }
        }

        /// <summary>
        /// The target name and address are cached here because IsModuleConnected matches on both of
        /// them.
        /// </summary>
        private void SetConnectedDevice(BluetoothGatt gatt)
        {
            _targetDevice = gatt.Device;
            _targetGatt = gatt;
            _targetName = _targetDevice.Name;
            _targetAddress = _targetDevice.Address;
        }

        /// <summary>
        /// Method invoked via GattCallback for BluetoothGatt found services. 
        /// Implementation of OnServicesDiscovered.
        /// </summary>
        /// <param name="gatt">The GATT server proxy</param>
        /// <param name="status">The GATT status</param>
        public void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            TestServices();
            // This ends the long reconnect cycle. Later Connected events no longer discover
            // services automatically, and Disconnect no longer reconnects.
            if(_longReconnect)
            {
                _longReconnect = false;
            }
            UpdateBLEState(BLEStates.SERVICES_DISCOVERED);
        }

        private void TestServices()
        {
            foreach(BluetoothGattService service in _targetGatt.Services)
            {
                var uuid = service.Uuid.ToString();

                // Keeps the UUID of a service whose string starts with this prefix. If several
                // services match, the last one wins. If none match, the previous value stays.
                if(uuid.StartsWith("00001800"))
                {
                    _genericGattServiceUUID = uuid;
                }
            }
        }

        public void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = characteristic.Uuid.ToString();
            // The value is read when the callback runs and is sent to subscribers as
            // BLE_CHARACTERISTIC_CHANGED.
            data.Data = characteristic.GetValue();
            _lastDataRecieved = DateTime.Now;

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_CHANGED, data);
        }

        public void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = characteristic.Uuid.ToString();
            data.Data = characteristic.GetValue();

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_READ, data);
        }

        public void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            data.UUID = characteristic.Uuid.ToString();
            data.Data = characteristic.GetValue();
            data.Status = status.ToString();

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, data);
        }

        public void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            BLECharacteristicData data = new BLECharacteristicData();
            // The characteristic UUID is sent, not the descriptor UUID, so subscribers can tell
            // which characteristic the descriptor write was for.
            data.UUID = descriptor.Characteristic.Uuid.ToString();
            data.Data = descriptor.Characteristic.GetValue();
            data.Status = status.ToString();

            MessagingCenter.Send<IBLEDeviceService, BLECharacteristicData>(this, BLEDeviceConstants.BLE_DESCRIPTOR_WRITE, data);
        }

        public void ReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
        }

        public bool ShowDisconnectAlert
        {
            get { return _showDisconnectAlert; }
        }

        public bool IsBluetoothEnabled
        {
            get { return _adapter != null && _adapter.IsEnabled; }
        }

        public bool IsModuleConnected
        {
            get
            {
                if (_adapter != null)
                {
                    // This reports only devices currently connected over GATT. The cached target
                    // must match on both name and address.
                    IList<BluetoothDevice> devices = _manager.GetConnectedDevices(ProfileType.Gatt);

                    if(devices.Count > 0)
                    {
                        foreach (var device in devices)
                        {
                            if (string.Equals(_targetName, device.Name) && string.Equals(_targetAddress, device.Address))
                            {
                                return true;
                            }
                        }
                    }

                    return false;
                }

                return false;
            }
        }

        public string GenericGATTServiceUUID
        {
            get { return _genericGattServiceUUID; }
        }

        //starts the device scan
        public async Task BeginScanningForDevices()
        {
            // Each scan starts with empty lists, so results from an earlier scan are dropped.
            _discoveredDevices = new List<BluetoothDevice>();
            _deviceNames = new List<string>();

            _isScanning = true;

            UpdateBLEState(BLEStates.SCANNING);

            //Scan for BLE devices
            Java.Util.UUID[] uuids = { Java.Util.UUID.FromString("00000600-0000-1000-8000-ec55f9f5b963") };
            // The scan only reports devices that advertise this service UUID. Results arrive
            // through OnLeScan.
            _adapter.StartLeScan(uuids, this);

            //restart our timer too so that we can do this again
            ResetScanTimer();
        }

        /// <summary>
        /// Restarts the scan timer
        /// </summary>
        private void ResetScanTimer()
        {
            // Stop then Start restarts the full interval, so a rescan gets its whole timeout
            // again.
            _scanTimer.Stop();
            _scanTimer.Start();
        }

        /// <summary>
        /// Returns list of discovered devices from scan
        /// </summary>
        public List<string> GetDiscoveredDevices()
        {
            // Returns the live list, not a copy. It is null before the first scan.
            return _deviceNames;
        }

        //disconnects from connected BLE device
        public async Task Disconnect(bool showAlert = true)
        {
            // The flag stays as given for the duration of this call and is always set back to true
            // at the end.
            _showDisconnectAlert = showAlert;

            if(_targetGatt != null)
            {
                // A quiet disconnect, which includes the one made by a long reconnect, is
                // announced as user-initiated. ConnectToDevice sends false on the same channel.
                if(!showAlert)
                {
                    MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, true);
                }

                UpdateBLEState(BLEStates.DISCONNECTING);
                _targetGatt.Disconnect();
                // Waits between the disconnect request and Close so the request can go out before
                // the GATT object is released.
                await Task.Delay(500);
                _targetGatt.Close();

                // The callback is dropped, so the next ConnectToDevice builds a fresh one.
                CleanUpOnDisconnect();

                // In a long reconnect the device is connected again, and DISCONNECTED is never
                // published.
                if(_longReconnect)
                {
                    await Task.Delay(500);
                    ConnectToDevice();
                }
                else
                {
                    StopWatchdog();
                    UpdateBLEState(BLEStates.DISCONNECTED);
                }
            }

            _showDisconnectAlert = true;
        }

        /// <summary>
        /// Releases the GATT callback after a disconnect
        /// </summary>
        private void CleanUpOnDisconnect()
        {
            _gattCallback = null;
        }

        /// <summary>
        /// Connect to the previously connected device.
        /// </summary>
        public void ConnectToDevice()
        {
            if (_targetDevice != null)
            {
                // Reconnects to the last target. If no target has been set yet, it does nothing.
                ConnectToDevice(_targetDevice);
            }
        }

        public void ConnectToDevice(string deviceAddress)
        {
            // If no discovered device has this address, the previous target is kept and is the one
            // connected to.
            foreach(var d in _discoveredDevices)
            {
                if(string.Equals(d.Address, deviceAddress))
                {
                    _targetDevice = d;
                    break;
                }
            }

            ConnectToDevice();
        }

        public bool IsDeviceInRange(string deviceAddress)
        {
            return _discoveredDevices.Any(d => d.Address == deviceAddress);
        }

        public void ConnectToDevice(BluetoothDevice device)
        {
            // A normal connect is not user-initiated. Disconnect(false) sends true on the same
            // message.
            MessagingCenter.Send<IBLEDeviceService, bool>(this, BLEDeviceConstants.BLE_USER_INITIATED_CONNECTION_EVENT, false);

            if (_gattCallback == null)
            {
                _gattCallback = new GattCallback(this);
            }

            // autoConnect is true, so the platform connects whenever the device becomes available
            // instead of failing straight away. The client of an earlier connect is closed first.
            _targetGatt?.Close();
            _targetGatt = device.ConnectGatt(Android.App.Application.Context, true, _gattCallback);

            // BONDED is only sent for a bonded device, and it is always followed by CONNECTING,
            // which becomes the resulting state.
            if (device.BondState == Bond.Bonded)
            {
                UpdateBLEState(BLEStates.BONDED);
            }

            UpdateBLEState(BLEStates.CONNECTING);
        }

        /// <summary>
        /// Discover services after connecting to device
        /// </summary>
        public void DiscoverServices()
        {
            if (_targetGatt != null)
            {
                _targetGatt.DiscoverServices();
            }
        }

        /// <summary>
        /// Provides the mechanism to listen for notifications via a GATT service characteristic
        /// </summary>
        /// <param name="serviceuuid">The UUID of the target service</param>
        /// <param name="charuuid">The UUID of the target service characteristic</param>
        /// <param name="descriptoruuid">The UUID of the target service characteristic descriptor</param>
        /// <param name="notify">True to enable notifications</param>
        public void SetCharacteristicNotification(string serviceuuid, string charuuid, string descriptoruuid, bool notify)
        {
            if(_targetGatt != null)
            {
                BluetoothGattCharacteristic chr = GetCharacteristic(serviceuuid, charuuid);

                if (chr != null)
                {
                    BluetoothGattDescriptor desc = GetCharcteristicDescriptor(chr, descriptoruuid);
                    if(desc != null)
                    {
                        // Local notification delivery is always switched on here. Only the
                        // descriptor value written below differs between enabling and disabling.
                        _targetGatt.SetCharacteristicNotification(chr, true);
                        byte[] value;
                        if(notify)
                        {
                            // The value is copied into a new array so the descriptor gets its own
                            // buffer.
                            value = new byte[BluetoothGattDescriptor.EnableNotificationValue.Count];
                            BluetoothGattDescriptor.EnableNotificationValue.CopyTo(value, 0);
                        }
                        else
                        {
                            value = BluetoothGattDescriptor.DisableNotificationValue.ToArray();
                        }

                        desc.SetValue(value);
                        _targetGatt.WriteDescriptor(desc);
                    }
                }
            }
        }

        private BluetoothGattDescriptor GetCharcteristicDescriptor(BluetoothGattCharacteristic c, string duuid)
        {
            if (c != null)
            {
                foreach (var d in c.Descriptors)
                {
                    if (string.Equals(d.Uuid.ToString(), duuid))
                    {
                        return d;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Provides the mechanism to indicate for notifications via a GATT service characteristic
        /// </summary>
        /// <param name="serviceuuid">The UUID of the target service</param>
        /// <param name="charuuid">The UUID of the target service characteristic</param>
        /// <param name="descriptoruuid">The UUID of the target service characteristic descriptor</param>
        /// <param name="indicate">True to enable indications</param>
        public void SetCharacteristicIndicate(string serviceuuid, string charuuid, string descriptoruuid, bool indicate)
        {
            if (_targetGatt != null)
            {
                BluetoothGattCharacteristic chr = GetCharacteristic(serviceuuid, charuuid);

                if (chr != null)
                {
                    // Unlike the notification path, this does not check for a null descriptor. The
                    // descriptor UUID must exist on the characteristic.
                    _targetGatt.SetCharacteristicNotification(chr, indicate);

                    BluetoothGattDescriptor desc = chr.GetDescriptor(Java.Util.UUID.FromString(descriptoruuid));

                    byte[] value;
                    if (indicate)
                    {
                        value = new byte[BluetoothGattDescriptor.EnableIndicationValue.Count];
                        BluetoothGattDescriptor.EnableIndicationValue.CopyTo(value, 0);
                    }
                    else
                    {
                        value = new byte[BluetoothGattDescriptor.DisableNotificationValue.Count];
                        BluetoothGattDescriptor.DisableNotificationValue.CopyTo(value, 0);
                    }

                    desc.SetValue(value);
                    _targetGatt.WriteDescriptor(desc);
                }
            }
        }

        /// <summary>
        /// Returns the first matching characteristic among services with this UUID, or null. The
        /// services must already be discovered.
        /// </summary>
        private BluetoothGattCharacteristic GetCharacteristic(string serviceuuid, string uuid)
        {
            foreach (BluetoothGattService service in _targetGatt.Services)
            {
                if (string.Equals(service.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic chr = service.GetCharacteristic(Java.Util.UUID.FromString(uuid));
                    if (chr != null)
                    {
                        return chr;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Sets a device filter to be used during scan for devices.
        /// </summary>
        /// <param name="filter">Value to use as filter</param>
        public void SetDeviceFilter(string filter)
        {
            
        }

        /// <summary>
        /// Set duration for the device scan
        /// </summary>
        /// <param name="timeout">The timeout in seconds.  Must be greater than 0</param>
        public void SetScanTimeout(int timeout)
        {
            // The timeout is given in seconds and stored in milliseconds, so 15 becomes 15000. A
            // timeout of 0 or less is stored, but the timer keeps its old interval.
            _scanTimeout = timeout * 1000;
            if (_scanTimeout > 0)
            {
                _scanTimer.Interval = _scanTimeout;
            }
        }

        /// <summary>
        /// Stops the BLE device scan and the scan timer.  Sends the idle state
        /// when sendmessage is true
        /// </summary>
        public void StopScanningForDevices(bool sendmessage)
        {
            _isScanning = false;

            _scanTimer.Stop();
            // The scan timer is stopped too, so a later timeout cannot publish TIMEOUT for this
            // scan.
            _adapter.StopLeScan(this);

            if(sendmessage)
            {
                UpdateBLEState(BLEStates.INACTIVE);
            }
        }

        /// <summary>
        /// Writes data to a GATT service characteristic
        /// </summary>
        /// <param name="serviceuuid">The GATT service UUID to use</param>
        /// <param name="charuuid">The UUID of the characteristic on which to write</param>
        /// <param name="data">The byte array payload for the operation</param>
        public async void WriteCharacteristic(string serviceuuid, string charuuid, byte[] data)
        {
            // Only the first service with a matching UUID is tried. If it lacks the
            // characteristic, the method returns without writing.
            foreach (BluetoothGattService service in _targetGatt.Services)
            {
                if (string.Equals(service.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic chr = service.GetCharacteristic(Java.Util.UUID.FromString(charuuid));
                    if (chr != null)
                    {
                        chr.WriteType = GattWriteType.Default;
                        chr.SetValue(data);
                        int retryCount = 0;
                        // At most 4 attempts: the first one plus 3 retries, 1 second apart, so up
                        // to about 3 seconds of waiting before giving up.
                        while (!_targetGatt.WriteCharacteristic(chr))
                        {
                            if (retryCount >= 3)
                            {
                                DependencyService.Get<ISystemLog>().Error("BLEService_Android.WriteCharacteristic - Write failed. Retry count exceeded.");
                                 return;
                            }

                            retryCount++;
                            await Task.Delay(1000);
                            DependencyService.Get<ISystemLog>().Error($"BLEService_Android.WriteCharacteristic - Write failed. Trying again... {retryCount}");                           }

                        return;
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Read data from a GATT service characteristic
        /// </summary>
        /// <param name="serviceuuid">The GATT service UUID to use</param>
        /// <param name="charuuid">The UUID of the characteristic to read</param>
        public void ReadCharacteristic(string serviceuuid, string charuuid)
        {
            // Only the first service with a matching UUID is tried. The value arrives later
            // through OnCharacteristicRead.
            foreach (BluetoothGattService service in _targetGatt.Services)
            {
                if (string.Equals(service.Uuid.ToString(), serviceuuid))
                {
                    BluetoothGattCharacteristic chr = service.GetCharacteristic(Java.Util.UUID.FromString(charuuid));
                    if (chr != null)
                    {
                        _targetGatt.ReadCharacteristic(chr);
                        return;
                    }

                    return;
                }
            }
        }

        public BLEDeviceInfo GetConnectedBLEDevice()
        {
            // The target is reported only while the platform lists it as connected. The RSSI is
            // not known here, so 0 is sent.
            if(!IsModuleConnected)
            {
                return null;
            }

            return new BLEDeviceInfo(_targetDevice.Name, _targetDevice.Address, 0);
        }

        private void PollRSSI()
        {
            if(_targetGatt != null)
            {
                _targetGatt.ReadRemoteRssi();
            }
        }

        /// <summary>
        /// The first two calls each do a soft reconnect on the existing GATT object. The third call
        /// resets the count and does a long reconnect instead.
        /// </summary>
        public async Task Reconnect()
        {
            _reconnecting = true;

            if(_softReconnectCount == 2)
            {
                _softReconnectCount = 0;
                _reconnecting = false;
                await LongReconnect();
                return;
            }

            if(_targetGatt != null)
            {
                _targetGatt.Connect();
                // The data timestamp is reset so the watchdog gives the soft reconnect a full
                // period before it fires again.
                _lastDataRecieved = DateTime.Now;
                _softReconnectCount++;
            }
        }

        /// <summary>
        /// Disconnect and reconnect from target microcontroller
        /// </summary>
        private async Task LongReconnect()
        {
            DependencyService.Get<ISystemLog>().Debug("***Soft Reconnect failed.  Doing HardReconnect***");

            // Setting this before Disconnect makes Disconnect connect again instead of publishing
            // DISCONNECTED.
            _longReconnect = true;
            await Disconnect(false);
        }

        public async Task StartWatchdog()
        {
            // Stop then Start restarts the period from now.
            _watchdogTimer.Stop();
            _watchdogTimer.Start();
            _watchingData = true;
        }

        private void StopWatchdog()
        {
            _watchdogTimer.Stop();
            _watchingData = false;
        }

        #endregion IBLEDeviceService implmentation

        /// <summary>
        /// Updates the ble service state
        /// </summary>
        /// <param name="state">The new state</param>
        private void UpdateBLEState(BLEStates state)
        {
            // Every call is broadcast, including one that repeats the current state.
            _state = state;
           
            MessagingCenter.Send<IBLEDeviceService, BLEStates>(this, BLEDeviceConstants.BLE_STATE_CHANGED, _state);
        }
    }

    /// <summary>
    /// Implements the BluetoothGattCallback class.
    /// Overrides methods to forward the Android GATT callbacks
    /// to the parent service.
    /// </summary>
    public class GattCallback : BluetoothGattCallback
    {
        /// <summary>
        /// Every callback is forwarded to this service.
        /// </summary>
        private BLEService_Android _parent;

        public GattCallback(BLEService_Android parent)
        {
            _parent = parent;
        }

        /// <summary>
        /// Receives connection state change events for BLE device
        /// </summary>
        /// <param name="gatt">The GATT server proxy</param>
        /// <param name="status">The GATT status</param>
        /// <param name="newState">The new BLE device state</param>
        public override async void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            // The base handler runs first, then the event is handed to the service.
            base.OnConnectionStateChange(gatt, status, newState);
            await _parent.OnGattStateChanged(gatt, status, newState);
        }

        /// <summary>
        /// Receives remote RSSI readings
        /// </summary>
        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, [GeneratedEnum] GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
        }

        /// <summary>
        /// Invoked in response to gatt.DiscoverServices()
        /// </summary>
        public override void OnServicesDiscovered(BluetoothGatt gatt, [GeneratedEnum] GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);

            _parent.OnServicesDiscovered(gatt, status);
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            _parent.OnCharacteristicChanged(gatt, characteristic);
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            _parent.OnCharacteristicRead(gatt, characteristic);
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, [GeneratedEnum] GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            _parent.OnCharacteristicWrite(gatt, characteristic, status);
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, [GeneratedEnum] GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            _parent.OnDescriptorWrite(gatt, descriptor, status);
        }
    }
}
