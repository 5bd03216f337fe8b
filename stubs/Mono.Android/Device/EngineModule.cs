// Stand-in for the engine module: the Bluetooth LE peripheral the app sets up. Modules come from a
// JSON data file (ELSAVAN_MODULES, default modules.json beside the app); each serves the GATT
// profile the app ships (Assets/GattProfile.json) and answers in the module's byte layouts.
// Connect Control Point status: 01 <saved index> when on Wi-Fi, else 00 <code>, code 0 = not
// connected, 1 = network not in range, 2 = wrong passphrase, 3 = no saved access point there.
// Cloud Control Point commands: 01 start update, 02 stop update, 03 sync twin data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Java.Util;
using Newtonsoft.Json;

namespace Android.Bluetooth.Simulated
{
    /// <summary>
    /// Simulates engine modules from a JSON file, each serving the GATT profile from the app's
    /// assets. Each characteristic UUID maps to a "Service/Characteristic" name, and reads and
    /// writes are answered by that name. Writes to a control point start delayed background work,
    /// which pushes notifications through the module's current connection. A module holds one
    /// connection at a time, and other clients that asked to wait are kept in a list. After a
    /// simulated firmware update the module drops its link, pauses, and retries the waiting
    /// clients. A timer sends the joined network's signal strength every second while a client is
    /// connected.
    /// </summary>
    class ModuleData
    {
        public string Name;
        public string Address;
        public int Rssi;
        public string AdvertisedService;
        public Dictionary<string, string> DeviceInformation = new Dictionary<string, string>();
        public List<Network> Networks = new List<Network>();
        public List<SavedAccessPoint> SavedAccessPoints = new List<SavedAccessPoint>();
        public int? ConnectedIndex;
        public string FirmwareUpdate = "Complete";
        public string UpdatedSoftwareRevision;
    }

    class Network
    {
        public string Ssid;
        public string Bssid;
        public int Channel;
        public string Security = "Open";
        public int Rssi;
        public string Passphrase = "";
        public bool Hidden;
    }

    class SavedAccessPoint
    {
        public int Index;
        public bool AutoConnect = true;
        public string Ssid;
        public string Security = "Open";
        public string Passphrase = "";
    }

    class Profile
    {
        public List<ProfileService> Service = new List<ProfileService>();
    }

    class ProfileService
    {
        public string Name;
        public string Uuid;
        public List<ProfileCharacteristic> Characteristics = new List<ProfileCharacteristic>();
    }

    class ProfileCharacteristic
    {
        public string Name;
        public string Uuid;
        public List<string> Descriptors = new List<string>();
    }

    class EngineModule
    {
        static readonly string[] SecurityNames = { "Open", "WEP", "WPA_WPA2_PSK" };
        static readonly UUID GenericAccess = UUID.FromString("00001800-0000-1000-8000-00805f9b34fb");
        static readonly UUID DeviceName = UUID.FromString("00002a00-0000-1000-8000-00805f9b34fb");

        readonly ModuleData _data;
        readonly Profile _profile;
        readonly Dictionary<UUID, string> _names = new Dictionary<UUID, string>();
        readonly List<BluetoothGatt> _waiting = new List<BluetoothGatt>();
        readonly Timer _signalTimer;
        BluetoothGatt _connection;
        bool _rebooting;
        byte _lastCode;
        CancellationTokenSource _scan = new CancellationTokenSource();
        CancellationTokenSource _update = new CancellationTokenSource();
        CancellationTokenSource _retry = new CancellationTokenSource();

        EngineModule(ModuleData data, Profile profile)
        {
            _data = data;
            _profile = profile;
            foreach (var s in profile.Service)
                foreach (var c in s.Characteristics)
                    _names[UUID.FromString(c.Uuid)] = s.Name + "/" + c.Name;
            Device = new BluetoothDevice(this);
            ScanRecord = BuildScanRecord();
            _signalTimer = new Timer(_ => SendSignalStrength(), null, 1000, 1000);
        }

