/*
 * Drives the app's Bluetooth, Wi-Fi and cloud services through DependencyService and records in a
 * Recorder every MessagingCenter message they send. Each test then waits on that record with Until
 * rather than on the calls themselves, because most results arrive later as messages from other
 * threads. Connect is the common start: scan until all three modules are seen, connect to one and
 * wait for its setup to finish. Every test disposes its Recorder and ends with
 * Ble.Disconnect(false), so the next test starts unconnected and its messages land only in its own
 * Recorder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.Enum;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Droid.BLE;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;

namespace Elsavan.Tests
{
    // IBLEService as 003 joins it (BLEService_Android of 002 underneath) on the simulated engine
    // modules of stubs/Mono.Android/Device/modules.json. Each test leaves its module as it found it.
    [Collection("App")]
    public class BleTests
    {
        /// <summary>
        /// OnWiFi is already on a saved access point, with index 0 in its connection status;
        /// NotOnWiFi is not, and the Wi-Fi and firmware tests use it.
        /// </summary>
        const string OnWiFi = "C4:7F:51:00:04:A1", NotOnWiFi = "C4:7F:51:00:07:C3";

        /// <summary>
        /// Calls HeadlessPlatform.Init before resolving the service, so that the platform is
        /// started by whichever test first reaches the service through Ble; WiFi and Driver do not
        /// call Init and rely on Ble having been used first, as Connect always does.
        /// </summary>
        static IBLEService Ble
        {
            get
            {
                HeadlessPlatform.Init();
                return DependencyService.Get<IBLEService>();
            }
        }

        static IWiFiService WiFi => DependencyService.Get<IWiFiService>();

        /// <summary>
        /// The cast throws if IBLEDeviceService is registered with another type; the tests need the
        /// driver's StartWatchdog and Reconnect.
        /// </summary>
        static BLEService_Android Driver => (BLEService_Android)DependencyService.Get<IBLEDeviceService>();

        /// <summary>
        /// Turns HeadlessPlatform.WaitUntil's answer into an assertion, with 20 seconds passed as
        /// the limit.
        /// </summary>
        static void Until(Func<bool> condition) => Assert.True(HeadlessPlatform.WaitUntil(condition, TimeSpan.FromSeconds(20)));

        /// <summary>
        /// The Recorder subscribes before scanning so that no discovery or state message is missed.
        /// Three devices are all the simulated modules (RSSI -52, -71 and -88 in the first test),
        /// and one Setup Complete marks the connection as ready.
        /// </summary>
        static async Task<Recorder> Connect(string address)
        {
            var rec = new Recorder();
            await Ble.StartScanning();
            Until(() => rec.Devices.Count == 3);
            Ble.StopScanning();
            Ble.ConnectToDevice(address);
            // Later tests count a second Setup Complete as the module having been set up again
            // after a reboot or a long reconnect.
            Until(() => rec.SetupsComplete.Count == 1);
            return rec;
        }

        [Fact]
        public async Task ScanReportsModulesInRange_ConnectRunsDiscoveryAndSetupsAndReadsDeviceInformation()
        {
            // using disposes the Recorder and so unsubscribes it even when an assertion throws.
            using (var rec = await Connect(OnWiFi))
            {
                // Each entry is the name, address and RSSI; they are sorted so that the order of
                // discovery does not matter.
                Assert.Equal(new[] { "VVM_4A1 C4:7F:51:00:04:A1 -52", "VVM_7C3 C4:7F:51:00:07:C3 -71", "VVM_9E5 C4:7F:51:00:09:E5 -88" },
                    rec.Devices.Items.Select(d => $"{d.Name} {d.Address} {d.RSSI}").OrderBy(s => s));
                var states = rec.States.Items.ToList();
                // The whole state sequence goes into the failure message, so a wrong order shows
                // what was received.
                Assert.True(states.IndexOf("CONNECTED") < states.IndexOf("SERVICES_DISCOVERED"), string.Join(",", states));
                Assert.True(Ble.IsModuleConnected && Ble.IsVvmModule);
                Assert.Equal("VVM_4A1", Ble.GetConnectedDeviceInfo().Name);

                var dis = DependencyService.Get<IDeviceInformationService>();
                Assert.Equal(new[] { "Marine Electronics", "VVM-200", "VVM200-0004A1", "HW_B2", "BL_1.0.4", "VVM_1_2_0_R" },
                    new[] { dis.ManufacturerName, dis.ModelNumber, dis.SerialNumber, dis.HardwareRevision, dis.FirmwareRevision, dis.SoftwareRevision });
                Assert.Equal("1.2.0", dis.FirmwareVersionNumber);

                // A module already on Wi-Fi reports its saved access point in use and its signal.
                WiFi.ReadConnectionStatus();
                Until(() => rec.Status.Count > 0);
                // Item1 is whether the module is on Wi-Fi and Item2 the index of the saved access
                // point it uses, here 0.
                Assert.Equal(Tuple.Create(true, 0), rec.Status.Items[0]);
                Until(() => rec.Signal.Count > 0);
                Assert.Equal(-48, rec.Signal.Items[0]);

                await Ble.Disconnect(false);
                // Disconnect is awaited, so DISCONNECTED is already the last state and no Until is
                // needed.
                Assert.Equal("DISCONNECTED", rec.States.Items.Last());
                Assert.False(Ble.IsModuleConnected || Ble.IsVvmModule);

                // With no cloud service in the profile, the cloud service's Setup still completes.
                var services = DependencyService.Get<IDeviceDataService>().GetGattProfile().Service;
                var cloud = services.Single(s => s.Name == "Cloud Service");
                // The profile's service list is changed in place; the finally puts the cloud
                // service back at its old index, so that later tests see the profile unchanged
                // even if Setup throws.
                var index = services.IndexOf(cloud);
                services.Remove(cloud);
                try
                {
                    await new ModuleCloudService().Setup();
                }
                finally
                {
                    services.Insert(index, cloud);
                }
                // Connect gave the first Setup Complete and this Setup alone gives the second.
                Assert.Equal(2, rec.SetupsComplete.Count);
            }
        }

        [Fact]
        public async Task WiFiScanSaveConnectReadAndDeleteAccessPoints()
        {
            using (var rec = await Connect(NotOnWiFi))
            {
                WiFi.StartControlPointScan();
                Until(() => rec.Scanned.Count == 3);
                // Scan results arrive one message per access point; each entry is SSID, BSSID,
                // channel, security and signal strength.
                Assert.Equal(new[] { "Marina Guest A0:B1:C2:00:00:02 11 Open -58", "Dockside A0:B1:C2:00:00:03 1 WPA_WPA2_PSK -63", "*hidden* A0:B1:C2:00:00:04 3 WPA_WPA2_PSK -74" },
                    rec.Scanned.Items.Select(a => $"{a.SSID} {a.BSSID} {a.Channel} {a.Security} {a.SignalStrength}"));

                // Index 0 is saved with a wrong passphrase, so connecting to it gives a status
                // with Item1 false; index 1 then holds the right passphrase for the same network.
                WiFi.SaveAccessPoint(new AccessPoint { Index = 0, SSID = "Dockside", Passphrase = "wrong", Security = WiFiSecurity.WPA_WPA2_PSK });
                WiFi.ConnectControlPoint(0);
                Until(() => rec.Status.Count == 1);
                Assert.False(rec.Status.Items[0].Item1);

                WiFi.SaveAccessPoint(new AccessPoint { Index = 1, SSID = "Dockside", Passphrase = "bollard-7", Security = WiFiSecurity.WPA_WPA2_PSK });
                WiFi.ConnectControlPoint(1);
                Until(() => rec.Status.Count == 2);
                Assert.Equal(Tuple.Create(true, 1), rec.Status.Items[1]);
                Until(() => rec.Signal.Count > 0);
                // -63 is the signal the scan gave for Dockside, now reported for the connection.
                Assert.Equal(-63, rec.Signal.Items[0]);

                WiFi.ReadAccessPoints();
                Until(() => rec.Saved.Count == 2);
                var saved = rec.Saved.Items[1];
                // BSSID and channel were not set when saving, yet the read gives the values
                // Dockside had in the scan.
                Assert.Equal("1 Dockside A0:B1:C2:00:00:03 1 WPA_WPA2_PSK", $"{saved.Index} {saved.SSID} {saved.BSSID} {saved.Channel} {saved.Security}");

                WiFi.DeleteAccessPoint(0);
                WiFi.ReadAccessPoints();
                // Saved keeps counting across reads: after index 0 is deleted the second read adds
                // only index 1, so the count goes from 2 to 3.
                Until(() => rec.Saved.Count == 3);
                Assert.Equal(1, rec.Saved.Items[2].Index);

                WiFi.DisconnectControlPoint();
                Until(() => rec.Status.Count == 3);
                Assert.False(rec.Status.Items[2].Item1);
                // Deleting every saved access point undoes this test's saves, so later tests on
                // NotOnWiFi start with none saved.
                WiFi.DeleteAllAccessPoint();
                await Ble.Disconnect(false);
            }
        }

        [Fact]
        public async Task FirmwareUpdateReportsStatusesAndProgress_ThenTheModuleRebootsAndIsSetUpAgain()
        {
            using (var rec = await Connect(NotOnWiFi))
            {
                DependencyService.Get<IModuleCloudService>().StartOTA();
                // The update reboots the module, which is disconnected and then set up again; the
                // second Setup Complete marks the end of the whole update.
                Until(() => rec.SetupsComplete.Count == 2);
                // Progress comes in steps of 20 from 0 to 100.
                Assert.Equal(new[] { 0, 20, 40, 60, 80, 100 }, rec.Progress.Items);
                Assert.Equal(ModuleCloudState.Syncing, rec.Cloud.Items.First());
                Assert.Equal(ModuleCloudState.UpdateComplete, rec.Cloud.Items.Last());
                Assert.Contains("DISCONNECTED", rec.States.Items);
                // The test makes no connect call after the reboot, so this connection was made
                // again by the service.
                Assert.True(Ble.IsModuleConnected);
                await Ble.Disconnect(false);
            }
        }

        [Fact]
        public async Task WatchdogKeepsTheLinkWhileTheModuleSendsItsSignalStrength()
        {
            using (var rec = await Connect(OnWiFi))
            {
                await Driver.StartWatchdog();
                // A reading comes each second; had none come, the watchdog's third reconnect, a long one, would.
                int readings = rec.Signal.Count;
                // More than 30 readings at one a second take over 30 seconds, so the limit here is
                // 60 seconds instead of Until's 20.
                Assert.True(HeadlessPlatform.WaitUntil(() => rec.Signal.Count > readings + 30, TimeSpan.FromSeconds(60)));
                // A long reconnect would show DISCONNECTING; the soft ones send none, as
                // EveryThirdReconnectIsALongOne shows.
                Assert.DoesNotContain("DISCONNECTING", rec.States.Items);
                await Ble.Disconnect(false);
            }
        }

        [Fact]
        public async Task AUserDisconnectStopsTheWatchdog()
        {
            using (var rec = await Connect(NotOnWiFi))
            {
                await Driver.StartWatchdog();
                await Ble.Disconnect(false);
                // Only states after the user's disconnect are checked below.
                int states = rec.States.Count;
                // Three scans outlast the watchdog's three reconnects, the last a long one.
                for (int scans = 1; scans <= 3; scans++)
                {
                    await Ble.StartScanning();
                    // Each scan ends with a TIMEOUT state; waiting until their count equals the
                    // scan number starts each scan only after the one before has ended.
                    Until(() => rec.States.Items.Count(s => s == "TIMEOUT") == scans);
                }
                // No CONNECTING after the disconnect shows that the watchdog made no reconnect.
                Assert.DoesNotContain("CONNECTING", rec.States.Items.Skip(states));
                Assert.False(Ble.IsModuleConnected);
            }
        }

        [Fact]
        public async Task ADisconnectWhileAConnectWaitsForTheRebootingModuleEndsThatConnect()
        {
            using (var rec = await Connect(NotOnWiFi))
            {
                DependencyService.Get<IModuleCloudService>().StartOTA();
                Until(() => rec.States.Items.Contains("DISCONNECTED"));
                // This connect starts while the module is still rebooting from the update, and the
                // awaited Disconnect is meant to end it.
                Ble.ConnectToDevice(NotOnWiFi);
                await Ble.Disconnect(false);
                int states = rec.States.Count;
                // The scan outlasts the reboot.
                await Ble.StartScanning();
                Until(() => rec.States.Items.Contains("TIMEOUT"));
                // No CONNECTED after the disconnect shows that the waiting connect gave up instead
                // of completing once the module was back.
                Assert.DoesNotContain("CONNECTED", rec.States.Items.Skip(states));
                Assert.False(Ble.IsModuleConnected);
            }
        }

        [Fact]
        public async Task EveryThirdReconnectIsALongOne()
        {
            using (var rec = await Connect(NotOnWiFi))
            {
                // The third is a long reconnect; the fourth and fifth are soft again. As the
                // watchdog does, each comes after the one before has ended: the long one ends
                // with the module set up again.
                for (int reconnects = 1; reconnects <= 5; reconnects++)
                {
                    await Driver.Reconnect();
                    // Counts DISCONNECTING over all states: 0 after the first and second
                    // reconnects, and 1 from the third on, so the fourth and fifth add none.
                    Assert.Equal(reconnects < 3 ? 0 : 1, rec.States.Items.Count(s => s == "DISCONNECTING"));
                    if (reconnects == 3)
                        Until(() => rec.SetupsComplete.Count == 2);
                }
                await Ble.Disconnect(false);
            }
        }

        /// <summary>
        /// Messages arrive on other threads, so Add and Items lock the list; Items returns a copy
        /// that the test can read while more are added, and Count makes a fresh copy on each call.
        /// </summary>
        class Seen<T>
        {
            readonly List<T> _items = new List<T>();

            public void Add(T item)
            {
                lock (_items)
                    _items.Add(item);
            }

            public T[] Items
            {
                get { lock (_items) return _items.ToArray(); }
            }

            public int Count => Items.Length;
        }

        // What the app hears from 003's Bluetooth services.
        class Recorder : IDisposable
        {
            public readonly Seen<IDeviceInfo> Devices = new Seen<IDeviceInfo>();
            public readonly Seen<string> States = new Seen<string>();
            public readonly Seen<bool> SetupsComplete = new Seen<bool>();
            public readonly Seen<AccessPoint> Scanned = new Seen<AccessPoint>();
            public readonly Seen<AccessPoint> Saved = new Seen<AccessPoint>();
            public readonly Seen<Tuple<bool, int>> Status = new Seen<Tuple<bool, int>>();
            public readonly Seen<int> Signal = new Seen<int>();
            public readonly Seen<ModuleCloudState> Cloud = new Seen<ModuleCloudState>();
            public readonly Seen<int> Progress = new Seen<int>();

            public Recorder()
            {
                // MessagingCenter delivers only messages sent with the same sender type, argument
                // type and message text as a subscription, so each line here names the types the
                // service sends with.
                MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, (s, d) => Devices.Add(d));
                MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (s, state) => States.Add(state));
                // Setup Complete carries no argument, so only how many times it arrived is
                // recorded.
                MessagingCenter.Subscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete", s => SetupsComplete.Add(true));
                MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ScanResponse, (s, ap) => Scanned.Add(ap));
                MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse, (s, ap) => Saved.Add(ap));
                MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus, (s, st) => Status.Add(st));
                MessagingCenter.Subscribe<IWiFiService, int>(this, WiFiMessaging.SignalStrength, (s, v) => Signal.Add(v));
                MessagingCenter.Subscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus, (s, st) => Cloud.Add(st));
                MessagingCenter.Subscribe<IModuleCloudService, int>(this, ModuleCloudServiceMessaging.ControlPointUpdateProgress, (s, p) => Progress.Add(p));
            }

            /// <summary>
            /// Each Unsubscribe needs the same type arguments and message text as its Subscribe;
            /// otherwise that subscription stays and this Recorder keeps receiving messages after
            /// its test.
            /// </summary>
            public void Dispose()
            {
                MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
                MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
                MessagingCenter.Unsubscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete");
                MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ScanResponse);
                MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse);
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);
                MessagingCenter.Unsubscribe<IWiFiService, int>(this, WiFiMessaging.SignalStrength);
                MessagingCenter.Unsubscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus);
                MessagingCenter.Unsubscribe<IModuleCloudService, int>(this, ModuleCloudServiceMessaging.ControlPointUpdateProgress);
            }
        }
    }
}
