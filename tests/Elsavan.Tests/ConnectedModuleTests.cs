/*
 * Drives the app headlessly through the connected-module page. Each test reaches that page the
 * same way: it runs the main menu's find command, selects the simulated module on the scan page
 * and waits for the connected page. From there a test invokes view-model commands by reflection or
 * presses buttons by their text, then answers the dialogs that follow. Every touch of pages,
 * models and platform state is wrapped in HeadlessPlatform.Invoke. Tests that stop the cloud
 * server, change the module's Wi-Fi or alter its firmware revision put that state back in finally
 * blocks, and every test ends with Leave so the next one starts from a released module. Sharing
 * the App collection keeps these tests from running in parallel with the other tests in that
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Core.Services.Cloud;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.PageModels;
using Elsavan.Pages;
using Elsavan.Views.Models;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Headless;
using Xunit;
using static Elsavan.Tests.AppHost;

namespace Elsavan.Tests
{
    // The connected module page and what it opens, behind the licence check, on the simulated
    // module VVM_4A1 (on Wi-Fi at HarbourOffice, firmware 1.2.0, cloud latest 1.3.0).
    [Collection("App")]
    public class ConnectedModuleTests
    {
        /// <summary>
        /// Re-read on every use, so it follows navigation instead of holding the page that was
        /// current when a test started.
        /// </summary>
        static Page Shown => HeadlessPlatform.Invoke(() => HeadlessPlatform.CurrentPage);

        /// <summary>
        /// Looks the named property up on the page's binding context by reflection and executes it
        /// as an ICommand with a null parameter. An unknown name makes GetProperty return null, so
        /// a misspelt command surfaces as a NullReferenceException rather than a failed assertion.
        /// </summary>
        static void Run(Page page, string command) => HeadlessPlatform.Invoke(() =>
            ((ICommand)page.BindingContext.GetType().GetProperty(command).GetValue(page.BindingContext)).Execute(null));

        /// <summary>
        /// Clicks the first button under root whose Text matches exactly, and First throws when
        /// none does. The label must therefore be the button's current text; for example the
        /// Details button reads Hide once the details are open.
        /// </summary>
        static void Press(Element root, string text) => HeadlessPlatform.Invoke(() =>
            HeadlessPlatform.Find<Button>(root).First(b => b.Text == text).SendClicked());

        /// <summary>
        /// ToList forces the enumeration to finish inside Invoke rather than lazily after it
        /// returns.
        /// </summary>
        static List<string> Texts(Element element) => HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(element).ToList());

        static HeadlessDialog Dialog(string title)
        {
            // If WaitForDialog yields null, the ?. turns the miss into a failed title assertion
            // instead of a NullReferenceException.
            var dialog = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
            Assert.Equal(title, dialog?.Title);
            return dialog;
        }

        /// <summary>
        /// Sets SelectedItem on the page's only SelectableItemsView to the first source item the
        /// predicate accepts. Single throws if the page holds no such view or several, and First
        /// throws if no item matches.
        /// </summary>
        static void Select(Page page, Func<object, bool> item) => HeadlessPlatform.Invoke(() =>
        {
            var list = HeadlessPlatform.Find<SelectableItemsView>(page).Single();
            list.SelectedItem = list.ItemsSource.Cast<object>().First(item);
        });

        // Main menu -> Find my device -> VVM_4A1 -> the connected module page.
        static ConnectedModulePage Connect()
        {
            // The page returned by StartAtMainMenu serves only as the target of the find command.
            Run(StartAtMainMenu(), "FindMyDeviceCommand");
            var scan = AppHost.WaitForPage<ScanPage>();
            // The module must already be in the scan model's list, or First inside Select would
            // throw.
            Until(() => Model<ScanPageModel>(scan).CalistoDevices.Any(d => d.SerialNumber == "VVM_4A1"), "module listed");
            Select(scan, d => ((CalistoDevice)d).SerialNumber == "VVM_4A1");
            return AppHost.WaitForPage<ConnectedModulePage>();
        }

        /// <summary>
        /// Reads the private static field behind Connectivity.ConnectivityChanged by reflection and
        /// reports whether any handler in its invocation list belongs to a
        /// WebChatBotConfigurationPageModel. With no handlers the field is null, and the ?.
        /// together with == true yields false.
        /// </summary>
        static bool WebConfigurationListens => HeadlessPlatform.Invoke(() => (typeof(Connectivity)
            .GetField("ConnectivityChanged", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) as Delegate)?
            .GetInvocationList().Any(d => d.Target is WebChatBotConfigurationPageModel) == true);

        static void Disconnected() => Until(() => !Ble.IsModuleConnected, "module disconnected");

        // The app's pages go (dropping their module subscriptions) and the module is let go.
        static void Leave()
        {
            HeadlessPlatform.Invoke(() => Application.Current.MainPage = new ContentPage());
            // Wait blocks until the disconnect task completes, so the next test never starts while
            // the module is still being released.
            Ble.Disconnect(false).Wait();
        }

        static void ChooseInConnectedMenu(string entry) => HeadlessPlatform.Invoke(() =>
        {
            // Looks in the CollectionView of the connected container's Master and selects the
            // option whose MainText matches; First throws if the entry is not listed.
            var list = HeadlessPlatform.Find<CollectionView>(App.ConnectedMasterDetailNavigationContainer.Master).Single();
            list.SelectedItem = list.ItemsSource.Cast<HeaderAndSubTextOption>().First(o => o.MainText == entry);
        });

        [Fact]
        public void PageShowsModuleWiFiSignalAndBluetooth_DetailsShowsAndHides()
        {
            var page = Connect();
            // The signal value arrives after the page appears, so the fixed-order check below
            // waits for it first.
            Until(() => Texts(page).Contains("-48"), "signal from the module's notifications");
            // Take(6) pins the order of the first six texts: module name, serial, network, signal,
            // Bluetooth state, then the Details button.
            Assert.Equal(new[] { "TortaTro CONNECT 4A1", "S/N: VVM_4A1", "HarbourOffice", "-48", "Connected", "Details" }, Texts(page).Take(6));
            Press(page, "Details");
            Until(() => Texts(page).Contains("Firmware update: Update available") && Texts(page).Contains("Hide"), "details shown");
            Press(page, "Hide");
            Assert.DoesNotContain("Firmware update: Update available", Texts(page));
            Assert.Contains("Details", Texts(page));
            Leave();
        }

        [Fact]
        public void DeviceStatusListsTheCloudsAnswer_ServerDownSaysUnable()
        {
            var page = Connect();
            Press(page, "Device status");
            var alert = Dialog("Device status");
            // The message is compared with carriage returns removed, so it matches whichever line
            // ending joins the fields.
            Assert.Equal("Device ID: VVM200-0004A1\nHub: marine-hub-01\nConnection state: Connected\nStatus: Enabled\n" +
                "Device to cloud message test: Passed\nDesired firmware version: 1.3.0\nReported firmware version: 1.2.0",
                alert.Message.Replace("\r", ""));
            alert.Answer(true);
            // With the server stopped, the same button yields the fallback message. The finally
            // restarts the server even when an assertion fails, so later tests still reach the
            // cloud.
            AppHost.StopServer();
            try
            {
                Press(page, "Device status");
                alert = Dialog("Device status");
                Assert.Equal("Unable to retrieve device status.", alert.Message);
                alert.Answer(true);
            }
            finally
            {
                AppHost.StartServer();
                Leave();
            }
        }

        [Fact]
        public void FirmwareUpdateOffered_ConfirmedShowsProgressToCompleteThenReboots_ThenNoUpdates()
        {
            var page = Connect();
            var model = Model<ConnectedModulePageModel>(page);
            var seen = new List<string>();
            var bluetooth = new List<string>();
            // Records each Progress change as its number in text and each Status change as its
            // text, and any other property as null. The list is read by the test under the same
            // lock.
            model.PropertyChanged += (s, e) => { lock (seen) seen.Add(e.PropertyName == "Progress" ? model.Progress.ToString() : e.PropertyName == "Status" ? model.Status : null); };
            // Collects only the Bluetooth text, to see the module drop out and return across its
            // reboot.
            model.PropertyChanged += (s, e) => { if (e.PropertyName == "IsBluetoothModuleConnectedText") lock (bluetooth) bluetooth.Add(model.IsBluetoothModuleConnectedText); };
            try
            {
                // The button is pressed only after the model has enabled it.
                Until(() => model.OtaButtonIsEnabled, "update offered");
                Press(page, "Firmware update");
                var ask = Dialog("Attention");
                Assert.Equal("Firmware version 1.3.0 is available. Your module has version 1.2.0. Do you want to update now?", ask.Message);
                ask.Answer(true);
                Until(() => HeadlessPlatform.Popups.LastOrDefault() is CommunicationPage, "communication popup");
                Assert.Contains("Firmware update", Texts(HeadlessPlatform.Invoke(() => HeadlessPlatform.Popups.Last())));
                Until(() => model.LoadingStatusText == "Rebooting module..." && HeadlessPlatform.Popups.Count == 0, "rebooting");
                lock (seen)
                {
                    // Null entries and repeats are removed, so the check covers the order of
                    // distinct steps: connecting, progress 0, the download in steps of 20 up to
                    // 100, then completion and the reboot.
                    var steps = seen.Where(s => s != null).Distinct().ToList();
                    Assert.Equal(new[] { "Connecting...", "0", "Downloading firmware...", "20", "40", "60", "80", "100", "Download complete", "Rebooting module..." }, steps);
                }
                Dialog("Update complete").Answer(true);
                // Two entries are expected: Not connected while the module reboots, then Connected
                // when it comes back.
                Until(() => { lock (bluetooth) return bluetooth.Count >= 2; }, "module back after its reboot");
                lock (bluetooth)
                    Assert.Equal(new[] { "Not connected", "Connected" }, bluetooth);
                // With the module now on the cloud's latest version, the same button finds nothing
                // newer.
                Press(page, "Firmware update");
                var none = Dialog("No updates");
                Assert.Equal("There are no firmware updates for your module.", none.Message);
                none.Answer(true);
            }
            finally
            {
                Leave();
                // Runs even when an assertion failed, so other tests again see the module on its
                // first revision with an update on offer.
                SetSoftwareRevision("VVM_1_2_0_R");
            }
        }

        // The simulated module keeps its new firmware; put its first revision back for other tests.
        static void SetSoftwareRevision(string revision)
        {
            // Combining every visibility and binding flag lets the lookups below find public and
            // private, static and instance members alike.
            const BindingFlags any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;
            // Walks the simulated Bluetooth by reflection: the manager's static Instance, its
            // Adapter, the adapter's Modules, then each module's _data. Only the module named
            // VVM_4A1 gets its Software Revision entry in DeviceInformation overwritten; the
            // others are left as they are.
            var manager = typeof(Android.Bluetooth.BluetoothManager).GetProperty("Instance", any).GetValue(null);
            var adapter = ((Android.Bluetooth.BluetoothManager)manager).Adapter;
            foreach (var module in (System.Collections.IEnumerable)adapter.GetType().GetProperty("Modules", any).GetValue(adapter))
            {
                var data = module.GetType().GetField("_data", any).GetValue(module);
                if ((string)data.GetType().GetField("Name").GetValue(data) == "VVM_4A1")
                    ((Dictionary<string, string>)data.GetType().GetField("DeviceInformation").GetValue(data))["Software Revision"] = revision;
            }
        }

        [Fact]
        public void ManageWiFiShowsTheSavedNetwork_EditOpensTheModuleWiFiPage_EditJoinsAnotherNetwork_DeleteAsksThenDisconnectsAndDeletes()
        {
            var page = Connect();
            Run(page, "ManageWiFiCommand");
            var manage = AppHost.WaitForPage<ModuleWiFiManagementPage>();
            var model = Model<ModuleWiFiManagementPageModel>(manage);
            Until(() => model.Ssid == "HarbourOffice", "saved network shown");

            Run(manage, "EditCommand");
            var edit = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
            Until(() => Model<SelectCalistoModuleWiFiPageModel>(edit).WiFiNetworks.Any(n => n.Ssid == "Marina Guest"), "networks to choose from");
            // Backing out of the network list leaves the saved network unchanged.
            HeadlessPlatform.PressBack();
            AppHost.WaitForPage<ModuleWiFiManagementPage>();
            Until(() => model.Ssid == "HarbourOffice", "saved network shown again");

            var status = new List<bool>();
            // The status list itself is the subscriber, so the finally can unsubscribe exactly
            // this handler. Only the first item of each ConnectionStatus message is kept.
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(status, WiFiMessaging.ConnectionStatus, (s, st) => { lock (status) status.Add(st.Item1); });
            try
            {
                // Edit while on Wi-Fi: the module leaves HarbourOffice and joins the network chosen.
                Run(manage, "EditCommand");
                edit = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                Until(() => Model<SelectCalistoModuleWiFiPageModel>(edit).WiFiNetworks.Any(n => n.Ssid == "Chandlery"), "Chandlery listed");
                Select(edit, n => ((WiFiNetwork)n).Ssid == "Chandlery");
                ScanConnectTests.EnterAndConnect("fender-9");
                Assert.Contains("Chandlery", Texts(AppHost.WaitForPage<ConnectedModulePage>()));

                Run(Shown, "ManageWiFiCommand");
                manage = AppHost.WaitForPage<ModuleWiFiManagementPage>();
                model = Model<ModuleWiFiManagementPageModel>(manage);
                Until(() => model.Ssid == "Chandlery", "edited network shown");
                Run(manage, "DeleteCommand");
                var ask = Dialog("Delete network");
                Assert.Equal("Are you sure you want to delete the network Chandlery?", ask.Message);
                // Answering No keeps the network.
                ask.Answer(false);
                Assert.Equal("Chandlery", model.Ssid);
                Run(manage, "DeleteCommand");
                Dialog("Delete network").Answer(true);
                // Waits for loading to end and for the placeholder text, not merely for the old
                // name to disappear.
                Until(() => !model.IsLoading && model.Ssid == "No saved Wi-Fi network", "deleted");
                lock (status)
                    Assert.False(status.Last());
                // The module reports its saved access points in index order: once one saved at
                // index 1 is reported, nothing at index 0 came before it.
                var wifi = DependencyService.Get<IWiFiService>();
                var saved = new List<AccessPoint>();
                MessagingCenter.Subscribe<IWiFiService, AccessPoint>(saved, WiFiMessaging.ReadResponse, (s, ap) => { lock (saved) saved.Add(ap); });
                // Index 0 is empty after the deletion, so only an entry at index 1 can be
                // reported.
                wifi.SaveAccessPoint(new AccessPoint { Index = 1, SSID = "Marina Guest", Passphrase = "", Security = WiFiSecurity.Open, AutoConnect = false });
                wifi.ReadAccessPoints();
                Until(() => { lock (saved) return saved.Count > 0; }, "saved access points read");
                MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(saved, WiFiMessaging.ReadResponse);
                lock (saved)
                    Assert.Equal(new[] { 1 }, saved.Select(ap => ap.Index));
                // Removes the test's entry so the finally can put the module's own network back at
                // index 0.
                wifi.DeleteAccessPoint(1);
            }
            finally
            {
                // The module joins its network again as it was.
                DependencyService.Get<IWiFiService>().SaveAccessPoint(new AccessPoint { Index = 0, SSID = "HarbourOffice", Passphrase = "tideline42", Security = WiFiSecurity.WPA_WPA2_PSK, AutoConnect = true });
                // LastOrDefault is false for an empty list, and the last status was false after
                // the deletion, so this waits for a fresh true status after the re-save.
                Until(() => { lock (status) return status.LastOrDefault(); }, "module back on its network");
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(status, WiFiMessaging.ConnectionStatus);
                Leave();
                // Forgets on the phone the network that was joined during the edit.
                ScanConnectTests.ForgetWiFi("A0:B1:C2:00:00:05").Wait();
            }
        }

        [Fact]
        public void EditOffersANetworkSavedOnThePhone_CancelledThenAnotherJoinedByHandIsSavedOnThePhone()
        {
            const string chandlery = "A0:B1:C2:00:00:05", harbour = "A0:B1:C2:00:00:01";
            var page = Connect();
            try
            {
                // Chandlery is saved on the phone with a password the module is refused with.
                ScanConnectTests.SaveOnPhone("Chandlery", chandlery, "wrong").Wait();
                Run(page, "ManageWiFiCommand");
                Run(AppHost.WaitForPage<ModuleWiFiManagementPage>(), "EditCommand");
                var edit = AppHost.WaitForPage<SelectCalistoModuleWiFiPage>();
                // With a phone-saved network in range, opening the edit page first asks whether to
                // auto connect.
                Dialog("Auto connect").Answer(true);
                Until(() => HeadlessPlatform.Popups.LastOrDefault() is CommunicationPage, "joining Chandlery");
                Assert.Empty(HeadlessPlatform.Dialogs); // offered once
                Press(HeadlessPlatform.Popups.Last(), "Cancel");
                // The fresh scan offers it again; the user joins the module's own network by hand.
                Dialog("Auto connect").Answer(false);
                Select(edit, n => ((WiFiNetwork)n).Ssid == "HarbourOffice");
                ScanConnectTests.EnterAndConnect("tideline42");
                AppHost.WaitForPage<ConnectedModulePage>();
                // The database row and the secure-storage password are both keyed by the network's
                // BSSID.
                Assert.Contains(FreshIOC.Container.Resolve<IDatabaseRepository<WiFiNetwork>>().GetItems().Result, n => n.BSSID == harbour);
                Assert.Equal("tideline42", SecureStorage.GetAsync(harbour).Result);
            }
            finally
            {
                Leave();
                // Both networks are forgotten on the phone even when an assertion failed.
                ScanConnectTests.ForgetWiFi(chandlery, harbour).Wait();
            }
        }

        [Fact]
        public void ConfigureListsTheCloudsTasks_ATaskOpensTheWebConfiguration_BackAndExit_ServerDownShowsTheError()
        {
            var page = Connect();
            Run(page, "ConfigureCommand");
            var configure = AppHost.WaitForPage<ConfigurationSelectionPage>();
            var model = Model<ConfigurationSelectionPageModel>(configure);
            // Configs stays null until loading ends, so both conditions are checked.
            Until(() => model.Configs != null && !model.IsLoadingConfigs, "tasks loaded");
            // Each task is rendered by hand through the list's ItemTemplate, and the row's texts
            // are joined with spaces, so each row reads as the task name followed by its action.
            var rows = HeadlessPlatform.Invoke(() => model.Configs.Select(task =>
            {
                var row = (View)HeadlessPlatform.Find<SelectableItemsView>(configure).Single().ItemTemplate.CreateContent();
                row.BindingContext = task;
                return string.Join(" ", HeadlessPlatform.Texts(row));
            }).ToList());
            Assert.Equal(new[] { "Engine setup SUMMARY", "Gauges START", "Alerts START" }, rows);

            Select(configure, t => ((ConfigTask)t).Name == "Gauges");
            var web = AppHost.WaitForPage<WebChatBotConfigurationPage>();
            // The id comes from the chosen task and config from the module's serial. The dealer
            // field carries the unregistered text with its spaces form-encoded as +.
            var url = ((UrlWebViewSource)Model<WebChatBotConfigurationPageModel>(web).WebViewSource).Url;
            Assert.StartsWith("https://chatbot-host.example/?id=gauges&", url);
            Assert.EndsWith("&config=VVM_4A1", url);
            Assert.Contains("&dealer=App+Not+Registered&", url);
            // While the web page is open, its model is subscribed to connectivity changes.
            Assert.True(WebConfigurationListens);
            Run(web, "BackCommand");
            AppHost.WaitForPage<ConfigurationSelectionPage>();
            // The closed page no longer listens for connectivity changes.
            Assert.False(WebConfigurationListens);

            Select(configure, t => ((ConfigTask)t).Name == "Alerts");
            // Exit returns straight to the connected page, past the task list.
            Run(AppHost.WaitForPage<WebChatBotConfigurationPage>(), "ExitCommand");
            AppHost.WaitForPage<ConnectedModulePage>();

            AppHost.StopServer();
            try
            {
                Run(page, "ConfigureCommand");
                configure = AppHost.WaitForPage<ConfigurationSelectionPage>();
                // With the server down, the page shows its error text instead of tasks.
                Until(() => Texts(configure).Contains("An error occurred."), "error shown");
                Run(configure, "BackCommand");
                AppHost.WaitForPage<ConnectedModulePage>();
            }
            finally
            {
                AppHost.StartServer();
                Leave();
            }
        }

        [Fact]
        public void DisconnectAsksThenReturnsToScanHome_ConnectedMenuSwitchesPagesBacksToScanHomeAndLogsOut()
        {
            var page = Connect();
            Run(page, "DisconnectCommand");
            var ask = Dialog("Disconnect module");
            Assert.Equal("Are you sure you want to disconnect from the module?", ask.Message);
            // Answering No keeps both the connection and the page.
            ask.Answer(false);
            Assert.True(Ble.IsModuleConnected);
            Assert.IsType<ConnectedModulePage>(Shown);
            Run(page, "DisconnectCommand");
            Dialog("Disconnect module").Answer(true);
            AppHost.WaitForPage<ScanHomePage>();
            // Disconnecting puts the main master-detail container back as MainPage.
            Assert.Same(App.MainMasterDetailNavigationContainer, HeadlessPlatform.Invoke(() => Application.Current.MainPage));
            Disconnected();

            Page shown = Connect();
            var menu = App.ConnectedMasterDetailNavigationContainer;
            // Each entry is opened from the page the previous one showed, and the run ends on Home
            // so the loop finishes back on the connected page.
            foreach (var (entry, type) in new[] { ("Manage saved networks", typeof(MobileDeviceSavedWiFiNetworksPage)), ("Settings", typeof(SettingsPage)), ("About", typeof(AboutPage)), ("Home", typeof(ConnectedModulePage)) })
            {
                Run(shown, "HamburgerMenuCommand");
                // The hamburger command must open the menu from every page, and the failure
                // message names the page it was run from.
                Assert.True(HeadlessPlatform.Invoke(() => menu.IsPresented), shown.GetType().Name);
                ChooseInConnectedMenu(entry);
                Until(() => Shown.GetType() == type && !menu.IsPresented, type.Name);
                shown = Shown;
            }
            // Back to scan home asks the same disconnect question as the page's own command.
            ChooseInConnectedMenu("Back to scan home");
            Dialog("Disconnect module").Answer(true);
            AppHost.WaitForPage<ScanHomePage>();
            Disconnected();

            Connect();
            // Logging out ends on the authentication page and also releases the module.
            ChooseInConnectedMenu("Log out");
            Dialog("Log out").Answer(true);
            AppHost.WaitForPage<VesselAuthenticationPage>();
            Disconnected();
        }
    }
}
