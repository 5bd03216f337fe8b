/*
 * Exposes a Bluetooth LE GATT service named "WiFi Service" from the device's GATT profile. App
 * calls become characteristic writes and reads through IBLEService, and characteristic messages
 * from the broker become properties and MessagingCenter messages. Setup must run before any
 * command, because every command reads the service UUID and its characteristic UUIDs from
 * _gattServiceInfo. Each outgoing command builds a BLECharacteristicInfo from the service UUID, a
 * characteristic UUID looked up by name, the inherited descriptor UUID and a short byte payload.
 * Replies, whether notifications or reads, all go to OnCharacteristicChanged. It matches them by
 * characteristic UUID, parses fixed byte layouts and updates SignalStrength, WiFiConnected or
 * ServiceVersion, or sends a message to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.Enum;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services;
using Elsavan.Utility;
using Elsavan.Utility.SystemLog;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Elsavan.Core.Services.Bluetooth.WiFiService))]

namespace Elsavan.Core.Services.Bluetooth
{
    /// <summary>
    /// The assembly attribute above registers this class with DependencyService. _gattServiceInfo,
    /// _initialized and _characteristicDescriptorUUID are not declared here; they come from
    /// BluetoothGattService.
    /// </summary>
    public class WiFiService : BluetoothGattService, IWiFiService
    {
        bool _configuringNotification = false;
        /// <summary>
        /// Filled again by CreateCharacteristicNotificationList on every Setup, so it only holds
        /// the entries from the latest run.
        /// </summary>
        List<BLECharacteristicInfo> _characteristicNotificationList;

        private string WiFi_Service_UUID;

        /// <summary>
        /// WiFi Service Name
        /// </summary>
        private string SERVICE_NAME = "WiFi Service";

        /// <summary>
        /// Characteristic Names
        /// </summary>
        private string CHARACTERISTIC_VERSION = "Version";
        /// <summary>
        /// These names must equal the Name values in the GATT profile. A lookup that finds no match
        /// yields a null characteristic UUID through FirstOrDefault()?.Uuid instead of throwing.
        /// </summary>
        private string CHARACTERISTIC_SCAN_CONTROL_POINT = "Scan Control Point";
        private string CHARACTERISTIC_SCAN_RESPONSE = "Scan Response";
        private string CHARACTERISTIC_READ_SAVED_AP = "Read Saved AP";
        private string CHARACTERISTIC_CONNECT_CONTROL_POINT = "Connect Control Point";
        private string CHARACTERISTIC_DELETE_SAVED_AP = "Delete Saved AP";
        private string CHARACTERISTIC_CREATE_UPDATE_SAVED_AP = "Create Update Saved AP";
        private string CHARACTERISTIC_SIGNAL_STRENGTH = "Signal Strength";

        /// <summary>
        /// BLE Service that handles the WiFi characteristic actions. 
        /// </summary>
        private IBLEService _bleService;
        /// <summary>
        /// Holds the last signed 16-bit value from a Signal Strength notification. It stays 0 until
        /// a payload of at least two bytes arrives.
        /// </summary>
        public int SignalStrength { get; private set; }

        /// <summary>
        /// Changes only when a Connect Control Point reply carries at least two bytes, and is true
        /// only when the first byte is 0x01.
        /// </summary>
        public bool WiFiConnected { get; private set; }

        /// <summary>
        /// Set to a new empty list by each Setup call.
        /// </summary>
        public List<AccessPoint> AccessPoints { get; private set; }

        /// <summary>
        /// Set from a Version reply of at least two bytes. A shorter reply leaves the previous
        /// value in place.
        /// </summary>
        public int ServiceVersion { get; private set; }

        /// <summary>
        /// Resolved once here; every write and read below goes through this instance.
        /// </summary>
        public WiFiService() : base()
        {
            _bleService = DependencyService.Get<IBLEService>();
        }

        /// <summary>
        /// Order matters here. InitializeService fills _gattServiceInfo, and RegisterWithBroker and
        /// the notification list both read its Name, Uuid and Characteristics. The completion
        /// message goes out only after all the notification requests have been awaited.
        /// </summary>
        public async Task Setup()
        {
            // Cleared first so that if the profile no longer has the service, the old service info
            // is not reused and _initialized stays false.
            _gattServiceInfo = null;
            _initialized = false;
            InitializeService();
            RegisterWithBroker();
            AccessPoints = new List<AccessPoint>();
            await ConfigureCharacteristicNotification();
            MessagingCenter.Send(this as IWiFiService, "WiFiService Setup Complete");
        }

        /// <summary>
        /// Takes the first service in the GATT profile whose Name is exactly "WiFi Service". If
        /// there is none, the fields stay as Setup reset them.
        /// </summary>
        private void InitializeService()
        {
            GATTService service = DependencyService.Get<IDeviceDataService>().GetGattProfile().Service
                .Where(s => s.Name == SERVICE_NAME).FirstOrDefault();

            if (service != null)
            {
                _gattServiceInfo = service;
                _initialized = true;
            }
        }

        /// <summary>
        /// Message keys are built from the service name plus the message type, so the broker must
        /// be registered with the same service info that the keys use.
        /// </summary>
        private void RegisterWithBroker()
        {
            IBLEMessageBroker broker = DependencyService.Get<IBLEMessageBroker>();

            if (broker != null)
            {
                broker.RegisterService(_gattServiceInfo);
                // Removing earlier subscriptions before adding new ones keeps a repeated Setup
                // from running each handler more than once per message.
                UnsubscribeFromMessages(broker);
                // Change notifications for any characteristic of this service are routed to the
                // shared parser.
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                    broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged),
                    async (sender, arg) =>
                    {
                        await OnCharacteristicChanged(arg);
                    });
                // Replies to ReadConnectionStatus and ReadServiceVersion arrive as reads.
                MessagingCenter.Subscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                    broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicRead),
                    async (sender, arg) => await OnCharacteristicChanged(arg));
            }
        }

        /// <summary>
        /// The keys must be built exactly as in RegisterWithBroker, or the unsubscribe matches
        /// nothing.
        /// </summary>
        private void UnsubscribeFromMessages(IBLEMessageBroker broker)
        {
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicChanged));
            MessagingCenter.Unsubscribe<IBLEMessageBroker, BLECharacteristicData>(this,
                broker.BuildMessageKey(_gattServiceInfo.Name, BLEMessageTypes.CharacteristicRead));
        }

        /// <summary>
        /// Sends one notification request per list entry and waits 250 ms after each. With five
        /// entries, Setup therefore takes at least about 1.25 seconds before it sends its
        /// completion message.
        /// </summary>
        private async Task ConfigureCharacteristicNotification()
        {
            _configuringNotification = true;
            ISystemLog SystemLog = DependencyService.Get<ISystemLog>();
            SystemLog.Info("ConfigureCharacteristicNotification");
            CreateCharacteristicNotificationList();
            foreach (var item in _characteristicNotificationList)
            {
                _bleService.SetCharacteristicNotification(item, false);
                await Task.Delay(250);
            }
        }
        /// <summary>
        /// Builds entries for five characteristics: scan control point, scan response, connect
        /// control point, read saved AP and signal strength. Version, Delete Saved AP and Create
        /// Update Saved AP get no entry, so their replies arrive only as reads.
        /// </summary>
        private void CreateCharacteristicNotificationList()
        {
            _characteristicNotificationList = new List<BLECharacteristicInfo>();
            var scanControlPointNotification = new BLECharacteristicInfo();
            scanControlPointNotification.ServiceUUID = _gattServiceInfo.Uuid;
            // If the profile has no characteristic with this name, the entry is still added, with
            // a null characteristic UUID.
            scanControlPointNotification.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_SCAN_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            scanControlPointNotification.DescriptorUUID = _characteristicDescriptorUUID;
            scanControlPointNotification.Notify = true;
            _characteristicNotificationList.Add(scanControlPointNotification);

            var scanResponseNotification = new BLECharacteristicInfo();
            scanResponseNotification.ServiceUUID = _gattServiceInfo.Uuid;
            scanResponseNotification.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_SCAN_RESPONSE)
                .FirstOrDefault()?.Uuid;
            scanResponseNotification.DescriptorUUID = _characteristicDescriptorUUID;
            scanResponseNotification.Notify = true;
            _characteristicNotificationList.Add(scanResponseNotification);

            var connectControlPointNotification = new BLECharacteristicInfo();
            connectControlPointNotification.ServiceUUID = _gattServiceInfo.Uuid;
            connectControlPointNotification.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_CONNECT_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            connectControlPointNotification.DescriptorUUID = _characteristicDescriptorUUID;
            connectControlPointNotification.Notify = true;
            _characteristicNotificationList.Add(connectControlPointNotification);

            var readSavedAPNotification = new BLECharacteristicInfo();
            readSavedAPNotification.ServiceUUID = _gattServiceInfo.Uuid;
            readSavedAPNotification.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_READ_SAVED_AP)
                .FirstOrDefault()?.Uuid;
            readSavedAPNotification.DescriptorUUID = _characteristicDescriptorUUID;
            readSavedAPNotification.Notify = true;
            _characteristicNotificationList.Add(readSavedAPNotification);

            var signalStrengthNotification = new BLECharacteristicInfo();
            signalStrengthNotification.ServiceUUID = _gattServiceInfo.Uuid;
            signalStrengthNotification.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_SIGNAL_STRENGTH)
                .FirstOrDefault()?.Uuid;
            signalStrengthNotification.DescriptorUUID = _characteristicDescriptorUUID;
            signalStrengthNotification.Notify = true;
            _characteristicNotificationList.Add(signalStrengthNotification);
        }

        /// <summary>
        /// Writes the two bytes [0x01, 0xFF] to the connect control point. The indexed overload
        /// sends this same payload for any index outside 0–5.
        /// </summary>
        public void ConnectControlPoint()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x01);
            bytes.Add(0xFF);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_CONNECT_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }
        /// <summary>
        /// An index from 0 to 5 goes into the second byte, for example 3 gives [0x01, 0x03]. Values
        /// such as -1 or 6 fall back to the parameterless overload.
        /// </summary>
        public void ConnectControlPoint(int index)
        {
            if (index > 5 || index < 0)
            {
                ConnectControlPoint();
            }
            else
            {
                List<byte> bytes = new List<byte>();
                bytes.Add(0x01);
                bytes.Add(Convert.ToByte(index));
                BLECharacteristicInfo bci = new BLECharacteristicInfo();
                bci.ServiceUUID = _gattServiceInfo.Uuid;
                bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                    .Where(c => c.Name == CHARACTERISTIC_CONNECT_CONTROL_POINT)
                    .FirstOrDefault()?.Uuid;
                bci.DescriptorUUID = _characteristicDescriptorUUID;
                bci.Data = bytes.ToArray();
                bci.Notify = true;
                _bleService.WriteCharacteristic(bci);
            }

        }

        /// <summary>
        /// Writes the single byte 0xFF to Delete Saved AP. DeleteAccessPoint falls back to this
        /// when its index is out of range.
        /// </summary>
        public void DeleteAllAccessPoint()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0xFF);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_DELETE_SAVED_AP)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// The range check keeps Convert.ToByte from throwing OverflowException. For example, 7
        /// sends [0x07], while -1 or 256 call DeleteAllAccessPoint. An index of 255 sends the same
        /// 0xFF byte as deleting all.
        /// </summary>
        public void DeleteAccessPoint(int index)
        {
            if (index > 255 || index < 0)
            {
                DeleteAllAccessPoint();
            }
            else
            {
                List<byte> bytes = new List<byte>();
                bytes.Add(Convert.ToByte(index));
                BLECharacteristicInfo bci = new BLECharacteristicInfo();
                bci.ServiceUUID = _gattServiceInfo.Uuid;
                bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                    .Where(c => c.Name == CHARACTERISTIC_DELETE_SAVED_AP)
                    .FirstOrDefault()?.Uuid;
                bci.DescriptorUUID = _characteristicDescriptorUUID;
                bci.Data = bytes.ToArray();
                bci.Notify = true;
                _bleService.WriteCharacteristic(bci);
            }

        }

        /// <summary>
        /// Writes [0x00] to the same characteristic that ConnectControlPoint writes [0x01, …] to.
        /// </summary>
        public void DisconnectControlPoint()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x00);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_CONNECT_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// Writes [0x00] to Read Saved AP. Each saved entry then comes back through the ReadSavedAP
        /// branch of OnCharacteristicChanged, which sends one AccessPoint per message.
        /// </summary>
        public void ReadAccessPoints()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x00);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_READ_SAVED_AP)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// A read with no payload. The reply arrives through the CharacteristicRead subscription
        /// and is handled in the ConnectControlPoint branch, which sends the connection-status
        /// tuple.
        /// </summary>
        public void ReadConnectionStatus()
        {
            BLECharacteristicInfo bLECharacteristicInfo = new BLECharacteristicInfo();
            bLECharacteristicInfo.ServiceUUID = _gattServiceInfo.Uuid;
            bLECharacteristicInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_CONNECT_CONTROL_POINT).FirstOrDefault()?.Uuid;
            bLECharacteristicInfo.DescriptorUUID = _characteristicDescriptorUUID;
            bLECharacteristicInfo.Data = null;
            bLECharacteristicInfo.Notify = true;
            _bleService?.ReadCharacteristic(bLECharacteristicInfo);
        }

        /// <summary>
        /// The reply is parsed in the Version branch of OnCharacteristicChanged, which sets
        /// ServiceVersion.
        /// </summary>
        public void ReadServiceVersion()
        {
            BLECharacteristicInfo bLECharacteristicInfo = new BLECharacteristicInfo();
            bLECharacteristicInfo.ServiceUUID = _gattServiceInfo.Uuid;
            bLECharacteristicInfo.CharacteristicUUID = _gattServiceInfo.Characteristics.Where(c => c.Name == CHARACTERISTIC_VERSION).FirstOrDefault()?.Uuid;
            bLECharacteristicInfo.DescriptorUUID = _characteristicDescriptorUUID;
            bLECharacteristicInfo.Data = null;
            bLECharacteristicInfo.Notify = true;
            _bleService?.ReadCharacteristic(bLECharacteristicInfo);
        }

        /// <summary>
        /// Builds a 108-byte record: index at 0, auto-connect at 1, SSID at 2–33, SSID length at
        /// 34, BSSID at 35–40, channel at 41, security at 42, passphrase at 43–106 and passphrase
        /// length at 107 (1+1+32+1+6+1+1+64+1 = 108). Index must be 0–255 or Convert.ToByte throws.
        /// </summary>
        public void SaveAccessPoint(AccessPoint accessPoint)
        {
            List<byte> bytes = new List<byte>();

            bytes.Add(Convert.ToByte(accessPoint.Index)); //0

            bytes.Add(accessPoint.AutoConnect ? (byte)0x01 : (byte)0x00); //1

            // PadRight only lengthens a string, so the SSID must be at most 32 characters to keep
            // the later offsets fixed. ASCII encoding turns non-ASCII characters into '?', so the
            // length byte below, a character count, equals the byte count.
            byte[] ssidBytes = System.Text.Encoding.ASCII.GetBytes(accessPoint.SSID.PadRight(32, '\0')); //2-33
            bytes.AddRange(ssidBytes);

            bytes.Add(Convert.ToByte(accessPoint.SSID.Length)); //34

            // Parsing an all-zero MAC yields six zero bytes, which fill the BSSID field.
            bytes.AddRange(GetMACBytes("00:00:00:00:00:00")); // 35-40 BSSID is assigned by GATT server. Send all 00's

            bytes.Add(Convert.ToByte(0x00)); //Channel is assigned by GATT server. 41
            // The Security enum value is written as a single byte, so its values must fit in
            // 0–255.
            bytes.Add((byte)accessPoint.Security); // Security Type 42

            // Passphrase - 43-106
            byte[] passwordBytes = System.Text.Encoding.ASCII.GetBytes(accessPoint.Passphrase.PadRight(64, '\0'));
            // As with the SSID, a passphrase longer than 64 characters would make the record
            // longer than 108 bytes.
            bytes.AddRange(passwordBytes);

            bytes.Add(Convert.ToByte(accessPoint.Passphrase.Length)); //107


            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_CREATE_UPDATE_SAVED_AP)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// Writes [0x01] to the scan control point. Results then arrive as Scan Response
        /// notifications, each handled in the ScanResponse branch and sent as one AccessPoint
        /// message.
        /// </summary>
        public void StartControlPointScan()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x01);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_SCAN_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// Writes [0x00] to the scan control point. The device's reply is logged as "Stopped" by
        /// the ScanControlPoint branch.
        /// </summary>
        public void StopControlPointScan()
        {
            List<byte> bytes = new List<byte>();
            bytes.Add(0x00);
            BLECharacteristicInfo bci = new BLECharacteristicInfo();
            bci.ServiceUUID = _gattServiceInfo.Uuid;
            bci.CharacteristicUUID = _gattServiceInfo.Characteristics
                .Where(c => c.Name == CHARACTERISTIC_SCAN_CONTROL_POINT)
                .FirstOrDefault()?.Uuid;
            bci.DescriptorUUID = _characteristicDescriptorUUID;
            bci.Data = bytes.ToArray();
            bci.Notify = true;
            _bleService.WriteCharacteristic(bci);
        }

        /// <summary>
        /// Handles both change notifications and read replies by comparing bcd.UUID with
        /// WiFiServiceCharacteristic values; a UUID that matches none is ignored. In most branches
        /// a payload shorter than the expected layout leaves defaults in place instead of throwing.
        /// </summary>
        async Task OnCharacteristicChanged(BLECharacteristicData bcd)
        {
            if (bcd.UUID == WiFiServiceCharacteristic.Version)
            {
                // The two bytes are read with BitConverter, so they are taken in host byte order.
                // For example, [0x02, 0x00] gives 2 on a little-endian device. The version is
                // logged even when the payload is too short.
                if (bcd.Data.Length >= 2)
                {
                    ServiceVersion = BitConverter.ToUInt16(bcd.Data, 0);
                }
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Version response --> Version {ServiceVersion}.");
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.ScanControlPoint)
            {
                // The status stays "Error" for an empty payload or a first byte other than 0x00 or
                // 0x01.
                string scanStatus = "Error";
                if (bcd.Data.Length >= 1)
                {
                    if (bcd.Data[0] == 0x00)
                        scanStatus = "Stopped";
                    else if (bcd.Data[0] == 0x01)
                        scanStatus = "Started";
                }
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Control Point response --> Scan {scanStatus}.");
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.ScanResponse)
            {
                // Scan response layout: SSID at 0–31, padded with NULs; BSSID starting at 33;
                // channel at 39; security at 40; and signal strength as a 16-bit value at 41–42.
                // That makes 43 bytes the minimum. A shorter payload still sends an AccessPoint
                // with default fields.
                AccessPoint ap = new AccessPoint();

                if (bcd.Data.Length >= 43)
                {
                    var ssidBytes = bcd.Data.Take(32).ToArray();
                    // Trailing NULs are removed. For example, "Home" followed by 28 zero bytes
                    // becomes "Home", and the byte count of 4 re-decodes bytes 0–3. An all-zero
                    // field gives an empty string, which is shown as "*hidden*".
                    string ssid = System.Text.Encoding.UTF8.GetString(ssidBytes).TrimEnd('\0');
                    int cnt = Math.Min(System.Text.Encoding.UTF8.GetByteCount(ssid), bcd.Data.Length);
                    if (ssid.Length == 0)
                    {
                        ap.SSID = "*hidden*";
                    }
                    else
                    {
                        ap.SSID = System.Text.Encoding.UTF8.GetString(bcd.Data, 0, cnt);
                    }
                    var macBytes = bcd.Data.Slice(33, 39);
                    // Each byte is formatted as two uppercase hex digits joined by colons, for
                    // example 0A 1B 2C 3D 4E 5F becomes "0A:1B:2C:3D:4E:5F".
                    ap.BSSID = $"{macBytes[0]:X2}:{macBytes[1]:X2}:{macBytes[2]:X2}:{macBytes[3]:X2}:{macBytes[4]:X2}:{macBytes[5]:X2}";
                    ap.Channel = bcd.Data[39];
                    ap.SetSecurity(bcd.Data[40]);
                    // Read as a signed value in host byte order; for example, bytes 0xC4 0xFF give
                    // -60 on a little-endian device.
                    ap.SignalStrength = BitConverter.ToInt16(bcd.Data, 41);
                }

                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Response --> SSID: {ap.SSID}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Response --> MAC: {ap.BSSID}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Response --> Channel: {ap.Channel}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Response --> Security: {ap.Security.ToString()}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Scan Response --> SignalStr: {ap.SignalStrength}");

                MessagingCenter.Send(this as IWiFiService, WiFiMessaging.ScanResponse, ap);
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.ConnectControlPoint)
            {
                // Byte 0 is the connected flag, where only 0x01 means connected, and byte 1 is a
                // result code. A payload shorter than two bytes still sends the tuple (false, 0)
                // but leaves WiFiConnected unchanged.
                bool wifiConnected = false;
                int resultCode = 0;
                if (bcd.Data.Length >= 2)
                {
                    if (bcd.Data[0] == 0x01)
                    {
                        wifiConnected = true;
                    }
                    WiFiConnected = wifiConnected;
                    resultCode = bcd.Data[1];
                }
                MessagingCenter.Send(this as IWiFiService, WiFiMessaging.ConnectionStatus, new Tuple<bool,int>(wifiConnected, resultCode));
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.DeleteSavedAP)
            {
                // These replies are only logged, with no state change or message sent.
                DependencyService.Get<ISystemLog>().Info("WiFi Service: Delete Saved AP response --> This is not an expected response.");
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.ReadSavedAP)
            {
                // The saved-AP layout matches the record SaveAccessPoint writes: index 0,
                // auto-connect 1, SSID 2–33, SSID length 34, BSSID from 35, channel 41, security
                // 42. The passphrase bytes are not read, and 43 bytes are required.
                AccessPoint accessPoint = new AccessPoint();

                if (bcd.Data.Length >= 43)
                {
                    accessPoint.Index = bcd.Data[0];
                    accessPoint.AutoConnect = bcd.Data[1] == 0x01 ? true : false;
                    // Unlike the scan response, the SSID length comes from the length byte, capped
                    // at 32 so decoding stays inside the field. For example, a length byte of 40
                    // decodes 32 bytes.
                    int ssidLength = Math.Min((int)bcd.Data[34], 32);
                    accessPoint.SSID = System.Text.Encoding.UTF8.GetString(bcd.Data, 2, ssidLength);
                    var macBytes = bcd.Data.Slice(35, 41);
                    accessPoint.BSSID = $"{macBytes[0]:X2}:{macBytes[1]:X2}:{macBytes[2]:X2}:{macBytes[3]:X2}:{macBytes[4]:X2}:{macBytes[5]:X2}";
                    accessPoint.Channel = bcd.Data[41];
                    accessPoint.SetSecurity(bcd.Data[42]);
                }

                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Saved AP Response --> Index: {accessPoint.Index}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Saved AP Response --> SSID: {accessPoint.SSID}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Saved AP Response --> MAC: {accessPoint.BSSID}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Saved AP Response --> Channel: {accessPoint.Channel}");
                DependencyService.Get<ISystemLog>().Info($"WiFi Service: Read Saved AP Response --> Security: {accessPoint.Security.ToString()}");

                MessagingCenter.Send(this as IWiFiService, WiFiMessaging.ReadResponse, accessPoint);
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.CreateUpdateSavedAP)
            {
                // Logged only, like the Delete Saved AP branch.
                DependencyService.Get<ISystemLog>().Info("WiFi Service: Create/Update Saved AP response --> This is not an expected response.");
            }
            else if (bcd.UUID == WiFiServiceCharacteristic.SignalStrength)
            {
                // Payloads shorter than two bytes are dropped without sending any message.
                if (bcd.Data.Length >= 2)
                {
                    SignalStrength = BitConverter.ToInt16(bcd.Data, 0);
                    MessagingCenter.Send(this as IWiFiService, WiFiMessaging.SignalStrength, SignalStrength);
                }
            }
        }
        #region Casting Functions
        /// <summary>
        /// Colons are turned into hyphens before PhysicalAddress.Parse. A string like
        /// "00:11:22:33:44:55" yields six bytes. A string whose only colon is at position 0 is left
        /// unchanged.
        /// </summary>
        private byte[] GetMACBytes(string mac)
        {
            if (mac.IndexOf(':') > 0)
                mac = mac.Replace(':', '-');

            return System.Net.NetworkInformation.PhysicalAddress.Parse(mac).GetAddressBytes();
        }
        #endregion
    }
}