        public static List<EngineModule> LoadAll()
        {
            string path = Environment.GetEnvironmentVariable("ELSAVAN_MODULES");
            if (string.IsNullOrEmpty(path))
                path = Path.Combine(AppContext.BaseDirectory, "modules.json");
            var modules = JsonConvert.DeserializeObject<List<ModuleData>>(File.ReadAllText(path));
            Profile profile;
            using (var reader = new StreamReader(Android.App.Application.Context.Assets.Open("GattProfile.json")))
                profile = JsonConvert.DeserializeObject<Profile>(reader.ReadToEnd());
            return modules.Select(m => new EngineModule(m, profile)).ToList();
        }

        public BluetoothDevice Device { get; }
        public string Name => _data.Name;
        public string Address => _data.Address;
        public int Rssi => _data.Rssi;
        public byte[] ScanRecord { get; }
        public bool IsConnected => _connection != null;

        public bool Advertises(UUID uuid)
        {
            return _data.AdvertisedService != null
                ? UUID.FromString(_data.AdvertisedService).Equals(uuid)
                : _profile.Service.Any(s => UUID.FromString(s.Uuid).Equals(uuid));
        }

        /// <summary>Advertising data: flags, the advertised 128-bit service UUIDs, the complete local name.</summary>
        byte[] BuildScanRecord()
        {
            var record = new List<byte> { 2, 0x01, 0x06 };
            var uuids = _profile.Service.Select(s => UUID.FromString(s.Uuid)).Where(Advertises).Take(1);
            foreach (var uuid in uuids)
            {
                record.AddRange(new byte[] { 17, 0x07 });
                record.AddRange(Guid.Parse(uuid.ToString()).ToByteArray());
            }
            byte[] name = Encoding.UTF8.GetBytes(Name ?? "");
            record.AddRange(new[] { (byte)(name.Length + 1), (byte)0x09 });
            record.AddRange(name);
            return record.ToArray();
        }

        public bool Attach(BluetoothGatt gatt, bool wait)
        {
            lock (_waiting)
            {
                if (!_rebooting && (_connection == null || _connection == gatt))
                {
                    _connection = gatt;
                    _waiting.Remove(gatt);
                    return true;
                }
                if (wait)
                    Wait(gatt);
                return false;
            }
        }

        public void Wait(BluetoothGatt gatt)
        {
            lock (_waiting)
                if (!_waiting.Contains(gatt))
                    _waiting.Add(gatt);
        }

        public void Detach(BluetoothGatt gatt)
        {
            lock (_waiting)
            {
                _waiting.Remove(gatt);
                if (_connection == gatt)
                    _connection = null;
            }
        }

        /// <summary>The client's copy of the module's GATT table.</summary>
        public List<BluetoothGattService> BuildServices()
        {
            var access = new BluetoothGattService(GenericAccess);
            access.AddCharacteristic(new BluetoothGattCharacteristic(DeviceName));
            var services = new List<BluetoothGattService> { access };
            foreach (var s in _profile.Service)
            {
                var service = new BluetoothGattService(UUID.FromString(s.Uuid));
                foreach (var c in s.Characteristics)
                {
                    var chr = new BluetoothGattCharacteristic(UUID.FromString(c.Uuid));
                    foreach (var d in c.Descriptors)
                        chr.AddDescriptor(new BluetoothGattDescriptor(UUID.FromString(d)));
                    service.AddCharacteristic(chr);
                }
                services.Add(service);
            }
            return services;
        }

        void Notify(string name, byte[] value)
        {
            var uuid = _names.FirstOrDefault(n => n.Value == name).Key;
            if (uuid != null)
                _connection?.Notify(uuid, value);
        }

        public byte[] Read(UUID service, UUID characteristic)
        {
            if (characteristic.Equals(DeviceName))
                return Encoding.UTF8.GetBytes(Name);
            _names.TryGetValue(characteristic, out string name);
            string[] parts = (name ?? "/").Split('/');
            if (parts[0] == "Device Information")
                return Encoding.UTF8.GetBytes(_data.DeviceInformation.TryGetValue(parts[1], out var text) ? text : "");
            switch (parts[1])
            {
                case "Version":
                    return new byte[] { 1, 0 };
                case "Connect Control Point":
                    return ConnectionStatus();
                case "Signal Strength":
                    return BitConverter.GetBytes((short)(ConnectedNetwork()?.Rssi ?? 0));
            }
            return new byte[0];
        }

