// Stand-in for Android.Bluetooth and Android.Bluetooth.LE of Mono.Android: a simulated Bluetooth LE
// radio. Scans report the engine modules in range (Device/EngineModule.cs); a GATT connection calls
// its BluetoothGattCallback from its own thread, one operation at a time, as a phone does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.Bluetooth.Simulated;
using Java.Util;

namespace Android.Bluetooth
{
    /// <summary>
    /// Simulates the Android Bluetooth LE client over modules loaded once, lazily, by the adapter.
    /// A scan walks those modules on a pool thread, 100 ms apart, and reports each matching one
    /// once; starting another scan with the same callback cancels the first. ConnectGatt gives a
    /// BluetoothGatt with its own background thread, which runs queued actions in order and makes
    /// every callback from that thread. After Close, queued actions are skipped. A module
    /// notification reaches OnCharacteristicChanged only while connected, after
    /// SetCharacteristicNotification enabled it and a descriptor write gave the
    /// client-configuration descriptor a nonzero first byte.
    /// </summary>
    public enum Bond { None = 10, Bonding = 11, Bonded = 12 }

    public enum GattStatus
    {
        Success = 0,
        ReadNotPermitted = 2,
        WriteNotPermitted = 3,
        RequestNotSupported = 6,
        Failure = 257
    }

    public enum ProfileState { Disconnected = 0, Connecting = 1, Connected = 2, Disconnecting = 3 }

    public enum ProfileType { Headset = 1, A2dp = 2, Health = 3, Gatt = 7, GattServer = 8 }

    public enum GattWriteType { NoResponse = 1, Default = 2, Signed = 4 }

    public class BluetoothManager : Java.Lang.Object
    {
        internal static BluetoothManager Instance { get; } = new BluetoothManager();

        public BluetoothAdapter Adapter { get; } = new BluetoothAdapter();

        public IList<BluetoothDevice> GetConnectedDevices(ProfileType profile)
        {
            // Any profile other than Gatt gives an empty list here, while Android accepts only
            // Gatt and GattServer and throws for the rest.
            return Adapter.Modules.Where(m => profile == ProfileType.Gatt && m.IsConnected).Select(m => m.Device).ToList();
        }
    }

    public class BluetoothAdapter : Java.Lang.Object
    {
        readonly Lazy<List<EngineModule>> _modules = new Lazy<List<EngineModule>>(EngineModule.LoadAll);
        readonly Dictionary<ILeScanCallback, CancellationTokenSource> _scans = new Dictionary<ILeScanCallback, CancellationTokenSource>();

        internal List<EngineModule> Modules => _modules.Value;

        /// <summary>Bluetooth switched on; a host or test switches it off.</summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>Reports each module in range that advertises one of the UUIDs, from another thread.</summary>
        public bool StartLeScan(UUID[] serviceUuids, ILeScanCallback callback)
        {
            var cts = new CancellationTokenSource();
            lock (_scans)
            {
                if (_scans.TryGetValue(callback, out var old))
                    old.Cancel();
                _scans[callback] = cts;
            }
            Task.Run(async () =>
            {
                foreach (var module in Modules)
                {
                    await Task.Delay(100);
                    if (cts.IsCancellationRequested)
                        return;
                    if (serviceUuids == null || serviceUuids.Any(module.Advertises))
                        callback.OnLeScan(module.Device, module.Rssi, module.ScanRecord);
                }
            });
            return true;
        }

        public void StopLeScan(ILeScanCallback callback)
        {
            lock (_scans)
            {
                if (_scans.TryGetValue(callback, out var cts))
                {
                    cts.Cancel();
                    _scans.Remove(callback);
                }
            }
        }

