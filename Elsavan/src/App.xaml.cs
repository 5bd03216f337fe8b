/*
 * Starts the app: it applies the saved light or dark theme, registers services in the FreshIOC
 * container, sets the UI culture and builds the navigation. Two master-detail containers hold the
 * menu, one for the scan side and one built per connected module, and the saved-network, settings
 * and about stacks are shared between them. Menu choices arrive as "SelectedItem" property changes
 * on the master page models and swap the container's Detail, while the static _isConnected flag
 * tells Logout which container is active. OnStart starts App Center crash and analytics reporting,
 * whose handlers here log each report's lifecycle.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreshMvvm;
using Elsavan.Core.Models.License;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Interfaces;
using Elsavan.Navigation;
using Elsavan.PageModels;
using Elsavan.Services;
using Elsavan.Utility.AppCenter;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elsavan.Utility.Globalization;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Utility.SystemLog;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Media;
using Xamarin.Essentials;
using Xamarin.Essentials.Implementation;
using static Xamarin.Essentials.Preferences;
using Xamarin.Essentials.Interfaces;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Application = Xamarin.Forms.Application;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services;
using Elsavan.Core.Services.Auth;
using Elsavan.Core.Services.Cloud;
using Elsavan.Core.Services.License;
using Mercury.Licensing.Infrastructure.Models;

namespace Elsavan
{
    public partial class App : Application
    {
        #region Private Members

        /// <summary>
        /// Tag on every AppCenterLog message written from this class.
        /// </summary>
        private const string LogTag = "Elsavan";
        /// <summary>
        /// The two platform secrets are joined into one "android=…;ios=…" string in OnStart, and
        /// App Center picks the entry for the running platform.
        /// </summary>
        private const string androidKey = "<android-app-secret>";
        private const string iosKey = "<ios-app-secret>";

        /// <summary>
        /// Rebuilt on every CreateMainPage call and named "MainMasterDetail", the name passed to
        /// SwitchOutRootNavigation when returning to the scan side.
        /// </summary>
        private static FreshMasterDetailNavigationContainer _mainMasterDetail;
        /// <summary>
        /// Null until the first PopulateConnectedModulePage call, which is why Logout and the
        /// back-button path check it before use.
        /// </summary>
        private static FreshMasterDetailNavigationContainer _connectedMasterDetail;

        /// <summary>
        /// Stacks reused by both menus: the saved-network, settings and about stacks can become the
        /// Detail of either container, so the teardown paths pop them back to their root pages.
        /// </summary>
        private static FreshNavigationContainer _scanNavigation;
        private static FreshNavigationContainer _settingsNavigation;
        private static FreshNavigationContainer _aboutNavigation;
        private static FreshNavigationContainer _mobileDeviceSavedWiFiNetworksNavigation;

        /// <summary>
        /// Master pages and their models, whose PropertyChanged handlers drive menu navigation.
        /// </summary>
        private static Page _customMasterPage;
        private static Page _connectedCustomMasterPage;
        private static ConnectedCustomMasterPageModel _connectedCustomMasterPageModel;
        private static CustomMasterPageModel _customMasterPageModel;

        /// <summary>
        /// Home stack of the connected menu, whose root page model receives the device and network
        /// tuple.
        /// </summary>
        private static FreshNavigationContainer _connectedNavigation;

        /// <summary>
        /// Set by PopulateConnectedModulePage and cleared by a confirmed disconnect, a successful
        /// license release or the back-button path; Logout uses it to choose which container to
        /// read the current page from.
        /// </summary>
        private static bool _isConnected;

        #endregion Private Members

        #region Constructors

        public App()
        {
            // Loads App.xaml resources first, since the theme code below edits
            // Resources.MergedDictionaries.
            InitializeComponent();

            // On Android the window resizes when the soft keyboard opens, so inputs are not hidden
            // under it.
            Xamarin.Forms.PlatformConfiguration.AndroidSpecific.Application.SetWindowSoftInputModeAdjust(this,
                 WindowSoftInputModeAdjust.Resize);

            // If App Center is already configured, no crash report handlers are attached here.
            if (!AppCenter.Configured)
            {
                Crashes.SendingErrorReport += SendingErrorReportHandler;
                Crashes.SentErrorReport += SentErrorReportHandler;
                Crashes.FailedToSendErrorReport += FailedToSendErrorReportHandler;
                Crashes.GetErrorAttachments += GetErrorAttachments;
            }

            // Preference key "ElsavanAppTheme"; the theme stays empty when the key is missing.
            var theme = string.Empty;

            if (ContainsKey("ElsavanAppTheme"))
            {
                theme = Get("ElsavanAppTheme", "");
            }

            ICollection<ResourceDictionary> mergedDictionaries = Resources.MergedDictionaries;
            // A saved "Dark" clears the merged dictionaries and adds DarkTheme; any other
            // non-blank value, such as "Light", is treated as light.
            if (!string.IsNullOrWhiteSpace(theme) && mergedDictionaries != null)
            {
                if (theme == "Dark")
                {
                    mergedDictionaries.Clear();
                    mergedDictionaries.Add(new Themes.DarkTheme());
                }
                else
                {
                    mergedDictionaries.Clear();
                    mergedDictionaries.Add(new Themes.LightTheme());
                }
            }
            else
            {
                // First run or blank value: LightTheme is added without clearing, and "Light" is
                // stored so later launches take the branch above.
                mergedDictionaries.Add(new Themes.LightTheme());
                Set("ElsavanAppTheme", "Light");
            }

            // Order matters: SetCulture and CreateMainPage both resolve services from the
            // container, so registration must come first.
            RegisterIoC();
            SetCulture();
            CreateMainPage(false);
        }

        /// <summary>
        /// When resetLocale is true the culture is re-applied and any connected BLE module is
        /// dropped before the pages are rebuilt, so the new pages pick up the new language.
        /// </summary>
        public static void CreateMainPage(bool resetLocale)
        {
            if (resetLocale)
            {
                SetCulture();
                var ble = DependencyService.Get<IBLEService>();
                if (ble.IsModuleConnected)
                {
                    // The disconnect is started on the thread pool and not awaited, so page
                    // construction continues without waiting for it.
                    Task.Run(async () =>
                    {
                        await ble.Disconnect(false, true);
                    });
                }
            }
            // Replaces any earlier main container; the scan stack becomes its starting Detail.
            _mainMasterDetail = new FreshMasterDetailNavigationContainer("MainMasterDetail");
            _scanNavigation = new ElsavanFreshNavigationPage(FreshPageModelResolver.ResolvePageModel<ScanHomePageModel>(), "Scan");
            _mobileDeviceSavedWiFiNetworksNavigation =
                new ElsavanFreshNavigationPage(FreshPageModelResolver.ResolvePageModel<MobileDeviceSavedWiFiNetworksPageModel>(),
                    "mobileDeviceSavedWiFiNetworks");
            _settingsNavigation = new ElsavanFreshNavigationPage(FreshPageModelResolver.ResolvePageModel<SettingsPageModel>(), "Settings");
            _aboutNavigation = new ElsavanFreshNavigationPage(FreshPageModelResolver.ResolvePageModel<AboutPageModel>(), "About");
            _customMasterPage = FreshPageModelResolver.ResolvePageModel<CustomMasterPageModel>();
            _mainMasterDetail.Master = _customMasterPage;
            _mainMasterDetail.Detail = _scanNavigation;
            // The cast relies on ResolvePageModel having set the page's BindingContext to its page
            // model.
            _customMasterPageModel = (CustomMasterPageModel)_customMasterPage.BindingContext;
            _customMasterPageModel.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    // A cleared selection returns early and leaves the menu open, because
                    // IsPresented is set only at the end.
                    if (_customMasterPageModel.SelectedItem == null)
                        return;

                    // Items are matched by comparing command references with the model's commands;
                    // an item whose command matches none of them still closes the menu.
                    if (_customMasterPageModel.SelectedItem.Command == _customMasterPageModel.HomeCommand)
                    {
                        _mainMasterDetail.Detail = _scanNavigation;
                    }
                    else if (_customMasterPageModel.SelectedItem.Command ==
                        _customMasterPageModel.MobileDeviceSavedWiFiNetworksCommand)
                    {
                        _mainMasterDetail.Detail = _mobileDeviceSavedWiFiNetworksNavigation;
                    }
                    else if (_customMasterPageModel.SelectedItem.Command == _customMasterPageModel.SettingsCommand)
                    {
                        _mainMasterDetail.Detail = _settingsNavigation;
                    }
                    else if (_customMasterPageModel.SelectedItem.Command == _customMasterPageModel.AboutCommand)
                    {
                        _mainMasterDetail.Detail = _aboutNavigation;
                    }
                    else if (_customMasterPageModel.SelectedItem.Command == _customMasterPageModel.LogoutCommand)
                    {
                        // Logout shows its own dialog and closes the drawer itself; it is awaited
                        // so the menu closes only after logout has been settled.
                        await Logout();
                    }
                    _mainMasterDetail.IsPresented = false;
                }
            };

            // The first page shown is the startup stack, not the main container; the main
            // container appears only once root navigation is switched to "MainMasterDetail".
            var app = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<AppStartupPageModel>());
            Application.Current.MainPage = app;
        }

        /// <summary>
        /// Uses the page model of the top page in the active container's Detail stack to show
        /// dialogs and switch roots, so that Detail must be a FreshNavigationContainer. After
        /// confirmation it disconnects BLE, releases the license, logs out of the cloud service and
        /// switches to "VesselRegistration", with each service call in its own try/catch so one
        /// failure doesn't stop the later steps. Cancelling changes nothing beyond closing the
        /// drawer.
        /// </summary>
        private static async Task Logout()
        {
            var bpm = _isConnected
                ? (BasePageModel)
                (((FreshNavigationContainer)_connectedMasterDetail.Detail).CurrentPage.BindingContext)
                : (BasePageModel)
                (((FreshNavigationContainer)_mainMasterDetail.Detail).CurrentPage.BindingContext);
            // The discarded assignment only closes whichever drawer is active.
            _ = _isConnected ? _connectedMasterDetail.IsPresented = false : _mainMasterDetail.IsPresented = false;
            if (await bpm.CoreMethods.DisplayAlert(AppResources.LogOut, AppResources.LogOutAreYouSure, AppResources.LogOut,
                AppResources.Cancel))
            {
                try
                {
                    // BLE errors are swallowed so logout still proceeds.
                    await DependencyService.Get<IBLEService>().Disconnect(false, false);
                }
                catch (Exception)
                {
                }

                try
                {
                    // Only a true result resets the connected state and the stacks; on false or an
                    // exception those stay as they are, but the cloud logout and the switch to
                    // registration still run.
                    if (await FreshIOC.Container.Resolve<ILicenseClientService>().ReleaseLicense())
                    {
                        _isConnected = false;
                        // As in DisconnectModule, the shared settings, about and saved-network
                        // containers are moved out of the connected container.
                        if (_connectedMasterDetail != null)
                        {
                            _connectedMasterDetail.Master = new ContentPage
                            { Title = "  " };
                            _connectedMasterDetail.Detail = new ContentPage
                            { Title = "  " };
                        }
                        if (_mainMasterDetail != null)
                        {
                            // The scan stack is popped and made the main Detail before switching
                            // roots, so returning to the main menu shows the scan home page.
                            if (_scanNavigation != null)
                                await _scanNavigation.PopToRoot(false);
                            _mainMasterDetail.Detail = _scanNavigation;
                            bpm.CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
                        }

                        // Pops are not animated; each shared stack starts at its root page the
                        // next time it is shown.
                        if (_mobileDeviceSavedWiFiNetworksNavigation != null)
                            await _mobileDeviceSavedWiFiNetworksNavigation.PopToRoot(false);
                        
                        if (_settingsNavigation != null)
                            await _settingsNavigation.PopToRoot(false);
                        
                        if (_aboutNavigation != null)
                            await _aboutNavigation.PopToRoot(false);
                        
                        if (_connectedNavigation != null)
                            await _connectedNavigation.PopToRoot(false);
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    await FreshIOC.Container.Resolve<ICloudService>().LogOut();
                }
                catch (Exception)
                {
                }

                // A container named "VesselRegistration" with the authentication page as its root;
                // SwitchOutRootNavigation selects it by that name.
                var authenticationContainer =
                    new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<VesselAuthenticationPageModel>(), "VesselRegistration");
                bpm.CoreMethods.SwitchOutRootNavigation("VesselRegistration");
            }
        }

        //Force set Locale
        private static void SetCulture()
        {
            // Only on iOS and Android: takes the culture reported by the platform ILocalize,
            // assigns it to AppResources.Culture so resx strings resolve in that language, passes
            // it to SetLocale and logs it. On other platforms nothing changes. Both services come
            // from DependencyService through RegisterIoC.
            ILocalize localize = FreshIOC.Container.Resolve<ILocalize>();
            ISystemLog systemLog = FreshIOC.Container.Resolve<ISystemLog>();

            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                System.Globalization.CultureInfo ci = localize.GetCurrentCultureInfo();
                AppResources.Culture = ci;
                localize.SetLocale(ci);
                systemLog.Info("User Language and Region: " + ci);
            }
        }

        private void RegisterIoC()
        {
            // Existing instances are registered for the service, log and database connection, so
            // every resolve returns that same object.
            FreshIOC.Container.Register<IElsavanService>(ElsavanService.Current);
            FreshIOC.Container.Register<ISystemLog>(DependencyService.Get<ISystemLog>());
            FreshIOC.Container.Register<IElsavanDatabaseConnection>(ElsavanDatabaseConnection.Current());

            // The registered connection is resolved back and handed to each repository and to
            // PropertyManager, so all of them share one database connection.
            var elsavanDataBaseConnection = FreshIOC.Container.Resolve<IElsavanDatabaseConnection>();
            FreshIOC.Container.Register<IDatabaseRepository<ModuleProfile>>(
                ElsavanDatabaseRepository<ModuleProfile>.Current(elsavanDataBaseConnection));
            FreshIOC.Container.Register<IDatabaseRepository<WiFiNetwork>>(
                ElsavanDatabaseRepository<WiFiNetwork>.Current(elsavanDataBaseConnection));
            FreshIOC.Container.Register<IDatabaseRepository<DealerRegistration>>(
                ElsavanDatabaseRepository<DealerRegistration>.Current(elsavanDataBaseConnection));
            FreshIOC.Container.Register<IDatabaseRepository<VesselAuthentication>>(
                ElsavanDatabaseRepository<VesselAuthentication>.Current(elsavanDataBaseConnection));
            FreshIOC.Container.Register<IDatabaseRepository<CalistoDevice>>(
                ElsavanDatabaseRepository<CalistoDevice>.Current(elsavanDataBaseConnection));

            FreshIOC.Container.Register<IPropertyManager>(PropertyManager.Current(elsavanDataBaseConnection));
            FreshIOC.Container.Register<IPermissions>(new Xamarin.Essentials.Implementation.PermissionsImplementation());
            FreshIOC.Container.Register<global::Plugin.Media.Abstractions.IMedia>(CrossMedia.Current);
            FreshIOC.Container.Register<IUserSettings, UserSettings>();
            FreshIOC.Container.Register<ILocalize>(DependencyService.Get<ILocalize>());
            // AsSingleton gives one shared instance per container for the license, cloud,
            // authentication and local license state services.
            FreshIOC.Container.Register<ILicenseClientService, LicenseClientService>().AsSingleton();
            FreshIOC.Container.Register<ICloudService, CloudService>().AsSingleton();
            FreshIOC.Container.Register<IAuthenticationService, B2CAuthenticationService>().AsSingleton();
            FreshIOC.Container.Register<ILocalLicenseStateService, LocalLicenseStateService>().AsSingleton();
            FreshIOC.Container.Register<ILocalStorageService<Core.Models.License.License>, LicenseStorageService>();
            FreshIOC.Container.Register<Core.Contracts.ILocalStorageService<DealerInfoResponse>, DealerInfoStorageService>();
            FreshIOC.Container.Register<IInternetConnectionStatus, InternetConnectionStatus>();
        }

        /// <summary>
        /// Crash callbacks are set before AppCenter.Start so they apply to reports left from the
        /// previous session. After start it logs the install id, whether the last session crashed
        /// and that crash's exception, then records the start event. Being async void, exceptions
        /// from these awaits are not returned to any caller.
        /// </summary>
        protected override async void OnStart()
        {
            AppCenter.LogLevel = LogLevel.Verbose;
            Crashes.ShouldProcessErrorReport = ShouldProcess;
            Crashes.ShouldAwaitUserConfirmation = ConfirmationHandler;

            AppCenter.Start($"android={androidKey};" +
                            $"ios={iosKey}",
                typeof(Analytics), typeof(Crashes));
            await AppCenter.GetInstallIdAsync();

            // Each continuation is awaited, so its log line is written before the next query runs;
            // reading Result inside it is safe because the task has already finished.
            await AppCenter.GetInstallIdAsync().ContinueWith(installId =>
            {
                AppCenterLog.Info(LogTag, "AppCenter.InstallId=" + installId.Result);
            });

            await Crashes.HasCrashedInLastSessionAsync().ContinueWith(hasCrashed =>
            {
                AppCenterLog.Info(LogTag, "Crashes.HasCrashedInLastSession=" + hasCrashed.Result);
            });

            await Crashes.GetLastSessionCrashReportAsync().ContinueWith(report =>
            {
                // Report is null when the last session did not crash, so the null-conditional logs
                // an empty exception.
                AppCenterLog.Info(LogTag, "Crashes.LastSessionCrashReport.Exception=" + report.Result?.Exception);
            });

            // Recorded after App Center has started.
            MetricsManager.TrackEvent(EventCategory.Action, "Application Start");
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }

        // Invoked right before a crash report is sent
        private static void SendingErrorReportHandler(object sender, SendingErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sending error report");
            var report = e.Report;

            if (report.Exception != null)
            {
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }
        }

        /// <summary>
        /// Attaches one text attachment to every report, using the string returned by GetSystemLog
        /// as the text and passing a null file name.
        /// </summary>
        private static IEnumerable<ErrorAttachmentLog> GetErrorAttachments(ErrorReport report)
        {
            var filePath = DependencyService.Get<ICrashHelper>().GetSystemLog();
            return new[] { ErrorAttachmentLog.AttachmentWithText(filePath, null) };
        }

        // Invoked after a crash report has been sent
        private static void SentErrorReportHandler(object sender, SentErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Sent error report");
            var report = e.Report;

            if (report.Exception != null)
            {
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            }
            else
            {
                AppCenterLog.Info(LogTag, "No system exception was found");
            }
            if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }
        }

        public static bool IsConnected => _isConnected;

        /// <summary>
        /// These return null until CreateMainPage or the first module connection has built the
        /// container.
        /// </summary>
        public static FreshMasterDetailNavigationContainer MainMasterDetailNavigationContainer => _mainMasterDetail;

        public static FreshMasterDetailNavigationContainer ConnectedMasterDetailNavigationContainer => _connectedMasterDetail;

        /// <summary>
        /// Builds a new connected container on every call, discarding the previous one, and passes
        /// the device and network tuple to the connected page model. Its menu adds back-to-scan,
        /// which goes through DisconnectModule. The flag is set only at the end, after Master and
        /// Detail are assigned; the method does not itself show the container.
        /// </summary>
        public static void PopulateConnectedModulePage(Tuple<CalistoDevice, WiFiNetwork> data)
        {
            _connectedMasterDetail = new FreshMasterDetailNavigationContainer("ConnectedMasterDetail");
            _connectedNavigation = new ElsavanFreshNavigationPage(FreshPageModelResolver.ResolvePageModel<ConnectedModulePageModel>(data), "Connected");
            _connectedCustomMasterPage = FreshPageModelResolver.ResolvePageModel<ConnectedCustomMasterPageModel>();
            _connectedCustomMasterPageModel =
                (ConnectedCustomMasterPageModel)_connectedCustomMasterPage.BindingContext;
            _connectedCustomMasterPageModel.PropertyChanged += async (sender, e) =>
            {
                if (e.PropertyName == "SelectedItem")
                {
                    // A null selection returns early and leaves the menu open, as on the main
                    // menu.
                    if (_connectedCustomMasterPageModel.SelectedItem == null)
                        return;

                    if (_connectedCustomMasterPageModel.SelectedItem.Command ==
                        _connectedCustomMasterPageModel.HomeCommand)
                    {
                        _connectedMasterDetail.Detail = _connectedNavigation;
                    }
                    else if (_connectedCustomMasterPageModel.SelectedItem.Command ==
                        _connectedCustomMasterPageModel.MobileDeviceSavedWiFiNetworksCommand)
                    {
                        // The same shared stack objects used by the main menu become this Detail.
                        _connectedMasterDetail.Detail = _mobileDeviceSavedWiFiNetworksNavigation;
                    }
                    else if (_connectedCustomMasterPageModel.SelectedItem.Command ==
                        _connectedCustomMasterPageModel.SettingsCommand)
                    {
                        _connectedMasterDetail.Detail = _settingsNavigation;
                    }
                    else if (_connectedCustomMasterPageModel.SelectedItem.Command ==
                        _connectedCustomMasterPageModel.AboutCommand)
                    {
                        _connectedMasterDetail.Detail = _aboutNavigation;
                    }
                    else if (_connectedCustomMasterPageModel.SelectedItem.Command ==
                        _connectedCustomMasterPageModel.BackToScanHomeCommand)
                    {
                        // DisconnectModule asks for confirmation, and on cancel the connected view
                        // stays.
                        await DisconnectModule();
                    }
                    else if (_connectedCustomMasterPageModel.SelectedItem.Command == _connectedCustomMasterPageModel.LogoutCommand)
                    {
                        await Logout();
                    }

                    _connectedMasterDetail.IsPresented = false;
                }
            };
            _connectedMasterDetail.Master = _connectedCustomMasterPage;
            _connectedMasterDetail.Detail = _connectedNavigation;
            _isConnected = true;
        }

        /// <summary>
        /// Closes the drawer, takes the top page model from the connected Detail stack and asks for
        /// confirmation. On confirm it disconnects BLE, pops the main container, blanks the
        /// connected container with placeholder pages, switches to "MainMasterDetail" and clears
        /// the flag. Unlike Logout, a BLE exception here is not caught, so the remaining steps do
        /// not run.
        /// </summary>
        public static async Task DisconnectModule()
        {
            _connectedMasterDetail.IsPresented = false;
            var currentNav = (FreshNavigationContainer)_connectedMasterDetail.Detail;
            var bpm = (BasePageModel)currentNav.CurrentPage.BindingContext;
            if (await bpm.CoreMethods.DisplayAlert(AppResources.DisconnectModule,
                AppResources.AreYouSureDisconnectModule, AppResources.Disconnect, AppResources.Cancel))
            {
                await DependencyService.Get<IBLEService>().Disconnect(false, false);

                await _mainMasterDetail.PopToRoot(false);
                _connectedMasterDetail.Master = new ContentPage
                { Title = "  " };
                _connectedMasterDetail.Detail = new ContentPage
                { Title = "  " };
                bpm.CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
                _isConnected = false;
            }
        }

        /// <summary>
        /// Tears down without asking the user. When connected, it pops the connected stack, blanks
        /// that container, pops the main one and switches root to it; otherwise it only pops and
        /// re-roots the main container. BLE disconnect and clearing the flag run in every case,
        /// including when the connected container is null.
        /// </summary>
        public static async Task DisconnectFromAndroidBackButtonCloseApplicationRequest()
        {
            if (_isConnected)
            {
                if (_connectedMasterDetail != null)
                {
                    _connectedMasterDetail.IsPresented = false;
                    await _connectedMasterDetail.PopToRoot(false);
                    // The page model is read before Detail is replaced, because the placeholder
                    // ContentPage would fail the navigation-container cast.
                    var currentNav = (FreshNavigationContainer)_connectedMasterDetail.Detail;
                    var bpm = (BasePageModel)currentNav.CurrentPage.BindingContext;
                    _connectedMasterDetail.Master = new ContentPage
                    { Title = "  " };
                    _connectedMasterDetail.Detail = new ContentPage
                    { Title = "  " };
                    if (_mainMasterDetail != null)
                        await _mainMasterDetail.PopToRoot(false);
                    bpm.CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
                }
            }
            else
            {
                if (_mainMasterDetail != null)
                {
                    _mainMasterDetail.IsPresented = false;
                    await _mainMasterDetail.PopToRoot(false);
                    var currentNav = (FreshNavigationContainer)_mainMasterDetail.Detail;
                    var bpm = (BasePageModel)currentNav.CurrentPage.BindingContext;
                    bpm.CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
                }
            }

            await DependencyService.Get<IBLEService>().Disconnect(false, false);

            _isConnected = false;
        }

        // Invoked when crash report sending is failed
        // for example no network.
        private static void FailedToSendErrorReportHandler(object sender, FailedToSendErrorReportEventArgs e)
        {
            AppCenterLog.Info(LogTag, "Failed to send error report");
            var report = e.Report;

            if (report.Exception != null)
            {
                AppCenterLog.Info(LogTag, report.Exception.ToString());
            }
            else if (report.AndroidDetails != null)
            {
                AppCenterLog.Info(LogTag, report.AndroidDetails.ThreadName);
            }

            if (e.Exception != null)
            {
                AppCenterLog.Info(LogTag, "There is an exception associated with the failure");
            }
        }

        // Every error report is processed.
        private bool ShouldProcess(ErrorReport report)
        {
            // Logged each time the SDK asks, before every report is accepted.
            AppCenterLog.Info(LogTag, "Determining whether to process error report");
            return true;
        }

        /// <summary>
        /// Gives AlwaysSend before returning true, so the confirmation the SDK waits for is already
        /// supplied and reports are sent without prompting the user.
        /// </summary>
        private bool ConfirmationHandler()
        {
            Crashes.NotifyUserConfirmation(UserConfirmation.AlwaysSend);
            return true;
        }
        #endregion Constructors
    }
}