        public GattStatus Write(UUID service, UUID characteristic, byte[] value)
        {
            if (!_names.TryGetValue(characteristic, out string name) || value == null || value.Length == 0)
                return GattStatus.WriteNotPermitted;
            switch (name)
            {
                case "WiFi Service/Scan Control Point":
                    _scan.Cancel();
                    _scan = new CancellationTokenSource();
                    if (value[0] == 0x01)
                        Later(ScanNetworks, _scan.Token);
                    else
                        Notify("WiFi Service/Scan Control Point", new byte[] { 0x00 });
                    break;
                case "WiFi Service/Create Update Saved AP":
                    if (value.Length < 108)
                        return GattStatus.Failure;
                    var ap = new SavedAccessPoint
                    {
                        Index = value[0],
                        AutoConnect = value[1] == 0x01,
                        Ssid = Encoding.ASCII.GetString(value, 2, Math.Min((int)value[34], 32)),
                        Security = SecurityNames[Math.Min((int)value[42], 2)],
                        Passphrase = Encoding.ASCII.GetString(value, 43, Math.Min((int)value[107], 64))
                    };
                    _data.SavedAccessPoints = _data.SavedAccessPoints.Where(a => a.Index != ap.Index).Concat(new[] { ap }).ToList();
                    // Saved over the slot it is joined through, the module leaves that network and joins anew.
                    if (ap.AutoConnect && _data.ConnectedIndex == ap.Index)
                        _data.ConnectedIndex = null;
                    if (ap.AutoConnect && _data.ConnectedIndex == null && _data.Networks.Any(n => !n.Hidden && n.Ssid == ap.Ssid))
                        Later(async t => { await Task.Delay(1000, t); Join(ap.Index); }, CancellationToken.None);
                    break;
                case "WiFi Service/Delete Saved AP":
                    _data.SavedAccessPoints = _data.SavedAccessPoints.Where(a => value[0] != 0xFF && a.Index != value[0]).ToList();
                    break;
                case "WiFi Service/Read Saved AP":
                    Later(ReadSavedAccessPoints, CancellationToken.None);
                    break;
                case "WiFi Service/Connect Control Point":
                    if (value[0] == 0x00)
                    {
                        _retry.Cancel();
                        _data.ConnectedIndex = null;
                        _lastCode = 0;
                        Notify(name, ConnectionStatus());
                    }
                    else
                    {
                        int index = value.Length > 1 ? value[1] : 0xFF;
                        Later(async t => { await Task.Delay(1000, t); Join(index); }, CancellationToken.None);
                    }
                    break;
                case "Cloud Service/Control Point":
                    _update.Cancel();
                    _update = new CancellationTokenSource();
                    if (value[0] == 0x01)
                        Later(Update, _update.Token);
                    else if (value[0] == 0x02)
                        Notify(name, new byte[] { 0x00 });
                    else if (value[0] == 0x03)
                        Later(async t => { Notify(name, new byte[] { 0x01 }); await Task.Delay(300, t); Notify(name, new byte[] { 0x02 }); }, _update.Token);
                    break;
                default:
                    return GattStatus.WriteNotPermitted;
            }
            return GattStatus.Success;
        }