        public interface ILeScanCallback
        {
            void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord);
        }
    }

    public class BluetoothDevice : Java.Lang.Object
    {
        readonly EngineModule _module;

        internal BluetoothDevice(EngineModule module)
        {
            _module = module;
        }

        public string Name => _module.Name;

        public string Address => _module.Address;

        /// <summary>
        /// This is always None here, while Android reports the device's real bond state.
        /// </summary>
        public Bond BondState => Bond.None;

        public BluetoothGatt ConnectGatt(Android.Content.Context context, bool autoConnect, BluetoothGattCallback callback)
        {
            var gatt = new BluetoothGatt(this, _module, callback, autoConnect);
            gatt.Retry();
            return gatt;
        }
    }

    /// <summary>
    /// A GATT client connection. Requests are queued and answered on the connection's thread.
    /// </summary>
    public class BluetoothGatt : Java.Lang.Object
    {
        readonly EngineModule _module;
        readonly BluetoothGattCallback _callback;
        readonly bool _autoConnect;
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        readonly HashSet<UUID> _localNotify = new HashSet<UUID>();
        volatile bool _closed;
        volatile bool _connected;
        List<BluetoothGattService> _services = new List<BluetoothGattService>();

        internal BluetoothGatt(BluetoothDevice device, EngineModule module, BluetoothGattCallback callback, bool autoConnect)
        {
            Device = device;
            _module = module;
            _callback = callback;
            _autoConnect = autoConnect;
            new Thread(Run) { IsBackground = true, Name = "Gatt " + device.Address }.Start();
        }

        public BluetoothDevice Device { get; }

        public IList<BluetoothGattService> Services => _services;

        void Run()
        {
            foreach (var action in _queue.GetConsumingEnumerable())
            {
                if (_closed)
                    continue;
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("BluetoothGatt callback failed: " + ex);
                }
            }
        }

        /// <summary>
        /// Every request is queued and accepted here, so several reads and writes can be pending at
        /// once. Android keeps one GATT operation outstanding and returns false for a second call
        /// until the first one's callback has run.
        /// </summary>
        bool Post(Action action)
        {
            try
            {
                if (!_closed)
                    _queue.Add(action);
                return !_closed;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>Connects when the module is available; with autoConnect it waits for it.</summary>
        internal void Retry()
        {
            Post(() =>
            {
                if (_connected)
                    return;
                if (_module.Attach(this, _autoConnect))
                {
                    _connected = true;
                    _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Connected);
                }
                else if (!_autoConnect)
                {
                    _callback.OnConnectionStateChange(this, (GattStatus)133, ProfileState.Disconnected);
                }
            });
        }

        /// <summary>The module went away (e.g. rebooting).</summary>
        internal void LinkLost()
        {
            Post(() =>
            {
                if (!_connected)
                    return;
                _connected = false;
                _callback.OnConnectionStateChange(this, (GattStatus)8, ProfileState.Disconnected);
                if (_autoConnect)
                    _module.Wait(this);
            });
        }

        /// <summary>A notification or indication from the module; delivered when the client enabled it.</summary>
        internal void Notify(UUID charUuid, byte[] value)
        {
            Post(() =>
            {
                var chr = _services.SelectMany(s => s.Characteristics).FirstOrDefault(c => c.Uuid.Equals(charUuid));
                var cccd = chr?.GetDescriptor(BluetoothGattDescriptor.ClientConfiguration);
                bool local;
                lock (_localNotify)
                    local = _localNotify.Contains(charUuid);
                if (!_connected || !local || cccd?.ServerValue == null || cccd.ServerValue[0] == 0)
                    return;
                chr.SetValue(value);
                _callback.OnCharacteristicChanged(this, chr);
            });
        }

        public bool Connect()
        {
            Retry();
            return true;
        }

        public void Disconnect()
        {
            Post(() =>
            {
                _module.Detach(this);
                if (!_connected)
                    return;
                _connected = false;
                _callback.OnConnectionStateChange(this, GattStatus.Success, ProfileState.Disconnected);
            });
        }

        public void Close()
        {
            _closed = true;
            _connected = false;
            _module.Detach(this);
            _queue.CompleteAdding();
        }

        public bool DiscoverServices()
        {
            return _connected && Post(() =>
            {
                _services = _module.BuildServices();
                _callback.OnServicesDiscovered(this, GattStatus.Success);
            });
        }

        /// <summary>
        /// No characteristic properties are checked here. Android returns false when the
        /// characteristic lacks the read property, or the matching write property for
        /// WriteCharacteristic.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            return _connected && Post(() =>
            {
                characteristic.SetValue(_module.Read(characteristic.Service.Uuid, characteristic.Uuid));
                _callback.OnCharacteristicRead(this, characteristic, GattStatus.Success);
            });
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            byte[] value = characteristic.GetValue();
            return _connected && Post(() =>
            {
                var status = _module.Write(characteristic.Service.Uuid, characteristic.Uuid, value);
                _callback.OnCharacteristicWrite(this, characteristic, status);
            });
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            byte[] value = descriptor.GetValue();
            return _connected && Post(() =>
            {
                descriptor.ServerValue = value;
                _callback.OnDescriptorWrite(this, descriptor, GattStatus.Success);
            });
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_localNotify)
            {
                if (enable)
                    _localNotify.Add(characteristic.Uuid);
                else
                    _localNotify.Remove(characteristic.Uuid);
            }
            return true;
        }

        public bool ReadRemoteRssi()
        {
            return _connected && Post(() => _callback.OnReadRemoteRssi(this, _module.Rssi, GattStatus.Success));
        }
    }

    public class BluetoothGattCallback : Java.Lang.Object
    {
        public virtual void OnConnectionStateChange(BluetoothGatt gatt, GattStatus status, ProfileState newState) { }
        public virtual void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status) { }
        public virtual void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status) { }
        public virtual void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic) { }
        public virtual void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status) { }
        public virtual void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status) { }
    }

    public class BluetoothGattService : Java.Lang.Object
    {
        public BluetoothGattService(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public IList<BluetoothGattCharacteristic> Characteristics { get; } = new List<BluetoothGattCharacteristic>();

        public bool AddCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            characteristic.Service = this;
            Characteristics.Add(characteristic);
            return true;
        }

        public BluetoothGattCharacteristic GetCharacteristic(UUID uuid) => Characteristics.FirstOrDefault(c => c.Uuid.Equals(uuid));
    }

    public class BluetoothGattCharacteristic : Java.Lang.Object
    {
        byte[] _value;

        public BluetoothGattCharacteristic(UUID uuid)
        {
            Uuid = uuid;
        }

        public UUID Uuid { get; }

        public BluetoothGattService Service { get; internal set; }

        public GattWriteType WriteType { get; set; } = GattWriteType.Default;

        public IList<BluetoothGattDescriptor> Descriptors { get; } = new List<BluetoothGattDescriptor>();

        public bool AddDescriptor(BluetoothGattDescriptor descriptor)
        {
            descriptor.Characteristic = this;
            Descriptors.Add(descriptor);
            return true;
        }

        public BluetoothGattDescriptor GetDescriptor(UUID uuid) => Descriptors.FirstOrDefault(d => d.Uuid.Equals(uuid));

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value?.ToArray();
            return true;
        }
    }

    public class BluetoothGattDescriptor : Java.Lang.Object
    {
        internal static readonly UUID ClientConfiguration = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        byte[] _value;

        public BluetoothGattDescriptor(UUID uuid)
        {
            Uuid = uuid;
        }

        public static IList<byte> EnableNotificationValue => new byte[] { 0x01, 0x00 };

        public static IList<byte> EnableIndicationValue => new byte[] { 0x02, 0x00 };

        public static IList<byte> DisableNotificationValue => new byte[] { 0x00, 0x00 };

        public UUID Uuid { get; }

        public BluetoothGattCharacteristic Characteristic { get; internal set; }

        /// <summary>The value the module holds for this connection, set by a descriptor write.</summary>
        internal byte[] ServerValue { get; set; }

        public byte[] GetValue() => _value;

        public bool SetValue(byte[] value)
        {
            _value = value?.ToArray();
            return true;
        }
    }
}

namespace Android.Bluetooth.LE
{
    public class ScanResult : Java.Lang.Object
    {
        public BluetoothDevice Device { get; internal set; }

        public int Rssi { get; internal set; }
    }
}
