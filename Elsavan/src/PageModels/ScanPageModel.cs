/*
 * Drives the device scan screen. It lists saved module profiles, scans over Bluetooth for modules
 * and, once the user picks one, connects to it and works through the module's WiFi setup until it
 * can open the connected view. Bluetooth, cloud-setup and WiFi events arrive as MessagingCenter
 * subscriptions, and each handler moves the flow one step on while adding to Progress. After setup
 * completes, the module's WiFi status picks the path: if connected, its saved access points are
 * read and matched by index; if not, it scans for networks saved by this user and dealer and joins
 * one automatically, after a prompt, or through the WiFi selection page. A shared
 * CancellationTokenSource, the _cancelled flag and two one-shot timers limit the waiting, and the
 * cancel handler resets them before scanning again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

using FreshMvvm;

using Elsavan.Controls.Popups;
using Elsavan.Core;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Interfaces;
using Elsavan.Models;
using Elsavan.Utility;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Utility.SystemLog;

using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

using Rg.Plugins.Popup.Services;

using Xamarin.Essentials;
using Xamarin.Forms;

using Timer = System.Timers.Timer;
using PermissionStatus = Plugin.Permissions.Abstractions.PermissionStatus;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Passes itself as the data of the communication popup it pushes, and keeps the popup-facing
    /// values (Status, Progress, CommunicationTitleText, CancelButtonText, CancelTapCommand)
    /// current throughout the connect flow.
    /// </summary>
    public class ScanPageModel : BasePageModel, IMercuryCommunicationPage
    {
        #region Fields

        /// <summary>
        /// Saved WiFi networks. They are filtered to the current cloud user and license dealer
        /// number before being matched against what the module hears.
        /// </summary>
        private IDatabaseRepository<WiFiNetwork> _wifiNetworkDatabaseRepository;
        /// <summary>
        /// Saved modules, read only to copy a name and address onto each profile.
        /// </summary>
        private IDatabaseRepository<CalistoDevice> _calistoDevicesDatabaseRepository;
        /// <summary>
        /// Module profiles, loaded on each appearance and deleted from by RemoveProfile.
        /// </summary>
        private IDatabaseRepository<ModuleProfile> _moduleProfilesDatabaseRepository;

        /// <summary>
        /// Backing list of discovered modules, kept in descending signal strength by
        /// UpdateDeviceList. Items are added and cleared on the main thread.
        /// </summary>
        private ObservableCollection<CalistoDevice> _calistoDevices = new ObservableCollection<CalistoDevice>();
        private ObservableCollection<ModuleProfile> _existingProfiles = new ObservableCollection<ModuleProfile>();

        private IWiFiService _wiFiService;
        private IBLEService _bleService;

        private bool _isShowingSpinner;

        /// <summary>
        /// The module being connected. The flow stores its connected WiFi index here and hands it
        /// to the connected view.
        /// </summary>
        private CalistoDevice _selectedCalistoDeviceItem;
        private ModuleProfile _selectedExistingProfileItem;

        private bool _isRefreshing;
        /// <summary>
        /// When true, appearing leaves an existing module connection open; otherwise any connected
        /// module is disconnected.
        /// </summary>
        private bool _isSavingWiFi;
        private bool _isModuleProfileCountZeroOrNull;

        /// <summary>
        /// Milliseconds to wait for the saved access point at the connected index before
        /// ConnectTimer_Elapsed opens the connected view with a network built from fixed values.
        /// </summary>
        protected int _connectTimeout = 6000;
        /// <summary>
        /// Milliseconds allowed for a WiFi join. While that timer runs, 'not connected' status
        /// reports are ignored, and when it expires it cancels the shared token.
        /// </summary>
        protected int _moduleWiFiConnectionTimeout = 20000;

        private string _title;
        private string _loadingSpinnerText;

        /// <summary>
        /// True only while CancelTapExecuted runs. The saved-network scan loop and
        /// StartWiFiConnectionStatusDelay both check it.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Created for each 'not connected' status report. It is cancelled by a connected report,
        /// by the WiFi timer expiring or by the user cancelling, and it is null until the first
        /// such report, which is why the cancels use null checks.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private ILicenseClientService _licenseClientService;
        private ICloudService _cloudService;
        private Timer _connectTimer;
        /// <summary>
        /// True from the saved access point read request until the matching access point arrives or
        /// the connect timer fires.
        /// </summary>
        private bool _isAwaitingSavedWiFiReadResponse;
        private Timer _moduleWiFiConnectionTimer;
        /// <summary>
        /// Mirrors whether the WiFi join timer is pending, so OnConnectionStatusUpdate can drop
        /// 'not connected' reports during a join.
        /// </summary>
        private bool _moduleWiFiConnectionTimerIsRunning;

        /// <summary>
        /// Percent scale: AdjustProgress adds fractions multiplied by 100.
        /// </summary>
        private double _progress;
        private string _status;

        private bool _isScanning;
        private bool _isModuleWiFiConnected;
        private bool _isPullToRefreshing;

        private string _cancelButtonText;
        private string _communicationTitleText;

        private WiFiNetwork _titlePopupDecisionSelectedWiFiNetworkItem;
        private IUserSettings _userSettings;
        /// <summary>
        /// Access points heard during the saved-network scan, unique by BSSID. It stays null when
        /// none were heard.
        /// </summary>
        private List<WiFiNetwork> _wiFiNetworkScanResults;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Repositories and services come from the constructor's callers, while the WiFi and
        /// Bluetooth services are platform implementations resolved through DependencyService. Each
        /// command wraps an async method, so Execute returns before that method finishes.
        /// </summary>
        public ScanPageModel(IDatabaseRepository<ModuleProfile> moduleProfilesDatabaseRepository,
            IDatabaseRepository<CalistoDevice> calistoDevicesDatabaseRepository,
            IDatabaseRepository<WiFiNetwork> wifiNetworkDatabaseRepository,
            IUserSettings userSettings,
            ILicenseClientService licenseClientService,
            ICloudService cloudService)
        {
            _moduleProfilesDatabaseRepository = moduleProfilesDatabaseRepository;
            _calistoDevicesDatabaseRepository = calistoDevicesDatabaseRepository;
            _wifiNetworkDatabaseRepository = wifiNetworkDatabaseRepository;
            _userSettings = userSettings;
            _licenseClientService = licenseClientService;
            _cloudService = cloudService;

            _wiFiService = DependencyService.Get<IWiFiService>();
            _bleService = DependencyService.Get<IBLEService>();

            RefreshCommand = new Command(async () => await Refresh());
            CalistoDeviceSelectionChangedCommand = new Command(async () => await CalistoDeviceSelectionChanged());
            ScanCommand = new Command(async () => await Scan());
            PullCommand = new Command(async () => await OnPullRefresh());
            CancelTapCommand = new Command(async () => await CancelTapExecuted());
            RemoveProfileCommand = new Command<object>(async (obj) => await RemoveProfile(obj));
            BackCommand = new Command(async () => await Back());

            Title = AppResources.ScanForDevices;
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Each appearance subscribes to Bluetooth messages and drops any leftover module
        /// connection unless WiFi is being saved. It then resets both lists, creates a fresh
        /// connect timer and loads saved profiles on a worker thread, starting a scan at once when
        /// there are none.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            SubscribeToBLEMessages();

            var bleService = DependencyService.Get<IBLEService>();

            if (!_isSavingWiFi && bleService.IsModuleConnected)
            {
                // Leaves no module connected, so scanning and a new selection start from a
                // disconnected state.
                bleService.Disconnect(false, true);
            }

            if (CalistoDevices != null && CalistoDevices.Count > 0)
            {
                // Replaced rather than cleared, so the new empty collection is announced through
                // the property setter.
                CalistoDevices = new ObservableCollection<CalistoDevice>();
            }

            if (ModuleProfiles != null && ModuleProfiles.Count > 0)
            {
                ModuleProfiles = new ObservableCollection<ModuleProfile>();
            }

            // A new one-shot timer for each appearance. It is started only after the module
            // reports a WiFi connection.
            _connectTimer = new Timer(_connectTimeout){ AutoReset = false };
            _connectTimer.Elapsed += ConnectTimer_Elapsed;

            // Runs on a worker thread so the database reads don't hold up appearing.
            Task.Run(async () =>
            {
                var count = await ShowExistingModuleProfiles();

                // With no saved profiles there is nothing to pick, so scanning begins on its own.
                if (count <= 0)
                {
                    // On iOS the scan is started from the main thread; elsewhere it runs on this
                    // worker thread.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Device.BeginInvokeOnMainThread(async () => await Scan());
                    }
                    else
                    {
                        await Scan();
                    }
                }
            });
        }

        /// <summary>
        /// Drops the message subscriptions so this instance's handlers stop firing once the page is
        /// gone, and detaches the connect timer handler.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            UnsubscribeFromMessages();

            _connectTimer.Elapsed -= ConnectTimer_Elapsed;
        }

        /// <summary>
        /// The timer starts at once (Enabled = true) and fires a single time. The running flag set
        /// here holds off 'not connected' reports until the timer expires or is stopped.
        /// </summary>
        private void CreateCalistoModuleWiFiTimer()
        {
            _moduleWiFiConnectionTimer = new Timer(_moduleWiFiConnectionTimeout) { Enabled = true, AutoReset = false };
            _moduleWiFiConnectionTimerIsRunning = true;
            _moduleWiFiConnectionTimer.Elapsed += ModuleWiFiConnectionTimerElapsed;
        }

        /// <summary>
        /// On expiry it clears the running flag so the next 'not connected' report is handled,
        /// detaches itself and cancels the shared token. That ends the progress delay loop and any
        /// scan loop waiting on the token.
        /// </summary>
        private void ModuleWiFiConnectionTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _moduleWiFiConnectionTimerIsRunning = false;

            _moduleWiFiConnectionTimer.Enabled = false;
            _moduleWiFiConnectionTimer.Elapsed -= ModuleWiFiConnectionTimerElapsed;

            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Sets IsPullToRefreshing around Scan so the list's refresh indicator follows it.
        /// </summary>
        private async Task Refresh()
        {
            IsPullToRefreshing = true;
            await Scan();
            IsPullToRefreshing = false;
        }

        private async Task Back()
        {
            await CoreMethods.PopPageModel();
        }

        #region Messages
        /// <summary>
        /// Registers handlers for device discovery, Bluetooth state, module cloud setup completion
        /// and saved access point reads. The ConnectionStatus and ScanResponse subscriptions are
        /// added later, only when the connect flow needs them.
        /// </summary>
        private void SubscribeToBLEMessages()
        {
            MessagingCenter.Subscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI, (sender, arg) =>
            {
                UpdateDeviceList(arg);
            });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (sender, arg) =>
            {
                UpdateScanStatus(arg);
            });

            // MessagingCenter matches on this literal name, so it must equal the sender's string
            // exactly.
            MessagingCenter.Subscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete", (sender) =>
            {
                OnServiceSetupComplete();
            });

            MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse, (sender, arg) =>
            {
                OnSavedWiFiReadResponse(arg);
            });
        }

        /// <summary>
        /// Removes every subscription this class may hold except ScanResponse, which the scan loop
        /// and CancelTapExecuted remove themselves.
        /// </summary>
        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
            MessagingCenter.Unsubscribe<IBLEService, IDeviceInfo>(this, BLEConstants.BLE_DEVICE_DISCOVERED_RSSI);
            MessagingCenter.Unsubscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete");
            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);
            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse);
        }
        #endregion

        #region Scanning and Connecting
        /// <summary>
        /// iOS counts as granted without a check. On other platforms the status is checked and, if
        /// not granted, requested once; a refusal shows an alert that offers the app settings, logs
        /// the denial and returns false.
        /// </summary>
        private async Task<bool> CheckForLocationPermissionGranted()
        {
            var locationPermissionGranted = false;

            if (Device.RuntimePlatform == Device.iOS)
            {
                locationPermissionGranted = true;
            }
            else
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();

                if (status != PermissionStatus.Granted)
                {
                    if (await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>() != PermissionStatus.Granted)
                    {
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.Location, AppResources.PermissionDenied, AppResources.Settings,
                            () =>
                            {
                                CrossPermissions.Current.OpenAppSettings();
                            }, AppResources.OK));

                        DependencyService.Get<ISystemLog>().Info("PERMISSION DENIED! User has denied Location permission. EngineMainNoConnectionViewModel.OnConnectExecuted");
                    }
                    else
                    {
                        locationPermissionGranted = true;
                    }
                }
                else if (status == PermissionStatus.Granted)
                {
                    locationPermissionGranted = true;
                }
            }

            return locationPermissionGranted;
        }

        private bool IsBleEnabled()
        {
            return _bleService.IsBluetoothEnabled;
        }

        /// <summary>
        /// Android offers a button that opens the Bluetooth settings; iOS shows only an OK alert.
        /// Any other platform shows nothing, and Scan still returns without scanning.
        /// </summary>
        private async Task ShowBleSettingsRequirement()
        {
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, AppResources.BluetoothMustBeEnabled, AppResources.Settings,
                        () =>
                        {
                            var sysSetting = DependencyService.Get<ISystemSetting>();
                            sysSetting.NavToBlueToothSettings();
                        }, AppResources.Cancel));
                    break;
                case Device.iOS:
                    await PopupNavigation.Instance.PushAsync(new ModalAlertPage(AppResources.BluetoothRequired, AppResources.BluetoothMustBeEnabled, AppResources.OK, null, false));
                    break;
            }
        }

        /// <summary>
        /// Keeps CalistoDevices in descending RSSI order: a new device goes before the first entry
        /// with a weaker signal, or at the end. For example, a list of -40 and -70 with a new -55
        /// becomes -40, -55, -70. Each report gets a new Guid and no address check is made, so a
        /// device reported twice is listed twice.
        /// </summary>
        private void UpdateDeviceList(IDeviceInfo device)
        {
            // The display name is a fixed prefix plus the last three characters of the advertised
            // name, so a name ending in A7F gives the prefix followed by A7F. Names shorter than
            // three characters get the prefix alone, and a null name throws on Length.
            var friendlyName = device.Name.Length >= 3 ? "TortaTro CONNECT " + device.Name.Substring(device.Name.Length - 3, 3) : "TortaTro CONNECT";

            // The collection is bound to the UI, so it is changed on the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (CalistoDevices.Count > 0)
                {
                    var addedToList = false;

                    // Inserting inside the foreach is allowed here only because the loop breaks
                    // right after the insert.
                    foreach (var d in CalistoDevices)
                    {
                        if (device.RSSI > d.SignalStrength)
                        {
                            var index = CalistoDevices.IndexOf(d);

                            CalistoDevices.Insert(index, new CalistoDevice
                            {
                                Id = Guid.NewGuid(),
                                SerialNumber = device.Name,
                                Name = friendlyName,
                                Address = device.Address,
                                SignalStrength = device.RSSI
                            });

                            addedToList = true;
                            break;
                        }
                    }

                    if (!addedToList)
                    {
                        CalistoDevices.Add(new CalistoDevice
                        {
                            Id = Guid.NewGuid(),
                            SerialNumber = device.Name,
                            Name = friendlyName,
                            Address = device.Address,
                            SignalStrength = device.RSSI
                        });
                    }
                }
                else
                {
                    CalistoDevices.Add(new CalistoDevice
                    {
                        Id = Guid.NewGuid(),
                        SerialNumber = device.Name,
                        Name = friendlyName,
                        Address = device.Address,
                        SignalStrength = device.RSSI
                    });
                }
            });
        }

        /// <summary>
        /// Maps Bluetooth state strings to the refresh indicator and to connect progress, adding 20
        /// points per stage. CONNECTING resets to 0 and adds 20, CONNECTED adds 20 and
        /// SERVICES_DISCOVERED adds 20 more, while unknown strings change nothing.
        /// </summary>
        private void UpdateScanStatus(string bleStatus)
        {
            if (bleStatus == "INACTIVE" || bleStatus == "TIMEOUT")
            {
                IsRefreshing = false;
            }

            if (bleStatus == "SCANNING")
            {
                IsRefreshing = true;
            }

            switch (bleStatus)
            {
                case "INACTIVE":
                case "TIMEOUT":
                    IsRefreshing = false;
                    break;

                case "DISCONNECTED":
                    IsRefreshing = false;
                    break;

                case "CONNECTING":
                    Progress = 0.0;
                    AdjustProgress(0.2M);
                    break;

                case "CONNECTED":
                    // iOS resets here too, so the bar shows 40 after CONNECTED whatever state came
                    // before it.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Progress = 0.0;
                        AdjustProgress(0.2M);
                    }
                    Status = AppResources.Connected;
                    AdjustProgress(0.2M);
                    break;

                case "SERVICES_DISCOVERED":
                    Status = AppResources.ServicesDiscovered;
                    AdjustProgress(0.2M);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Aborts the connect attempt and returns to scanning. It drops every subscription, closes
        /// the popup and clears the selection, then resubscribes, disconnects the module and scans
        /// again.
        /// </summary>
        private async Task CancelTapExecuted()
        {
            // Stop the connect timer first so it cannot open the connected view after the user has
            // cancelled. The module WiFi timer is stopped too, so it cannot hold off the "not
            // connected" statuses of a later attempt or cancel that attempt's token.
            _connectTimer.Stop();
            _moduleWiFiConnectionTimer?.Stop();
            _moduleWiFiConnectionTimerIsRunning = false;

            // Checked by the saved-network scan loop and by StartWiFiConnectionStatusDelay, so
            // they stop during the cancel.
            _cancelled = true;

            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            UnsubscribeFromMessages();

            // ScanResponse is not covered by UnsubscribeFromMessages, so it is removed here.
            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ScanResponse);

            await this.PopPopupPageModel();

            // Cleared so the list no longer holds the cancelled module.
            SelectedCalistoDeviceItem = null;

            await Task.Delay(50); // to allow the popup rendering to complete

            SubscribeToBLEMessages();

            _cancelled = false;

            // Disconnect failures are ignored so the rescan below still runs.
            try
            {
                await DependencyService.Get<IBLEService>().Disconnect(false, false);
            }
            catch (Exception)
            {
            }
            
            await Scan();
        }

        /// <summary>
        /// Acts only on ModuleProfile arguments. After the user confirms, it deletes the profile by
        /// Id in the database, removes it from the bound list and updates the empty flag.
        /// </summary>
        private async Task RemoveProfile(object obj)
        {
            if(obj is ModuleProfile)
            {
                var profile = (ModuleProfile)obj;

                var deleteProfile = await CoreMethods.DisplayAlert(AppResources.DeleteProfile,
                    AppResources.AreYouSureYouWantToDeleteThisProfile + ": " + profile.ProfileName + "?",
                    AppResources.Delete, AppResources.Cancel);

                if (deleteProfile)
                {
                    await _moduleProfilesDatabaseRepository.DeleteItem(profile.Id);
                    ModuleProfiles.Remove(profile);

                    if (ModuleProfiles != null && ModuleProfiles.Count > 0)
                    {
                        IsModuleProfileCountZeroOrNull = false;
                    }
                    else
                    {
                        IsModuleProfileCountZeroOrNull = true;
                    }
                }
            }
        }

        /// <summary>
        /// Loads all profiles and copies the name and address from the saved module whose Id equals
        /// each profile's CalistoDeviceId; profiles with no match keep their own values. Returns
        /// the profile count, or 0 when there are none, which ViewIsAppearing uses to decide
        /// whether to scan at once.
        /// </summary>
        private async Task<int> ShowExistingModuleProfiles()
        {
            var profiles = await _moduleProfilesDatabaseRepository.GetItems();
            var savedModules = await _calistoDevicesDatabaseRepository.GetItems();

            foreach (var profile in profiles)
            {
                var device = savedModules.FirstOrDefault(t => t.Id == profile.CalistoDeviceId);

                if (device != null)
                {
                    profile.CalistoDeviceName = device.Name;
                    profile.CalistoDeviceAddress = device.Address;
                }
            }

            // Set from the ViewIsAppearing worker thread.
            ModuleProfiles = new ObservableCollection<ModuleProfile>(profiles);

            if (profiles != null && profiles.Count > 0)
            {
                IsModuleProfileCountZeroOrNull = false;
                return profiles.Count;
            }
            else
            {
                IsModuleProfileCountZeroOrNull = true;
                return 0;
            }
        }

        /// <summary>
        /// Null selections are ignored. Otherwise it shows the communication popup, builds a new
        /// cancel command, resets the WiFi-connected flag and asks Bluetooth to connect to the
        /// module's address.
        /// </summary>
        private async Task CalistoDeviceSelectionChanged()
        {
            if (_selectedCalistoDeviceItem != null)
            {
                CommunicationTitleText = AppResources.Searching;

                await this.PushPopupPageModel<CommunicationPageModel>(this);

                CancelTapCommand = new Command(async () => await CancelTapExecuted());
                CancelButtonText = AppResources.Cancel;

                _isModuleWiFiConnected = false;

                // Connection progress then arrives as BLE_STATE_CHANGED messages handled by
                // UpdateScanStatus, followed by the cloud setup message.
                DependencyService.Get<IBLEService>().ConnectToDevice(SelectedCalistoDeviceItem.Address);
            }
        }

        /// <summary>
        /// Runs when module cloud setup completes. It adds 20 progress points and asks the module
        /// for its WiFi connection status.
        /// </summary>
        private void OnServiceSetupComplete()
        {
            Status = AppResources.BluetoothConfigured;
            AdjustProgress(0.2M);

            DependencyService.Get<ISystemLog>()
                .Info("ScanPageModel.OnServiceSetupComplete: Bluetooth Configured. Checking WiFi Connection State...");

            // Subscribed before the read request so that an immediate reply finds the handler in
            // place.
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus, async (sender, arg) =>
            {
                await OnConnectionStatusUpdate(arg);
            });

            _wiFiService.ReadConnectionStatus();
        }

        /// <summary>
        /// Handles a module WiFi status report: Item1 tells whether the module is on WiFi and Item2
        /// is the index of the access point it joined. It is reached both after cloud setup and
        /// during a join started by ConnectToNetwork.
        /// </summary>
        private async Task OnConnectionStatusUpdate(Tuple<bool, int> arg)
        {
            // During a pending join, 'not connected' reports are expected and dropped. The
            // subscription stays, so a later connected report or a report after the timeout still
            // gets through.
            if (!arg.Item1 && _moduleWiFiConnectionTimerIsRunning)
                return;

            if (arg.Item1)
            {
                // Unsubscribed first so repeated reports don't run this branch again.
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);

                // Ends the progress delay loop of a join, if one is running.
                _cancellationTokenSource?.Cancel();

                if (_moduleWiFiConnectionTimer != null)
                {
                    _moduleWiFiConnectionTimer.Stop();
                    _moduleWiFiConnectionTimer.Elapsed -= ModuleWiFiConnectionTimerElapsed;
                }

                Status = AppResources.WiFiConnected;
                AdjustProgress(0.2M);

                DependencyService.Get<ISystemLog>()
                    .Info($"ScanPageModel.OnConnectionStatusUpdate: Module WiFi Connected to index [{arg.Item2}]. Reading saved Access Points from module...");

                _isModuleWiFiConnected = true;

                // Stored so that OnSavedWiFiReadResponse can pick the saved access point with this
                // index.
                _selectedCalistoDeviceItem.ConnectedWiFiIndex = arg.Item2;

                await Task.Delay(250);

                // The flag is set before the timer starts so that an expiry sees it. If no
                // matching access point arrives within _connectTimeout, ConnectTimer_Elapsed opens
                // the connected view anyway.
                _isAwaitingSavedWiFiReadResponse = true;
                _connectTimer.Start();

                _wiFiService.ReadAccessPoints();
            }
            else
            {
                // Unsubscribed here as well; ConnectToNetwork subscribes again if it starts a
                // join.
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);

                var savedWiFiNetworks = await _wifiNetworkDatabaseRepository.GetItems();
                // Only networks saved by this cloud user under the current license dealer number
                // are candidates.
                savedWiFiNetworks = savedWiFiNetworks.Where(t => t.UserId == _cloudService.UserId && t.DealerNumber == _licenseClientService.License.DealerNumber).ToList();
                var savedWiFiNetworksAvailable = savedWiFiNetworks != null && savedWiFiNetworks.Count > 0;

                // A fresh token for this attempt, so cancellations from earlier attempts don't
                // carry over.
                _cancellationTokenSource = new CancellationTokenSource();

                if (savedWiFiNetworksAvailable)
                {
                    Status = AppResources.ScanningWiFi;
                    AdjustProgress(0.2M);

                    DependencyService.Get<ISystemLog>()
                        .Info("ScanPageModel.OnConnectionStatusUpdate: Module WiFi Not Connected. Saved network configurations available. Scanning for matching Access Points from module...");

                    // Results of an earlier attempt are dropped, so only networks in range now match.
                    _wiFiNetworkScanResults = null;

                    // Each access point the module reports is collected by OnWiFiScanResponse.
                    MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ScanResponse, (sender, accessPoint) =>
                    {
                        OnWiFiScanResponse(accessPoint);
                    });

                    // Up to three control point scans two seconds apart, about six seconds in all,
                    // ending early on cancel.
                    var totalWiFiNetworkScansToPerform = 3;
                    var totalWiFiNetworkScansPerformed = 0;

                    try
                    {
                        while (!_cancelled && !_cancellationTokenSource.IsCancellationRequested && totalWiFiNetworkScansPerformed < totalWiFiNetworkScansToPerform)
                        {
                            _wiFiService.StartControlPointScan();

                            // Cancelling the token throws TaskCanceledException here, which is
                            // caught below, so the loop ends at once.
                            await Task.Delay(2000, _cancellationTokenSource.Token);

                            totalWiFiNetworkScansPerformed++;
                        }
                    }
                    catch (TaskCanceledException ex)
                    {
                        DependencyService.Get<ISystemLog>()
                            .Info($"ScanPageModel.OnConnectionStatusUpdate() WiFi Not Connected, Scanning for saved network matches - TaskCanceledException: {ex}");
                    }
                    catch (Exception ex)
                    {
                        DependencyService.Get<ISystemLog>()
                            .Error($"ScanPageModel.OnConnectionStatusUpdate() WiFi Not Connected, Scanning for saved network matches - Exception: {ex}");
                    }

                    // Unsubscribed so late responses can't change the results being matched.
                    MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ScanResponse);

                    if (_wiFiNetworkScanResults != null)
                    {
                        // Saved networks whose BSSID was heard, lowest PriorityIndex first, and
                        // the first of them is tried. For example, if A (priority 2) and B
                        // (priority 0) are both heard, B is chosen.
                        var matchingSavedWiFiNetworks = savedWiFiNetworks.Where(x => _wiFiNetworkScanResults.Any(t => x.BSSID == t.BSSID)).OrderBy(x => x.PriorityIndex).ToList();

                        if (matchingSavedWiFiNetworks != null && matchingSavedWiFiNetworks.Count > 0)
                        {
                            var matchingNetwork = matchingSavedWiFiNetworks[0];

                            // With auto-connect on, the join starts at once. Otherwise the user is
                            // asked, and declining opens the WiFi selection page.
                            if (_userSettings.AutoConnectWiFiNetwork == OnOffToggle.On && !_cancellationTokenSource.IsCancellationRequested)
                            {
                                Status = AppResources.ConnectingToSavedNetwork;
                                await ConnectToNetwork(matchingNetwork);
                            }
                            else
                            {
                                Status = AppResources.SavedNetworkFound;

                                // The alert is shown from the main thread. This handler returns
                                // without waiting for the user's answer.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    var messageString = AppResources.WouldYouLikeToConnectTo;
                                    // The resource text carries a {NETWORK} token that is replaced
                                    // by the SSID.
                                    messageString = messageString.Replace("{NETWORK}", matchingNetwork.Ssid);
                                    var connect = await CoreMethods.DisplayAlert(AppResources.AutoConnect, messageString, AppResources.Connect, AppResources.ChooseNetwork);

                                    // The token is checked again after the alert, since the user
                                    // may cancel while it is open.
                                    if (connect && !_cancellationTokenSource.IsCancellationRequested)
                                    {
                                        await ConnectToNetwork(matchingNetwork);
                                    }
                                    else if (!_cancellationTokenSource.IsCancellationRequested)
                                    {
                                        await ShowSelectCalistoModuleWiFiPage();
                                    }
                                });
                            }
                        }
                        else if (!_cancellationTokenSource.IsCancellationRequested)
                        {
                            Status = AppResources.NoSavedNetworksAvailable;
                            AdjustProgress(0.2M);

                            DependencyService.Get<ISystemLog>()
                                .Info("ScanPageModel.OnConnectionStatusUpdate: Module WiFi Not Connected. No saved network configurations. Sending user to WiFi selection screen...");

                            await ShowSelectCalistoModuleWiFiPage();
                        }
                    }
                    else if (!_cancellationTokenSource.IsCancellationRequested)
                    {
                        Status = AppResources.NoSavedNetworksAvailable;
                        await ShowSelectCalistoModuleWiFiPage();
                    }
                }
                else if (!_cancellationTokenSource.IsCancellationRequested)
                {
                    await ShowSelectCalistoModuleWiFiPage();
                }
            }
        }

        /// <summary>
        /// Closes the communication popup and pushes the WiFi selection page with an empty network
        /// list and the selected module. Status and the flag are set right after the push is
        /// queued.
        /// </summary>
        private async Task ShowSelectCalistoModuleWiFiPage()
        {
            await this.PopPopupPageModel();

            Device.BeginInvokeOnMainThread(async () =>
            {
                var navigationArgs = new TitlePopupDecisionOptions
                {
                    AvailableWiFiNetworks = new List<WiFiNetwork>(),
                    SelectedCalistoDevice = _selectedCalistoDeviceItem
                };

                await CoreMethods.PushPageModel<SelectCalistoModuleWiFiPageModel>(navigationArgs, false, true);
            });

            Status = AppResources.ScanForWiFiConnections;
            _isModuleWiFiConnected = false;
        }

        /// <summary>
        /// Writes the chosen network to the module as an auto-connect access point and watches the
        /// status replies. Secured networks take their password from SecureStorage, keyed by BSSID.
        /// Progress restarts from 0, and the 20-second join timer holds off 'not connected' replies
        /// while the join runs.
        /// </summary>
        private async Task ConnectToNetwork(WiFiNetwork matchingNetwork)
        {
            var networkPassword = string.Empty;
            var requiresManualConnect = matchingNetwork.IsHidden;

            if (matchingNetwork.Security != Core.Models.Bluetooth.WiFi.WiFiSecurity.Open)
            {
                try
                {
                    // SecureStorage returns null when nothing is stored under this BSSID; the
                    // access point is then sent with that null passphrase.
                    networkPassword = await SecureStorage.GetAsync(matchingNetwork.BSSID);
                }
                catch (Exception)
                {
                    //Possible that device doesn't support secure storage on device.
                }
            }

            // Written to index 0 on the module; the hidden-network path below connects to that
            // same index.
            var newAccessPoint = new AccessPoint
            {
                SSID = matchingNetwork.Ssid,
                BSSID = matchingNetwork.BSSID,
                Passphrase = networkPassword,
                Index = 0,
                SignalStrength = (short)matchingNetwork.SignalStrength,
                Security = matchingNetwork.Security,
                AutoConnect = true,
                IsHidden = matchingNetwork.IsHidden
            };

            _wiFiService.SaveAccessPoint(newAccessPoint);

            Progress = 0.0;
            AdjustProgress(0.0M);
            Status = AppResources.ConnectingWiFi;
            CommunicationTitleText = AppResources.Connecting;

            // The timer starts before the subscription so that the first 'not connected' reply is
            // already suppressed.
            CreateCalistoModuleWiFiTimer();

            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus, async (sender, arg) =>
            {
                await OnConnectionStatusUpdate(arg);
            });

            _wiFiService.ReadConnectionStatus();

            // Both branches run the same progress loop under the shared token; only hidden
            // networks get an explicit connect request first.
            if (!requiresManualConnect)
            {
                // Task.Run with an already cancelled token never starts the task.
                Task.Run(async () =>
                {
                    await StartWiFiConnectionStatusDelay();
                }, _cancellationTokenSource.Token);
            }
            else
            {
                _wiFiService.ConnectControlPoint(0);

                Task.Run(async () =>
                {
                    await StartWiFiConnectionStatusDelay();
                }, _cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Collects access points across the repeated scans and drops repeats by BSSID, so three
        /// scans that hear one network give one entry. The list is created lazily, so it stays null
        /// when nothing is heard.
        /// </summary>
        private void OnWiFiScanResponse(AccessPoint ap)
        {
            if (_wiFiNetworkScanResults == null)
            {
                _wiFiNetworkScanResults = new List<WiFiNetwork>();
            }

            if (_wiFiNetworkScanResults.Any(t => ap.BSSID == t.BSSID))
                return;

            _wiFiNetworkScanResults.Add(new WiFiNetwork(ap));
        }

        /// <summary>
        /// Moves progress on while a join is pending: 20 one-second steps of 5 points each add 100
        /// points over about 20 seconds, the length of the join timer. It stops when _cancelled is
        /// seen or the token is cancelled; the token case throws TaskCanceledException out of the
        /// Task.Run task.
        /// </summary>
        private async Task StartWiFiConnectionStatusDelay()
        {
            var delayInMilliseconds = 1000;
            var progressIncrementer = 0.05M;

            for (var i = 0; i < 20; i++)
            {
                AdjustProgress(progressIncrementer);

                if (_cancelled)
                {
                    return;
                }

                await Task.Delay(delayInMilliseconds, _cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Called for each saved access point the module reports, and only the one whose Index
        /// equals the connected index is used. It stops and detaches the connect timer, then
        /// replaces the root navigation with the connected view for this module and network.
        /// </summary>
        private void OnSavedWiFiReadResponse(AccessPoint ap)
        {
            DependencyService.Get<ISystemLog>().Info($"ScanPageModel.OnSavedWiFiReadResponse: Connected Index [{_selectedCalistoDeviceItem.ConnectedWiFiIndex}], saved AP Index [{ap.Index}].");

            if (_selectedCalistoDeviceItem.ConnectedWiFiIndex == ap.Index)
            {
                _isAwaitingSavedWiFiReadResponse = false;
                _connectTimer.Stop();
                _connectTimer.Elapsed -= ConnectTimer_Elapsed;

                var wifiNetwork = new WiFiNetwork(ap);

                var data = new Tuple<CalistoDevice, WiFiNetwork>(_selectedCalistoDeviceItem, wifiNetwork);

                // The popup is closed before the root navigation is replaced, and both run on the
                // main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopPopupPageModel();

                    App.PopulateConnectedModulePage(data);

                    CoreMethods.SwitchOutRootNavigation("ConnectedMasterDetail");
                });
            }
        }

        /// <summary>
        /// Adds a fraction as percentage points on the main thread, so 0.2 adds 20. No clamp is
        /// applied, so the total can pass 100.
        /// </summary>
        public void AdjustProgress(decimal value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Progress += (double)(value * 100);
            });
        }

        /// <summary>
        /// Needs Bluetooth on, or it shows the settings prompt and returns, and location
        /// permission, or it returns after the denial popup. It then empties the device list on the
        /// main thread and starts the Bluetooth scan; results arrive as discovery messages.
        /// </summary>
        public async Task Scan()
        {
            LoadingSpinnerText = AppResources.Scanning.ToUpper();

            if (!IsBleEnabled())
            {
                await ShowBleSettingsRequirement();
                return;
            }

            if (await CheckForLocationPermissionGranted())
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_calistoDevices != null && _calistoDevices.Count > 0)
                    {
                        CalistoDevices.Clear();
                    }
                });

                await DependencyService.Get<IBLEService>().StartScanning();
            }
        }

        private async Task OnPullRefresh()
        {
            await Scan();
        }

        /// <summary>
        /// Fallback when no saved access point at the connected index came back in time: it opens
        /// the connected view with a network built from the fixed values below. The handler
        /// detaches itself, so it runs at most once for each timer created in ViewIsAppearing.
        /// </summary>
        private void ConnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _connectTimer.Elapsed -= ConnectTimer_Elapsed;

            if (_isAwaitingSavedWiFiReadResponse)
            {
                var ap = new AccessPoint
                {
                    AutoConnect = true,
                    BSSID = "00:00:00:00:00:00",
                    Passphrase = "blah",
                    Security = Core.Models.Bluetooth.WiFi.WiFiSecurity.WPA_WPA2_PSK,
                    SSID = "Unknown",
                    Index = 0
                };

                var wifiNetwork = new WiFiNetwork(ap);

                var data = new Tuple<CalistoDevice, WiFiNetwork>(_selectedCalistoDeviceItem, wifiNetwork);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopPopupPageModel();

                    App.PopulateConnectedModulePage(data);

                    CoreMethods.SwitchOutRootNavigation("ConnectedMasterDetail");
                });
            }

            // Cleared whether or not the fallback ran.
            _isAwaitingSavedWiFiReadResponse = false;
        }

        #endregion Scanning and Connecting

        #endregion Methods

        #region Properties

        public bool IsPullToRefreshing
        {
            get
            {
                return _isPullToRefreshing;
            }
            set
            {
                _isPullToRefreshing = value;
                RaisePropertyChanged();
            }
        }

        public WiFiNetwork TitlePopupDecisionSelectedWiFiNetworkItem
        {
            get
            {
                return _titlePopupDecisionSelectedWiFiNetworkItem;
            }
            set
            {
                _titlePopupDecisionSelectedWiFiNetworkItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when no profiles are saved; set by ShowExistingModuleProfiles and RemoveProfile.
        /// </summary>
        public bool IsModuleProfileCountZeroOrNull
        {
            get
            {
                return _isModuleProfileCountZeroOrNull;
            }
            set
            {
                _isModuleProfileCountZeroOrNull = value;
                RaisePropertyChanged();
            }
        }

        public string LoadingSpinnerText
        {
            get
            {
                return _loadingSpinnerText;
            }
            set
            {
                _loadingSpinnerText = value;
                RaisePropertyChanged(nameof(LoadingSpinnerText));
            }
        }

        public bool IsShowingSpinner
        {
            get
            {
                return _isShowingSpinner;
            }
            set
            {
                _isShowingSpinner = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting replaces the whole collection and raises a change, which ViewIsAppearing and
        /// ShowExistingModuleProfiles use instead of clearing it.
        /// </summary>
        public ObservableCollection<ModuleProfile> ModuleProfiles
        {
            get
            {
                return _existingProfiles;
            }
            set
            {
                _existingProfiles = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Bound device list: UpdateDeviceList and Scan change its items on the main thread, and
        /// ViewIsAppearing replaces it.
        /// </summary>
        public ObservableCollection<CalistoDevice> CalistoDevices
        {
            get
            {
                return _calistoDevices;
            }
            set
            {
                _calistoDevices = value;
                RaisePropertyChanged();
            }
        }

        public ModuleProfile SelectedExistingProfileItem
        {
            get
            {
                return _selectedExistingProfileItem;
            }
            set
            {
                _selectedExistingProfileItem = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Setting this does not start a connect on its own; CalistoDeviceSelectionChangedCommand
        /// does that.
        /// </summary>
        public CalistoDevice SelectedCalistoDeviceItem
        {
            get
            {
                return _selectedCalistoDeviceItem;
            }
            set
            {
                _selectedCalistoDeviceItem = value;
                RaisePropertyChanged();
            }
        }

        public bool IsRefreshing
        {
            get
            {
                return _isRefreshing;
            }
            set
            {
                _isRefreshing = value;
                RaisePropertyChanged();
            }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value really changes, so setting the same status
        /// again causes no UI update.
        /// </summary>
        public string Status
        {
            get
            {
                return _status;
            }
            set
            {
                if (Status != value)
                {
                    _status = value;
                    RaisePropertyChanged();
                }
            }
        }

        public string CommunicationTitleText
        {
            get
            {
                return _communicationTitleText;
            }
            set
            {
                _communicationTitleText = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Raises PropertyChanged only when the value changes.
        /// </summary>
        public bool IsScanning
        {
            get
            {
                return _isScanning;
            }
            set
            {
                if (_isScanning != value)
                {
                    _isScanning = value;
                    RaisePropertyChanged();
                }
            }
        }

        public ICommand RefreshCommand { get; private set; }

        public ICommand BackCommand { get; private set; }

        public ICommand RemoveProfileCommand { get; private set; }

        public ICommand CalistoDeviceSelectionChangedCommand { get; private set; }

        public ICommand ScanCommand { get; private set; }

        /// <summary>
        /// Unlike the other commands it has a public setter, and CalistoDeviceSelectionChanged
        /// assigns a new instance each time a module is chosen.
        /// </summary>
        public ICommand CancelTapCommand { get; set; }

        public ICommand PullCommand { get; private set; }

        public ICommand TitlePopupDecisionListCancelCommand { get; private set; }

        public ICommand TitlePopupDecisionListConfirmationCommand { get; private set; }

        public string CancelButtonText
        {
            get
            {
                return _cancelButtonText;
            }
            set
            {
                if (CancelButtonText != value)
                {
                    _cancelButtonText = value;
                    RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Percentage value, assigned directly to reset it and added to through AdjustProgress,
        /// with no bounds applied.
        /// </summary>
        public double Progress
        {
            get
            {
                return _progress;
            }

            set
            {
                _progress = value;
                RaisePropertyChanged();
            }
        }
        #endregion
    }
}