        static void Later(Func<CancellationToken, Task> work, CancellationToken token)
        {
            Task.Run(async () =>
            {
                try
                {
                    await work(token);
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        async Task ScanNetworks(CancellationToken token)
        {
            Notify("WiFi Service/Scan Control Point", new byte[] { 0x01 });
            foreach (var n in _data.Networks.ToList())
            {
                await Task.Delay(150, token);
                var record = new byte[43];
                byte[] ssid = n.Hidden ? new byte[0] : Encoding.UTF8.GetBytes(n.Ssid);
                Array.Copy(ssid, record, Math.Min(ssid.Length, 32));
                record[32] = (byte)Math.Min(ssid.Length, 32);
                Mac(n.Bssid).CopyTo(record, 33);
                record[39] = (byte)n.Channel;
                record[40] = SecurityByte(n.Security);
                BitConverter.GetBytes((short)n.Rssi).CopyTo(record, 41);
                Notify("WiFi Service/Scan Response", record);
            }
            await Task.Delay(150, token);
            Notify("WiFi Service/Scan Control Point", new byte[] { 0x00 });
        }

        async Task ReadSavedAccessPoints(CancellationToken token)
        {
            foreach (var ap in _data.SavedAccessPoints.OrderBy(a => a.Index).ToList())
            {
                await Task.Delay(100, token);
                var network = _data.Networks.FirstOrDefault(n => n.Ssid == ap.Ssid);
                var record = new byte[43];
                record[0] = (byte)ap.Index;
                record[1] = (byte)(ap.AutoConnect ? 1 : 0);
                byte[] ssid = Encoding.UTF8.GetBytes(ap.Ssid);
                Array.Copy(ssid, 0, record, 2, Math.Min(ssid.Length, 32));
                record[34] = (byte)Math.Min(ssid.Length, 32);
                Mac(network?.Bssid).CopyTo(record, 35);
                record[41] = (byte)(network?.Channel ?? 0);
                record[42] = SecurityByte(ap.Security);
                Notify("WiFi Service/Read Saved AP", record);
            }
        }

        /// <summary>Joins the saved access point at the index (0xFF: the first auto-connect one that joins).</summary>
        void Join(int index)
        {
            var candidates = index == 0xFF
                ? _data.SavedAccessPoints.Where(a => a.AutoConnect).OrderBy(a => a.Index).ToList()
                : _data.SavedAccessPoints.Where(a => a.Index == index).ToList();
            _lastCode = 3;
            foreach (var ap in candidates)
            {
                var network = _data.Networks.FirstOrDefault(n => n.Ssid == ap.Ssid);
                if (network == null)
                    _lastCode = 1;
                else if (network.Security != "Open" && network.Passphrase != ap.Passphrase)
                    _lastCode = 2;
                else
                {
                    _data.ConnectedIndex = ap.Index;
                    break;
                }
            }
            Notify("WiFi Service/Connect Control Point", ConnectionStatus());
            // An auto-connect access point that did not join is tried again, and reported, every 5 s.
            _retry.Cancel();
            if (_data.ConnectedIndex == null && _connection != null && candidates.Any(a => a.AutoConnect))
                Later(async t => { await Task.Delay(5000, t); Join(index); }, (_retry = new CancellationTokenSource()).Token);
        }

        byte[] ConnectionStatus()
        {
            return _data.ConnectedIndex is int i ? new byte[] { 0x01, (byte)i } : new byte[] { 0x00, _lastCode };
        }

        Network ConnectedNetwork()
        {
            var ap = _data.SavedAccessPoints.FirstOrDefault(a => a.Index == _data.ConnectedIndex);
            return ap == null ? null : _data.Networks.FirstOrDefault(n => n.Ssid == ap.Ssid);
        }

        void SendSignalStrength()
        {
            var network = ConnectedNetwork();
            if (network != null && _connection != null)
                Notify("WiFi Service/Signal Strength", BitConverter.GetBytes((short)network.Rssi));
        }

        /// <summary>Firmware update: preparing, progress 0..100, then complete and a reboot, or failed.</summary>
        async Task Update(CancellationToken token)
        {
            const string cp = "Cloud Service/Control Point";
            Notify(cp, new byte[] { 0x01 });
            for (int progress = 0; progress <= 100; progress += 20)
            {
                await Task.Delay(250, token);
                if (_data.FirmwareUpdate == "Failed" && progress > 40)
                {
                    Notify(cp, new byte[] { 0x05 });
                    return;
                }
                Notify(cp, new byte[] { 0x03, (byte)progress });
            }
            await Task.Delay(250, token);
            Notify(cp, new byte[] { 0x04 });
            await Task.Delay(500, token);
            if (_data.UpdatedSoftwareRevision != null)
                _data.DeviceInformation["Software Revision"] = _data.UpdatedSoftwareRevision;
            BluetoothGatt lost;
            lock (_waiting)
            {
                _rebooting = true;
                lost = _connection;
                _connection = null;
            }
            lost?.LinkLost();
            await Task.Delay(1500);
            List<BluetoothGatt> waiting;
            lock (_waiting)
            {
                _rebooting = false;
                waiting = _waiting.ToList();
            }
            foreach (var gatt in waiting)
                gatt.Retry();
        }

        static byte SecurityByte(string security) => (byte)Math.Max(0, Array.IndexOf(SecurityNames, security));

        static byte[] Mac(string text)
        {
            return string.IsNullOrEmpty(text) ? new byte[6] : text.Split(':').Select(b => Convert.ToByte(b, 16)).ToArray();
        }
    }
}
