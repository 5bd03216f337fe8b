/*
 * Drives the app's main menu and the pages it opens through the headless platform, much as a user
 * would. Each test first reaches the main menu with StartAtMainMenu. It then acts through
 * page-model commands, list selections and popup buttons, and checks the resulting page, stored
 * settings and database rows. The helpers marshal every UI access onto the UI thread with
 * HeadlessPlatform.Invoke and wait with Until or WaitForPage. Tests that change shared state, such
 * as language, theme or app importance, restore it in finally blocks so later tests in the same
 * collection start from the defaults.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Android.App;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.PageModels;
using Elsavan.Pages;
using Elsavan.Themes;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using static Elsavan.Tests.AppHost;
using Application = Xamarin.Forms.Application;

namespace Elsavan.Tests
{
    /// <summary>
    /// Every class in the "App" collection shares one app host, and xUnit runs the tests of one
    /// collection one after another, never in parallel.
    /// </summary>
    [Collection("App")]
    public class MenuTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test and disposes it afterwards, so every test
        /// also fails if the headless platform recorded an error while it ran.
        /// </summary>
        public void Dispose() => Assert.Empty(HeadlessPlatform.Errors);

        /// <summary>
        /// Read anew on each use: the language test relies on this, because App.CreateMainPage
        /// replaces the master-detail page.
        /// </summary>
        private static MasterDetailPage Main => App.MainMasterDetailNavigationContainer;
        /// <summary>
        /// Resolves from FreshIOC, the same container the app registered its services and page
        /// models in.
        /// </summary>
        private static T Get<T>() where T : class => FreshIOC.Container.Resolve<T>();

        /// <summary>
        /// Looks up the command by property name on the page's binding context through reflection,
        /// and executes it on the UI thread. If no such property exists, GetProperty returns null
        /// and the call throws.
        /// </summary>
        private static void Run(Page page, string command, object parameter = null) => HeadlessPlatform.Invoke(() =>
            ((ICommand)page.BindingContext.GetType().GetProperty(command).GetValue(page.BindingContext)).Execute(parameter));

        private static void Select(Page page, int row) => HeadlessPlatform.Invoke(() =>
        {
            // Single throws unless the page holds exactly one CollectionView.
            var list = HeadlessPlatform.Find<CollectionView>(page).Single();
            // The row is an index into ItemsSource. Setting SelectedItem is all the test does;
            // opening the chosen page is left to the page's own selection handling.
            list.SelectedItem = list.ItemsSource.Cast<object>().ElementAt(row);
        });

        private static T ChooseInMenu<T>(int entry) where T : Page
        {
            // Menu entries by index, as the tests use them: 0 scan home, 1 saved networks, 2
            // settings, 3 about, 4 log out.
            Select(Main.Master, entry);
            return AppHost.WaitForPage<T>();
        }

        // Presses the button of the top popup (ModalAlertPage, ModalActionSheetPage).
        private static void PressInPopup(string text)
        {
            // A popup must appear before its button can be found; Single then requires exactly one
            // button with the text on the top popup.
            Until(() => HeadlessPlatform.Popups.Count > 0, "popup");
            HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Button>(HeadlessPlatform.Popups.Last()).Single(b => b.Text == text).SendClicked());
            // Waiting for the popup stack to empty keeps the next step from finding this popup
            // still open.
            Until(() => HeadlessPlatform.Popups.Count == 0);
        }

        private static async Task ConnectModule()
        {
            // The Bluetooth address that the simulated scan must report before a connection is
            // made.
            const string address = "C4:7F:51:00:04:A1";
            // Scanning stops before the connection starts, and the connection is only requested
            // once the device has been seen in range.
            await Ble.StartScanning();
            Until(() => Ble.IsDeviceInRange(address));
            Ble.StopScanning();
            Ble.ConnectToDevice(address);
            Until(() => Ble.IsModuleConnected, "connected");
        }

        /// <summary>
        /// Starts from the main menu page and opens the menu from each page it reaches in turn.
        /// </summary>
        [Fact]
        public void EachMainMenuEntryShowsItsPageAndClosesTheMenu_EachPageMenuButtonOpensIt()
        {
            Page page = StartAtMainMenu();
            // Each pair is a menu index and the page type it must show. The list ends with 0 so
            // that the test finishes back on scan home.
            foreach (var (entry, type) in new[] { (1, typeof(MobileDeviceSavedWiFiNetworksPage)), (2, typeof(SettingsPage)), (3, typeof(AboutPage)), (0, typeof(ScanHomePage)) })
            {
                // Runs the hamburger command of the page currently shown: on the first pass the
                // start page, then each page just reached.
                Run(page, "HamburgerMenuCommand");
                // The failure message names the page whose menu button failed to open the menu.
                Assert.True(HeadlessPlatform.Invoke(() => Main.IsPresented), page.GetType().Name);
                Select(Main.Master, entry);
                // Waits both for the expected page and for the menu to close, since selecting an
                // entry must do both.
                Until(() => HeadlessPlatform.CurrentPage.GetType() == type && !Main.IsPresented, type.Name);
                // Reads the new current page so that the next iteration presses that page's menu
                // button.
                page = HeadlessPlatform.Invoke(() => HeadlessPlatform.CurrentPage);
            }
        }

        /// <summary>
        /// Seeds three saved networks, two for this user's dealer and one for another dealer, then
        /// checks listing, reordering and deletion.
        /// </summary>
        [Fact]
        public async Task SavedNetworksListsThisUsersAndDealersNetworks_DeleteAsksThenRemoves_MovingStoresTheOrder()
        {
            StartAtMainMenu();
            // User ID and dealer number decide which saved networks the page lists; the
            // "Elsewhere" row, under dealer D-2, must be left out.
            Get<IPropertyManager>().SetProperty("CloudUserID", "user-1");
            Get<ILicenseClientService>().License.DealerNumber = "D-1";
            var repo = Get<IDatabaseRepository<WiFiNetwork>>();
            // Empties the table so that only the three rows below exist.
            await repo.DeleteAll();
            foreach (var (ssid, dealer, priority) in new[] { ("Marina", "D-1", 1), ("Harbour", "D-1", 0), ("Elsewhere", "D-2", 2) })
                await repo.Save(new WiFiNetwork { Id = Guid.NewGuid(), Ssid = ssid, BSSID = ssid + "-bssid", UserId = "user-1", DealerNumber = dealer, PriorityIndex = priority });
            // Menu entry 1 is the saved Wi-Fi networks page.
            var page = ChooseInMenu<MobileDeviceSavedWiFiNetworksPage>(1);
            var model = (MobileDeviceSavedWiFiNetworksPageModel)page.BindingContext;
            // Listed by ascending PriorityIndex: Harbour (0), then Marina (1). Elsewhere (2) is
            // hidden because its dealer differs.
            Until(() => string.Join(",", model.WiFiNetworks.Select(n => n.Ssid)) == "Harbour,Marina", "listed by priority");

            // Moving row 0 below row 1 puts Marina first.
            HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Elsavan.Controls.DragDropListView>(page).Single().MoveItem(0, 1));
            // The new order must be written back as priority indices, so reading the D-1 rows
            // sorted by PriorityIndex gives Marina, Harbour.
            Until(() => string.Join(",", repo.GetItems().Result.Where(n => n.DealerNumber == "D-1").OrderBy(n => n.PriorityIndex).Select(n => n.Ssid)) == "Marina,Harbour", "order stored");

            // After the move, row 0 is Marina; selecting it must raise a confirmation naming that
            // network.
            HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<ListView>(page).Single().SelectedItem = model.WiFiNetworks[0]);
            var ask = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
            Assert.Contains("Marina", ask.Message);
            ask.Press(ask.Accept);
            // Both the stored rows and the page's list must lose Marina, leaving only Harbour.
            Until(() => repo.GetItems().Result.All(n => n.Ssid != "Marina") && model.WiFiNetworks.Count == 1, "deleted");
        }

        [Fact]
        public void SettingsUnitsActionSheetStoresTheChoiceAndTheRowShowsIt_CancelChangesNothing()
        {
            StartAtMainMenu();
            var page = ChooseInMenu<SettingsPage>(2);
            var settings = Get<IUserSettings>();
            // The order matters: Cancel is expected to keep Metric only because the pass before it
            // chose Metric.
            foreach (var (option, stored) in new[] { ("Metric", UnitsOfMeasure.Metric), ("Cancel", UnitsOfMeasure.Metric), ("Imperial (US)", UnitsOfMeasure.Imperial) })
            {
                // Row 0 of the settings list is the units row; selecting it opens the action
                // sheet.
                Select(page, 0);
                Until(() => HeadlessPlatform.Popups.Count > 0);
                // The sheet's buttons and their order are checked on every pass.
                Assert.Equal(new[] { "Imperial (US)", "Metric", "Cancel" }, HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Button>(HeadlessPlatform.Popups.Last()).Select(b => b.Text)));
                PressInPopup(option);
                // The choice is stored as soon as the popup closes.
                Assert.Equal(stored, settings.UnitsOfMeasureSelection);
                // The row's subtext must catch up with the stored setting's display value.
                Until(() => ((SettingsPageModel)page.BindingContext).SettingOptions[0].SubText == settings.UnitOfMeasureValue, option);
            }
        }

        [Fact]
        public void LanguageActionSheetStoresTheCultureAppliesItAndRebuildsTheMainPages()
        {
            StartAtMainMenu();
            var page = ChooseInMenu<SettingsPage>(2);
            // Kept so that the rebuilt main page can be told apart from the old one.
            var main = Main;
            try
            {
                Run(page, "LanguageCommand");
                Until(() => HeadlessPlatform.Popups.Count > 0);
                // Checks the exact number of buttons in the language sheet.
                Assert.Equal(24, HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Button>(HeadlessPlatform.Popups.Last()).Count));
                PressInPopup("Deutsch");
                // Choosing a language rebuilds the app, which starts again on vessel
                // authentication.
                AppHost.WaitForPage<VesselAuthenticationPage>();
                Assert.Equal("de-DE", Get<IUserSettings>().LanguageSelection);
                // The resource culture must also be switched, not just the stored setting.
                Assert.Equal("de-DE", Elsavan.Utility.Globalization.Resx.AppResources.Culture?.Name);
                // A different master-detail instance proves the main pages were rebuilt.
                Assert.NotSame(main, Main);
            }
            finally
            {
                // Restores English and rebuilds again, so later tests see English texts and a
                // fresh main page.
                Get<IUserSettings>().LanguageSelection = "en-US";
                HeadlessPlatform.Invoke(() => App.CreateMainPage(true));
                AppHost.WaitForPage<VesselAuthenticationPage>();
            }
        }

        /// <summary>
        /// Checks that switching the theme applies and stores it at once, that Done reports the
        /// change, and that a restart applies the stored theme.
        /// </summary>
        [Fact]
        public async Task ThemeSwitchAppliesAndStoresAtOnce_DoneReturnsWhetherItChanged_StoredThemeAppliedAtNextStart()
        {
            StartAtMainMenu();
            var settings = ChooseInMenu<SettingsPage>(2);
            try
            {
                // As SettingsPageModel.Theme pushes it.
                await HeadlessPlatform.InvokeAsync(() => ((FreshBasePageModel)settings.BindingContext).CoreMethods.PushPageModel<ThemePageModel>(true, true));
                // From here on, PreviousPageModel is swapped so the value Done returns can be
                // captured.
                var page = AppHost.WaitForPage<ThemePage>();
                var returned = new Returned();
                ((FreshBasePageModel)page.BindingContext).PreviousPageModel = returned;
                // Turning the first switch off selects the dark theme, as the next two asserts
                // check.
                HeadlessPlatform.Invoke(() => HeadlessPlatform.Find<Switch>(page).First().IsToggled = false);
                // Exactly one merged dictionary is expected, and it must be DarkTheme.
                Assert.IsType<DarkTheme>(HeadlessPlatform.Invoke(() => Application.Current.Resources.MergedDictionaries.Single()));
                // The preference is written when the switch changes, before Done is pressed.
                Assert.Equal("Dark", Preferences.Get("ElsavanAppTheme", ""));
                Run(page, "DoneCommand");
                AppHost.WaitForPage<SettingsPage>();
                // Done passes true back to ReverseInit because the theme changed.
                Until(() => true.Equals(returned.Data), "Done returns true");

                // A restart must read the stored preference and apply the dark theme again.
                AppHost.StartApp();
                Assert.IsType<DarkTheme>(HeadlessPlatform.Invoke(() => Application.Current.Resources.MergedDictionaries.Single()));
            }
            finally
            {
                // Puts the stored theme back to Light; the next app start then applies it.
                Preferences.Set("ElsavanAppTheme", "Light");
            }
        }

        /// <summary>
        /// A page model that only records what ReverseInit receives, used as the theme page's
        /// previous page model.
        /// </summary>
        private class Returned : FreshBasePageModel
        {
            public object Data;
            public override void ReverseInit(object returnedData) => Data = returnedData;
        }

        [Fact]
        public void AboutShowsTheVersion_LinksOpenLocalizedAddresses_LicenceInfoOpensTheLicencePage()
        {
            StartAtMainMenu();
            var page = ChooseInMenu<AboutPage>(3);
            // The app version from the cloud service must appear among the page's texts.
            Assert.Contains(Get<ICloudService>().AppVersion, HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(page)));
            var settings = Get<IUserSettings>();
            // Each command must open the localized address that the user settings produce for the
            // current language.
            foreach (var (command, url) in new[] { ("PrivacyPolicyCommand", settings.GetLocalizedPrivacyPolicyURL()), ("TermsOfUseCommand", settings.GetLocalizedTermsOfUseURL()), ("DoNotSellCommand", settings.GetLocalizedDoNotSellURL()) })
            {
                Run(page, command);
                // Launcher.Opened records the opened addresses; the last one must equal the
                // expected URL.
                Until(() => Launcher.Opened.LastOrDefault()?.ToString() == url, command);
                // Localized URLs carry the language as a path segment.
                Assert.Contains("/" + settings.LanguageSelection + "/", url);
            }
            Run(page, "LicenseInfoCommand");
            AppHost.WaitForPage<LicensePage>();
        }

        /// <summary>
        /// Seeds one dealer row and one vessel row, logs out from the user account page, and checks
        /// that both tables end up empty.
        /// </summary>
        [Fact]
        public async Task UserAccountLogOutDeletesDealerAndVesselRecordsAndShowsVesselRegistration()
        {
            StartAtMainMenu();
            // One row in each table, so that empty tables afterwards prove the logout deleted
            // them.
            await Get<IDatabaseRepository<DealerRegistration>>().Save(new DealerRegistration { Id = Guid.NewGuid() });
            await Get<IDatabaseRepository<VesselAuthentication>>().Save(new VesselAuthentication { Id = Guid.NewGuid() });
            // The current page's model pushes the user account page, as the app would.
            var scan = (FreshBasePageModel)HeadlessPlatform.Invoke(() => HeadlessPlatform.CurrentPage.BindingContext);
            await HeadlessPlatform.InvokeAsync(() => scan.CoreMethods.PushPageModel<UserAccountPageModel>(null));
            Run(AppHost.WaitForPage<UserAccountPage>(), "LogoutCommand");
            AppHost.WaitForPage<VesselAuthenticationPage>();
            Assert.Empty(await Get<IDatabaseRepository<DealerRegistration>>().GetItems());
            Assert.Empty(await Get<IDatabaseRepository<VesselAuthentication>>().GetItems());
        }

        [Fact]
        public async Task MenuLogOutAsks_CancelChangesNothing_ConfirmDisconnectsLogsOutOfTheCloudAndShowsVesselRegistration()
        {
            StartAtMainMenu();
            Get<IPropertyManager>().SetProperty("CloudUserID", "user-1");
            Get<ILicenseClientService>().License.DealerNumber = "D-1";
            // Menu entry 4 is log out, and it asks for confirmation first.
            Select(Main.Master, 4);
            var ask = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
            Assert.Equal(Elsavan.Utility.Globalization.Resx.AppResources.LogOut, ask.Title);
            // Cancel must leave the app on scan home with the cloud user unchanged.
            ask.Press(ask.Cancel);
            HeadlessPlatform.WaitIdle(AppHost.Timeout);
            AppHost.WaitForPage<ScanHomePage>();
            Assert.Equal("user-1", Get<ICloudService>().UserId);

            // A connected module lets the confirmed logout be checked for disconnecting it.
            await ConnectModule();
            Select(Main.Master, 4);
            ask = HeadlessPlatform.WaitForDialog(AppHost.Timeout);
            ask.Press(ask.Accept);
            AppHost.WaitForPage<VesselAuthenticationPage>();
            Assert.False(Ble.IsModuleConnected);
            // The licensing server refused the release, so the licence is kept.
            Assert.Equal("D-1", Get<ILicenseClientService>().License.DealerNumber);
            // The cloud user ID is cleared to an empty string.
            Assert.Equal("", Get<ICloudService>().UserId);
        }

        /// <summary>
        /// Checks the back button at a root page: No keeps the app, Yes disconnects the module and
        /// moves the app to the background.
        /// </summary>
        [Fact]
        public async Task BackAtARootPageAsksToExit_NoKeepsTheApp_YesDisconnectsAndSendsTheAppToTheBackground()
        {
            StartAtMainMenu();
            try
            {
                // True means the back press was handled by the app and not passed on.
                Assert.True(HeadlessPlatform.PressBack());
                Until(() => HeadlessPlatform.Popups.Count > 0);
                Assert.Contains("Exit the application?", HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(HeadlessPlatform.Popups.Last())));
                PressInPopup("No");
                AppHost.WaitForPage<ScanHomePage>();
                // Answering No leaves the app in the foreground.
                Assert.Equal(Importance.Foreground, ActivityManager.AppImportance);

                await ConnectModule();
                HeadlessPlatform.PressBack();
                PressInPopup("Yes");
                // The Cached importance is what marks the app as sent to the background.
                Until(() => ActivityManager.AppImportance == Importance.Cached, "sent to the background");
                Assert.False(Ble.IsModuleConnected);
                // The app remains on scan home, ready to be brought back.
                AppHost.WaitForPage<ScanHomePage>();
            }
            finally
            {
                // The user brings the app back within the ten seconds, so its process is kept.
                ActivityManager.AppImportance = Importance.Foreground;
            }
        }
    }
}
