/*
 * Tests scanning for modules, connecting to them, and setting up their Wi-Fi, all through the app
 * running against simulated Bluetooth modules. OpenScanPage reaches the scan page from the main
 * menu, optionally after an arrange step, and Choose selects a module while recording the Status
 * and Progress values the communication popup shows. Further helpers type into Wi-Fi popups, ask
 * the module whether it is on Wi-Fi, and save networks on the phone. ForgetWiFi returns the
 * modules and the phone's stored networks to their starting state, and tests call it in finally
 * blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.PageModels;
using Elsavan.Pages;
using FreshMvvm;
using Plugin.Permissions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using static Elsavan.Tests.AppHost;

namespace Elsavan.Tests
{
    // Issue 7 through the app on the simulated modules (stubs/Mono.Android/Device/modules.json):
    // VVM_4A1 is on Wi-Fi, VVM_7C3 is not (it sees Marina Guest open, Dockside and a hidden one).
    [Collection("App")]
    public class ScanConnectTests : IDisposable
    {
        // The phone would crash on an exception that reaches the main thread.
        public void Dispose() => Assert.Empty(HeadlessPlatform.Errors);

        /// <summary>
        /// ToArray runs inside Invoke so that the texts are read on the UI thread.
        /// </summary>
        static string[] Texts(Element e) => HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(e).ToArray());

        // Main menu behind the licence check, then Find my device.
        static ScanPage OpenScanPage(Func<Task> arrange = null)
        {
            // The arrange step runs after the main menu is reached and before the scan starts, and
            // Wait blocks until it has finished.
            var home = StartAtMainMenu();
            arrange?.Invoke().Wait();
            HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Button>(home).Single(b => b.Text == "Find my device").SendClicked());
            return AppHost.WaitForPage<ScanPage>();
        }

        // What the page's module list shows (its items' names).
        static string[] Modules(ScanPage page) => HeadlessPlatform.Invoke(() =>
            HeadlessPlatform.Find<CollectionView>(page).Single().ItemsSource.Cast<CalistoDevice>().Select(d => d.Name).ToArray());

        static T Get<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// The phone's Bluetooth adapter; a test switches it off to check the Bluetooth popup.
        /// </summary>
        static Android.Bluetooth.BluetoothAdapter Radio =>
            ((Android.Bluetooth.BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService)).Adapter;

        // The texts of the top popup; presses its button with this text.
        static string[] Popup() => HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(HeadlessPlatform.Popups.Last()).ToArray());

        /// <summary>
        /// Single requires exactly one button with this text on the top popup.
        /// </summary>
        static void PressInPopup(string text) => HeadlessPlatform.Invoke(() =>
            HeadlessPlatform.Find<Button>(HeadlessPlatform.Popups.Last()).Single(b => b.Text == text).SendClicked());

        // Chooses the module in the scan page's list; returns the statuses and progress that the
        // communication popup (bound to the page model) shows while it is open.
        static List<string> Choose(Page page, string module)
        {
            // The handler is attached before the module is selected, so the first statuses are not
            // missed.
            var shown = new List<string>();
            var model = Model<System.ComponentModel.INotifyPropertyChanged>(page);
            model.PropertyChanged += (m, e) =>
            {
                // Values are read by reflection from the sender, so any page model with these
                // properties works; the lock guards against events raised on other threads.
                if (e.PropertyName == "Status" || e.PropertyName == "Progress")
                    lock (shown) shown.Add(e.PropertyName + " " + m.GetType().GetProperty(e.PropertyName).GetValue(m));
            };
            Select(page, module);
            // Done only once the top popup is a CommunicationPage whose content is bound to this
            // page's model.
            Until(() => HeadlessPlatform.Popups.LastOrDefault() is CommunicationPage popup && popup.Content.BindingContext == model, "communication popup");
            return shown;
        }

        // Selects the list item (module or Wi-Fi network) of this name, once it is listed.
        static void Select(Page page, string name)
        {
            object item = null;
            // ItemsSource may still be null before the first scan; an item matches a module by
            // Name or a network by Ssid.
            Until(() => (item = HeadlessPlatform.Find<CollectionView>(page).Single().ItemsSource?.Cast<object>()
                .FirstOrDefault(d => (d as CalistoDevice)?.Name == name || (d as WiFiNetwork)?.Ssid == name)) != null, name);
            HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<CollectionView>(page).Single().SelectedItem = item);
        }

        // Types into the top popup's entries, in order, and presses Connect; returns what it showed.
        internal static string EnterAndConnect(params string[] texts)
        {
            // Either popup may appear: the password popup for a listed network, or the manual one
            // for a hidden network.
            Until(() => HeadlessPlatform.Popups.LastOrDefault() is EnterWiFiPasswordPopupPage || HeadlessPlatform.Popups.LastOrDefault() is EnterWiFiNetworkManuallyPopupPage, "Wi-Fi popup");
            return HeadlessPlatform.Invoke(() =>
            {
                var popup = HeadlessPlatform.Popups.Last();
                // The texts are captured before typing, so the caller sees what the popup offered.
                var shown = string.Join(" ", HeadlessPlatform.Texts(popup));
                var entries = HeadlessPlatform.Find<Entry>(popup);
                // Text i goes into the i-th Entry; extra entries stay untouched.
                for (int i = 0; i < texts.Length; i++)
                    entries[i].Text = texts[i];
                HeadlessPlatform.Find<Button>(popup).Single(b => b.Text == "Connect").SendClicked();
                return shown;
            });
        }

        static string[] Networks(Page page) => HeadlessPlatform.Invoke(() =>
            HeadlessPlatform.Find<CollectionView>(page).Single().ItemsSource.Cast<WiFiNetwork>().Select(n => n.Ssid).ToArray());

        /// <summary>
        /// The Wi-Fi service registered with DependencyService.
        /// </summary>
        static IWiFiService WiFi => DependencyService.Get<IWiFiService>();

        // The module's Wi-Fi state as it reports it now.
        static bool ModuleOnWiFi()
        {
            // The subscription is made before the read is requested, so the reply cannot arrive
            // unseen.
            var status = new TaskCompletionSource<bool>();
            var me = new object();
            // Item1 of the reply is the connected flag; TrySetResult ignores any later replies.
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(me, WiFiMessaging.ConnectionStatus, (s, st) => status.TrySetResult(st.Item1));
            WiFi.ReadConnectionStatus();
            Assert.True(status.Task.Wait(AppHost.Timeout));
            // Unsubscribing keeps later status messages from reaching this finished completion
            // source.
            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(me, WiFiMessaging.ConnectionStatus);
            return status.Task.Result;
        }

        // Saves a secured network on the phone for this user and dealer, with its password, as a join does.
        internal static async Task<WiFiNetwork> SaveOnPhone(string ssid, string bssid, string password)
        {
            // User ID and dealer number match the current user, so the app treats the network as
            // one of this user's.
            var network = new WiFiNetwork
            {
                Id = Guid.NewGuid(), Ssid = ssid, BSSID = bssid, Security = Core.Models.Bluetooth.WiFi.WiFiSecurity.WPA_WPA2_PSK,
                PriorityIndex = 1, UserId = Get<ICloudService>().UserId, DealerNumber = Get<ILicenseClientService>().License.DealerNumber
            };
            await Get<IDatabaseRepository<WiFiNetwork>>().Save(network);
            // The password is kept in secure storage under the BSSID.
            await SecureStorage.SetAsync(bssid, password);
            return network;
        }

        // Leaves VVM_7C3 as the data file has it (not on Wi-Fi, nothing saved) and the phone
        // without these networks.
        internal static async Task ForgetWiFi(params string[] bssids)
        {
            // Only the 7C3 module has access points to clear, and only while it is connected.
            if (Ble.IsModuleConnected && Ble.GetConnectedDeviceInfo()?.Name == "VVM_7C3")
            {
                // The module has taken both writes when the app reports the second one written.
                var deleted = new TaskCompletionSource<bool>();
                var me = new object();
                MessagingCenter.Subscribe<IBLEDeviceService, BLECharacteristicData>(me, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE, (s, data) =>
                {
                    // Completes once the app reports the DeleteSavedAP characteristic written.
                    if (string.Equals(data.UUID, WiFiServiceCharacteristic.DeleteSavedAP, StringComparison.OrdinalIgnoreCase))
                        deleted.TrySetResult(true);
                });
                // Disconnecting the control point comes before deleting the saved access points.
                WiFi.DisconnectControlPoint();
                WiFi.DeleteAllAccessPoint();
                Assert.True(deleted.Task.Wait(AppHost.Timeout), "saved access points deleted");
                MessagingCenter.Unsubscribe<IBLEDeviceService, BLECharacteristicData>(me, BLEDeviceConstants.BLE_CHARACTERISTIC_WRITE);
            }
            // Disconnects in every case; with no BSSIDs given, nothing is removed from the phone.
            await Ble.Disconnect(false);
            foreach (var network in (await Get<IDatabaseRepository<WiFiNetwork>>().GetItems()).Where(n => bssids.Contains(n.BSSID)))
                await Get<IDatabaseRepository<WiFiNetwork>>().DeleteItem(network.Id);
            foreach (var bssid in bssids)
                SecureStorage.Remove(bssid);
        }

        /// <summary>
        /// Setting IsRefreshing does what a pull gesture would.
        /// </summary>
        static void PullToRefresh(Page page) => HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<RefreshView>(page).Single().IsRefreshing = true);

        [Fact]
        public void FindMyDeviceScansAndListsModulesBySignal_PullToRefreshScansAgain()
        {
            var page = OpenScanPage();
            // The expected order, in which the simulated modules must be listed.
            var expected = new[] { "TortaTro CONNECT 4A1", "TortaTro CONNECT 7C3", "TortaTro CONNECT 9E5" };
            Until(() => Modules(page).Length == 3);
            Assert.Equal(expected, Modules(page));

            // A new scan creates new device objects, so a different first instance proves the list
            // was rebuilt.
            var first = HeadlessPlatform.Invoke(() => Model<ScanPageModel>(page).CalistoDevices[0]);
            PullToRefresh(page);
            Until(() => Modules(page).Length == 3 && Model<ScanPageModel>(page).CalistoDevices[0] != first, "scanned again");
            Assert.Equal(expected, Modules(page));
        }
    
        [Fact]
        public void BluetoothOffAsksForBluetoothAndOpensItsSettings_LocationRefusedShowsThePermissionPopupAndDoesNotScan()
        {
            // Collects trace lines, in which the Android stubs record started activities.
            var started = new List<string>();
            var listener = new ActionListener(started.Add);
            Trace.Listeners.Add(listener);
            // Bluetooth is off before the scan page opens, so the Bluetooth popup appears first.
            Radio.IsEnabled = false;
            try
            {
                var page = OpenScanPage();
                Until(() => HeadlessPlatform.Popups.Count == 1, "Bluetooth popup");
                Assert.Equal(new[] { "Bluetooth required", "Bluetooth must be turned on to find and connect to your device.", "Settings", "Cancel" }, Popup());
                PressInPopup("Settings");
                Until(() => HeadlessPlatform.Popups.Count == 0);
                // The trace line must match exactly, including its trailing space.
                Until(() => started.Contains("StartActivity android.settings.BLUETOOTH_SETTINGS "), "Bluetooth settings");

                Radio.IsEnabled = true;
                // Bluetooth back on but location denied, so the refresh must stop at the
                // permission check.
                CrossPermissions.Current.Status = Plugin.Permissions.Abstractions.PermissionStatus.Denied;
                var states = new List<string>();
                // The states list doubles as the subscriber token for the later Unsubscribe.
                MessagingCenter.Subscribe<IBLEService, string>(states, BLEConstants.BLE_STATE_CHANGED, (s, state) => { lock (states) states.Add(state); });
                PullToRefresh(page);
                Until(() => HeadlessPlatform.Popups.Count == 1, "permission popup");
                Assert.Equal(new[] { "Location", "Permission denied", "Settings", "OK" }, Popup());
                // The refresh has ended (a scan would have started before it did) with no scan.
                Until(() => !Model<ScanPageModel>(page).IsPullToRefreshing, "refresh ended");
                MessagingCenter.Unsubscribe<IBLEService, string>(states, BLEConstants.BLE_STATE_CHANGED);
                // No "SCANNING" state was announced during the refresh.
                lock (states)
                    Assert.DoesNotContain("SCANNING", states);
                Assert.Empty(Modules(page));
                PressInPopup("OK");
            }
            finally
            {
                // Restores the listener, Bluetooth and the permission for later tests.
                Trace.Listeners.Remove(listener);
                Radio.IsEnabled = true;
                CrossPermissions.Current.Status = Plugin.Permissions.Abstractions.PermissionStatus.Granted;
            }
        }

        [Fact]
        public async Task SavedModuleProfilesAreListedWithTheirModuleNameAndAddress_RemoveAsksThenDeletes()
        {
            var device = new CalistoDevice { Id = Guid.NewGuid(), Name = "TortaTro CONNECT 7C3", Address = "C4:7F:51:00:07:C3" };
            var profile = new ModuleProfile { Id = Guid.NewGuid(), ProfileName = "Stern", CalistoDeviceId = device.Id };
            try
            {
                // The device and its profile are saved before the scan page loads, so the profile
                // appears in the list.
                var page = OpenScanPage(async () =>
                {
                    await Get<IDatabaseRepository<CalistoDevice>>().Save(device);
                    await Get<IDatabaseRepository<ModuleProfile>>().Save(profile);
                });
                Until(() => Texts(page).Contains("C4:7F:51:00:07:C3"), "profile listed");
                // The profile's entry shows the module name, its address and a Delete button, in
                // that order.
                Assert.Equal(new[] { "TortaTro CONNECT 7C3", "C4:7F:51:00:07:C3", "Delete" }, Texts(page).SkipWhile(t => t != "TortaTro CONNECT 7C3").Take(3));

                // False first: cancelling must keep the profile; true then deletes it.
                foreach (var answer in new[] { false, true })
                {
                    HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Button>(page).Single(b => b.AutomationId == "RemoveProfile").SendClicked());
                    var ask = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
                    Assert.Equal("Delete profile: Are you sure you want to delete this profile: Stern?", ask.Title + ": " + ask.Message);
                    ask.Answer(answer);
                    HeadlessPlatform.WaitIdle(AppHost.Timeout);
                    // The profile remains stored exactly when the answer was no.
                    Assert.Equal(!answer, (await Get<IDatabaseRepository<ModuleProfile>>().GetItems()).Any(p => p.Id == profile.Id));
                }
                Until(() => !Texts(page).Contains("C4:7F:51:00:07:C3"), "profile removed from the list");
            }
            finally
            {
                // Deleting again is part of cleanup in case the test stopped before its own
                // deletion.
                await Get<IDatabaseRepository<ModuleProfile>>().DeleteItem(profile.Id);
                await Get<IDatabaseRepository<CalistoDevice>>().DeleteItem(device.Id);
            }
        }

        [Fact]
        public async Task ChoosingAModuleOnWiFiShowsTheConnectProgress_ThenItsSavedNetworkOnTheConnectedModulePage()
        {
            var page = OpenScanPage();
            // The 4A1 module is already on Wi-Fi, so the app goes straight to the connected page.
            var shown = Choose(page, "TortaTro CONNECT 4A1");
            try
            {
                var connected = Texts(AppHost.WaitForPage<ConnectedModulePage>());
                Assert.Contains("HarbourOffice", connected);
                Assert.Contains("TortaTro CONNECT 4A1", connected);
                // The communication popup has closed.
                Assert.Empty(HeadlessPlatform.Popups);
                lock (shown)
                {
                    // The statuses in the order the popup showed them, with the final progress at
                    // 100.
                    Assert.Equal(new[] { "Status Connected", "Status Services discovered", "Status Bluetooth configured", "Status Wi-Fi connected" }, shown.Where(t => t.StartsWith("Status")));
                    Assert.Equal("Progress 100", shown.Last(t => t.StartsWith("Progress")));
                }
            }
            finally
            {
                // Leaves no module connected for the next test.
                await Ble.Disconnect(false);
            }
        }

        [Fact]
        public async Task ModuleNotOnWiFiListsItsNetworks_WrongPasswordIsRefused_RightPasswordJoinsIsSavedOnThePhoneAndOpensTheConnectedPage()
        {
            const string dockside = "A0:B1:C2:00:00:03";
            try
            {
                Choose(OpenScanPage(), "TortaTro CONNECT 7C3");
                var wifiPage = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                Until(() => Networks(wifiPage).Length == 3, "networks");
                // The networks the module reports, with the hidden one as "*hidden*".
                Assert.Equal(new[] { "Marina Guest", "Dockside", "*hidden*" }, Networks(wifiPage));

                Select(wifiPage, "Dockside");
                Assert.Contains("Dockside", EnterAndConnect("wrong"));
                // The refusal only comes after the join attempt ends, so the wait is longer than
                // the usual timeout.
                var alert = HeadlessPlatform.WaitForDialog(TimeSpan.FromSeconds(40));
                Assert.Equal("Unable to connect", alert?.Title);
                alert.Answer(true);
                // A refused password leaves the module off Wi-Fi and nothing saved on the phone.
                Assert.False(ModuleOnWiFi());
                Assert.DoesNotContain(await Get<IDatabaseRepository<WiFiNetwork>>().GetItems(), n => n.BSSID == dockside);

                Select(wifiPage, "Dockside");
                EnterAndConnect("bollard-7");
                Assert.Contains("Dockside", Texts(AppHost.WaitForPage<ConnectedModulePage>()));
                Assert.True(ModuleOnWiFi());
                Assert.Equal("Dockside", (await Get<IDatabaseRepository<WiFiNetwork>>().GetItems()).Single(n => n.BSSID == dockside).Ssid);
                // The password is stored under the network's BSSID.
                Assert.Equal("bollard-7", await SecureStorage.GetAsync(dockside));
            }
            finally
            {
                await ForgetWiFi(dockside);
            }
        }

        [Fact]
        public async Task OpenNetworkJoinsWithNoPassword_HiddenNetworkTakesSsidAndPasswordByHand_OneLeftEmptyIsAnErrorAndAFreshScan()
        {
            const string open = "A0:B1:C2:00:00:02", hidden = "A0:B1:C2:00:00:04";
            try
            {
                Choose(OpenScanPage(), "TortaTro CONNECT 7C3");
                // Selecting the open network joins it with no password popup.
                Select(AppHost.WaitForPage<SelectCalistoModuleWiFiPage>(), "Marina Guest");
                Assert.Contains("Marina Guest", Texts(AppHost.WaitForPage<ConnectedModulePage>()));
                Assert.True(ModuleOnWiFi());
                // Resets module and phone before the hidden-network part.
                await ForgetWiFi(open);

                Choose(OpenScanPage(), "TortaTro CONNECT 7C3");
                var wifiPage = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                Select(wifiPage, "*hidden*");
                // SSID given, password left empty.
                EnterAndConnect("BoatShed", "");
                var error = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
                Assert.Equal("Error: Please enter the SSID and password for the hidden network.", error?.Title + ": " + error?.Message);
                // The list instance before the error, so a new instance afterwards shows that a
                // new scan ran.
                var before = HeadlessPlatform.Invoke(() => Model<SelectCalistoModuleWiFiPageModel>(wifiPage).WiFiNetworks);
                error.Answer(true);
                // Requires both a new list instance and three listed networks again.
                Until(() => Model<SelectCalistoModuleWiFiPageModel>(wifiPage).WiFiNetworks != before && Networks(wifiPage).Length == 3, "fresh scan");

                Select(wifiPage, "*hidden*");
                EnterAndConnect("BoatShed", "keel2019");
                Assert.Contains("BoatShed", Texts(AppHost.WaitForPage<ConnectedModulePage>()));
                Assert.True(ModuleOnWiFi());
            }
            finally
            {
                // Removes both networks the test may have saved.
                await ForgetWiFi(open, hidden);
            }
        }

        [Fact]
        public async Task NetworkSavedOnThePhoneInRange_AutoConnectOnJoinsIt_OffAsksAndChooseNetworkOpensTheModuleWiFiPage()
        {
            const string dockside = "A0:B1:C2:00:00:03";
            // Filled in by the arrange step, so the finally block only restores the setting once
            // it was read.
            var settings = (IUserSettings)null;
            var autoConnect = OnOffToggle.On;
            try
            {
                Func<Task> saveOnPhone = async () =>
                {
                    settings = Get<IUserSettings>();
                    // Remembers the user's setting before it is forced on.
                    autoConnect = settings.AutoConnectWiFiNetwork;
                    settings.AutoConnectWiFiNetwork = OnOffToggle.On;
                    await SaveOnPhone("Dockside", dockside, "bollard-7");
                };
                var page = OpenScanPage(saveOnPhone);
                var shown = Choose(page, "TortaTro CONNECT 7C3");
                Assert.Contains("Dockside", Texts(AppHost.WaitForPage<ConnectedModulePage>()));
                Assert.True(ModuleOnWiFi());
                lock (shown)
                    Assert.Equal(new[] { "Status Scanning Wi-Fi...", "Status Connecting to saved network...", "Status Connecting Wi-Fi...", "Status Wi-Fi connected" },
                        shown.Where(t => t.StartsWith("Status")).SkipWhile(t => t != "Status Scanning Wi-Fi..."));
                // With no BSSIDs given, Dockside stays saved on the phone for the second part.
                await ForgetWiFi();

                // With auto connect off, the app asks first instead of joining.
                settings.AutoConnectWiFiNetwork = OnOffToggle.Off;
                Choose(OpenScanPage(), "TortaTro CONNECT 7C3");
                var ask = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
                Assert.Equal("Auto connect: Would you like to connect to Dockside?", ask?.Title + ": " + ask?.Message);
                // Answering with "Choose network" opens the module's Wi-Fi page without joining.
                ask.Press("Choose network");
                var wifiPage = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                Until(() => Networks(wifiPage).Contains("Dockside"), "networks");
                // The module has not joined any network.
                Assert.False(ModuleOnWiFi());
            }
            finally
            {
                if (settings != null)
                    settings.AutoConnectWiFiNetwork = autoConnect;
                await ForgetWiFi(dockside);
            }
        }

        [Fact]
        public async Task CancelDuringAConnectClosesThePopupDisconnectsAndScansAgain_ModuleWiFiPageBackAndExit()
        {
            try
            {
                var page = OpenScanPage();
                Choose(page, "TortaTro CONNECT 4A1");
                // The first listed device before cancelling, compared below to show that a new
                // scan ran.
                var listed = HeadlessPlatform.Invoke(() => Model<ScanPageModel>(page).CalistoDevices[0]);
                UntilDisconnectFinished(() => PressInPopup("Cancel"));
                Until(() => HeadlessPlatform.Popups.Count == 0, "popup closed");
                Until(() => Modules(page).Length == 3 && Model<ScanPageModel>(page).CalistoDevices[0] != listed, "scanning again");
                Assert.False(Ble.IsModuleConnected);

                Choose(page, "TortaTro CONNECT 7C3");
                // The scan page drops the module's link as it reappears; the user chooses again after that.
                UntilDisconnectFinished(() => Tap(AppHost.WaitForPage<SelectCalistoModuleWiFiPage>(), "Back"));
                // Back returns to the same scan page instance.
                Assert.Same(page, AppHost.WaitForPage<ScanPage>());
                Choose(page, "TortaTro CONNECT 7C3");
                // Exit leaves for scan home.
                Tap(AppHost.WaitForPage<SelectCalistoModuleWiFiPage>(), "Exit");
                AppHost.WaitForPage<ScanHomePage>();
            }
            finally
            {
                await ForgetWiFi();
            }
        }

        [Fact]
        public async Task CancelWhileTheModuleJoinsASavedNetwork_AnotherModuleChosenAtOnceGoesOnToItsWiFiPage()
        {
            const string dockside = "A0:B1:C2:00:00:03";
            var saved = (WiFiNetwork)null;
            try
            {
                // Dockside is saved on the phone with a password the module is refused with.
                var page = OpenScanPage(async () => saved = await SaveOnPhone("Dockside", dockside, "wrong"));
                var shown = Choose(page, "TortaTro CONNECT 7C3");
                // "Progress 5" shows that joining Dockside has started.
                Until(() => { lock (shown) return shown.Contains("Progress 5"); }, "joining Dockside");
                var listed = HeadlessPlatform.Invoke(() => Model<ScanPageModel>(page).CalistoDevices[0]);
                UntilDisconnectFinished(() => PressInPopup("Cancel"));
                Until(() => Modules(page).Length == 3 && Model<ScanPageModel>(page).CalistoDevices[0] != listed, "scanning again");
                // Removing the saved row leaves nothing saved on the phone for the next module.
                await Get<IDatabaseRepository<WiFiNetwork>>().DeleteItem(saved.Id);

                // VVM_9E5 is not on Wi-Fi and nothing is saved on the phone: its Wi-Fi page opens.
                Choose(page, "TortaTro CONNECT 9E5");
                UntilDisconnectFinished(() => Tap(AppHost.WaitForPage<SelectCalistoModuleWiFiPage>(), "Back"));
                // VVM_7C3 again, so that the access point saved on it is deleted below.
                Choose(page, "TortaTro CONNECT 7C3");
                AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
            }
            finally
            {
                await ForgetWiFi(dockside);
            }
        }

        [Fact]
        public async Task ModuleWiFiPageCancelWhileJoining_TheNextTryHasItsFullTimeBeforeItIsRefused()
        {
            const string dockside = "A0:B1:C2:00:00:03";
            try
            {
                Choose(OpenScanPage(), "TortaTro CONNECT 7C3");
                var wifiPage = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                var model = Model<SelectCalistoModuleWiFiPageModel>(wifiPage);
                Select(wifiPage, "Dockside");
                EnterAndConnect("wrong");
                // Cancels once the first try's progress has reached 60.
                Until(() => model.Progress >= 60, "half way through the first try");
                var before = HeadlessPlatform.Invoke(() => model.WiFiNetworks);
                PressInPopup("Cancel");
                // A new list that again contains Dockside shows the page scanned again.
                Until(() => model.WiFiNetworks != before && Networks(wifiPage).Contains("Dockside"), "scanning again");

                Select(wifiPage, "Dockside");
                EnterAndConnect("wrong");
                var alert = HeadlessPlatform.WaitForDialog(TimeSpan.FromSeconds(40));
                Assert.Equal("Unable to connect", alert?.Title);
                // The progress of the second try ran to its end before the refusal.
                Assert.True(HeadlessPlatform.Invoke(() => model.Progress) >= 100, "progress " + model.Progress);
                alert.Answer(true);
            }
            finally
            {
                await ForgetWiFi(dockside);
            }
        }

        // Taps the button, or the tappable view, showing this text.
        static void Tap(Page page, string text) => HeadlessPlatform.Invoke(() =>
        {
            // Takes the first Button with the text, or the first view that has a tap gesture and
            // shows the text.
            var view = HeadlessPlatform.Find<View>(page).First(v => v is Button b ? b.Text == text
                : v.GestureRecognizers.OfType<TapGestureRecognizer>().Any() && HeadlessPlatform.Texts(v).Contains(text));
            if (view is Button button)
                button.SendClicked();
            else
                view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view);
        });

        /// <summary>
        /// Forwards each WriteLine to the action and ignores Write; the lock serializes calls made
        /// from several threads.
        /// </summary>
        class ActionListener : TraceListener
        {
            readonly Action<string> _line;
            public ActionListener(Action<string> line) => _line = line;
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (this) _line(message); }
        }
    }
}
