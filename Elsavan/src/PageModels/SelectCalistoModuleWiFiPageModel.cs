/*
 * Lists the Wi-Fi networks a module can see and hands the chosen network's credentials to the
 * module. Refresh runs a scan of three requests two seconds apart. AccessPoint replies arrive
 * through MessagingCenter and are added to WiFiNetworks once per BSSID. A finished scan may also
 * offer a saved network. Choosing a row opens a password or manual-entry popup, and its commands
 * call Connect or ConnectManually. These save an AccessPoint to the Wi-Fi service, start a timeout
 * timer, subscribe to connection status and animate a progress popup. OnConnectionStatusUpdate
 * then stores the network on success, or shows an error and rescans on failure.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Interfaces;
using Elsavan.Models;
using Elsavan.Utility;
using Elsavan.Utility.Globalization.Resx;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Elsavan.Utility.SystemLog;
using Xamarin.Essentials;
using Xamarin.Forms;
using Timer = System.Timers.Timer;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Passes itself as init data to the CommunicationPageModel popup during a connect. Before
    /// pushing that popup it sets Progress, Status, CommunicationTitleText and CancelTapCommand.
    /// </summary>
    public class SelectCalistoModuleWiFiPageModel : BasePageModel, IMercuryCommunicationPage
    {
        #region Private Properties

        private IWiFiService _wiFiService;
        private CalistoDevice _calistoDevice;
        private string _calistoDeviceName;
        private string _calistoDeviceSerialNumber;
        private string _ssid;
        private string _password;
        private WiFiNetwork _wifiNetwork;
        private ObservableCollection<WiFiNetwork> _wifiNetworks;
        private WiFiNetwork _selectedWiFiNetwork;
        private bool _showWiFiPasswordPrompt;
        /// <summary>
        /// Set by CancelTap for about 50 ms while the popup closes. The scan loop, Connect and the
        /// progress loop check it to stop early.
        /// </summary>
        private bool _cancelled;
        /// <summary>
        /// Replaced at the start of every scan. The same source gates the scan delays, the connect
        /// tasks and the progress loop. It is cancelled by CancelTap, by the connection timeout and
        /// by a successful connect.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private IDatabaseRepository<WiFiNetwork> _wifiNetworkDatabaseRepository;
        private ILicenseClientService _licenseClientService;
        private ICloudService _cloudService;
        /// <summary>
        /// Copied from Init. When true, a scan that finishes normally with results may offer a
        /// matching saved network.
        /// </summary>
        private bool _checkForSavedMobileDeviceWiFiMatch;
        private IUserSettings _userSettings;
        private bool _isBluetoothModuleConnected;
        private string _isBluetoothModuleConnectedText;
        private IBLEService _bleService;
        /// <summary>
        /// True only while an auto-connect to a saved network runs. A success then skips rewriting
        /// SecureStorage and the database row. Connect sets it back to false.
        /// </summary>
        private bool _isConnectingToExistingNetwork = false;
        private Timer _moduleWiFiConnectionTimer;
        /// <summary>
        /// While true, failed status reports are ignored, so the module gets the whole timeout to
        /// join the network. It is cleared when the timer elapses or the user cancels.
        /// </summary>
        private bool _moduleWiFiConnectionTimerIsRunning;
        private bool _isPullToRefreshing;
        private bool _refreshInProgress;
        private double _progress;
        private string _status;
        private string _communicationTitleText;
        private bool _isScanning;
        private string _cancelButtonText;
        
        #endregion

        #region Public Properties

        public ICommand ConnectManuallyCommand { get; private set; }

        /// <summary>
        /// Has a public setter because each connect attempt replaces it before pushing the progress
        /// popup.
        /// </summary>
        public ICommand CancelTapCommand { get; set; }

        public ICommand CancelConnectCommand { get; private set; }

        public ICommand ConnectCommand { get; private set; }

        public ICommand WiFiNetworkSelectionChangedCommand { get; private set; }

        public ICommand BackCommand { get; private set; }

        public ICommand ExitCommand { get; private set; }

        public ICommand RefreshCommand { get; private set; }

        /// <summary>
        /// Milliseconds before a connect attempt stops waiting. 20000 gives 20 s, the same span as
        /// the 20 one-second steps of StartWiFiConnectionStatusDelay.
        /// </summary>
        protected int _moduleWiFiConnectionTimeout = 20000;
        #endregion

        /// <summary>
        /// The repository, cloud, license and settings services come from the caller. The Wi-Fi and
        /// BLE services are resolved from DependencyService. The connected flag is read once here
        /// and later kept current by BLE state messages while the page is visible.
        /// </summary>
        public SelectCalistoModuleWiFiPageModel(
            IDatabaseRepository<WiFiNetwork> wifiNetworkDatabaseRepository, 
            ILicenseClientService licenseClientService, 
            ICloudService cloudService,
            IUserSettings userSettings)
        {
            _wifiNetworkDatabaseRepository = wifiNetworkDatabaseRepository;
            _licenseClientService = licenseClientService;
            _cloudService = cloudService;
            _userSettings = userSettings;
            
            _wiFiService = DependencyService.Get<IWiFiService>();
            _bleService = DependencyService.Get<IBLEService>();

            if (_bleService.IsModuleConnected)
            {
                IsBluetoothModuleConnected = true;
            }
            else
            {
                IsBluetoothModuleConnected = false;
            }

            CancelButtonText = AppResources.Cancel;

            WiFiNetworkSelectionChangedCommand = new Command(async () => await WiFiNetworkSelectionChanged());

            BackCommand = new Command(async () => await Back());
            ExitCommand = new Command(async () => await Exit());

            CancelTapCommand = new Command(async () => await CancelTap());
            CancelConnectCommand = new Command(async () => await CancelConnect());
            // Both commands receive the popup's string argument. For ConnectCommand it is the
            // password. For ConnectManuallyCommand it is the name and password joined by a
            // separator.
            ConnectCommand = new Command<object>(async password => await Connect(password));
            ConnectManuallyCommand = new Command<object>(async obj => await ConnectManually(obj));
            RefreshCommand = new Command(Refresh);
        }

        /// <summary>
        /// Returns with no device and no network list set when the init data is anything other than
        /// TitlePopupDecisionOptions.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData == null || !(initData is TitlePopupDecisionOptions))
            {
                return;
            }

            TitlePopupDecisionOptions calistoDeviceData = (TitlePopupDecisionOptions)initData;

            if (calistoDeviceData.SelectedCalistoDevice != null)
            {
                _calistoDevice = calistoDeviceData.SelectedCalistoDevice;
                CalistoDeviceName = _calistoDevice.Name;
                CalistoDeviceSerialNumber = _calistoDevice.SerialNumber;
            }

            _checkForSavedMobileDeviceWiFiMatch = calistoDeviceData.CheckForSavedMobileDeviceWiFiMatch;

            // Seeds the list with networks the caller already found. The scan started on appearing
            // clears a non-empty list before adding its own replies.
            WiFiNetworks = new ObservableCollection<WiFiNetwork>(calistoDeviceData.AvailableWiFiNetworks);
        }

        /// <summary>
        /// Every appearance starts a refresh and subscribes to BLE state. ViewIsDisappearing
        /// removes the scan and BLE subscriptions.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            Refresh();

            MessagingCenter.Subscribe<IBLEService, string>
                (this, BLEConstants.BLE_STATE_CHANGED, (bleService, arg) =>
                {
                    OnBleStateChanged(arg);
                });
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>
                (this, WiFiMessaging.ScanResponse);

            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
        }

        #region Public Properties

        /// <summary>
        /// Setting the flag also sets the matching Connected or NotConnected text, so both bindings
        /// stay in step.
        /// </summary>
        public bool IsBluetoothModuleConnected
        {
            get
            {
                return _isBluetoothModuleConnected;
            }
            set
            {
                _isBluetoothModuleConnected = value;

                if (value == true)
                {
                    IsBluetoothModuleConnectedText = AppResources.Connected;
                }
                else
                {
                    IsBluetoothModuleConnectedText = AppResources.NotConnected;
                }
                
                RaisePropertyChanged(nameof(IsBluetoothModuleConnected));
            }
        }

        public string IsBluetoothModuleConnectedText
        {
            get { return _isBluetoothModuleConnectedText; }
            set
            {
                _isBluetoothModuleConnectedText = value;
                RaisePropertyChanged(nameof(IsBluetoothModuleConnectedText));
            }
        }

        public string Ssid
        {
            get
            {
                return _ssid;
            }
            set
            {
                _ssid = value;
                RaisePropertyChanged(nameof(Ssid));
            }
        }

        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        public bool ShowWiFiPasswordPrompt
        {
            get
            {
                return _showWiFiPasswordPrompt;
            }
            set
            {
                _showWiFiPasswordPrompt = value;
                RaisePropertyChanged(nameof(ShowWiFiPasswordPrompt));
            }
        }

        /// <summary>
        /// Setting it also sets Ssid. The "*hidden*" placeholder becomes empty so the user types
        /// the name, and null clears Ssid. Code that writes _selectedWiFiNetwork directly skips
        /// both this and the change notification.
        /// </summary>
        public WiFiNetwork SelectedWiFiNetwork
        {
            get
            {
                return _selectedWiFiNetwork;
            }
            set
            {
                _selectedWiFiNetwork = value;

                if (_selectedWiFiNetwork != null)
                {
                    Ssid = _selectedWiFiNetwork.Ssid == "*hidden*" ? "" : _selectedWiFiNetwork.Ssid;
                }
                else
                {
                    Ssid = string.Empty;
                }

                RaisePropertyChanged(nameof(SelectedWiFiNetwork));
            }
        }

        public ObservableCollection<WiFiNetwork> WiFiNetworks
        {
            get
            {
                return _wifiNetworks;
            }
            set
            {
                _wifiNetworks = value;
                RaisePropertyChanged(nameof(WiFiNetworks));
            }
        }

        public string CalistoDeviceName
        {
            get
            {
                return _calistoDeviceName;
            }
            set
            {
                _calistoDeviceName = value;
                RaisePropertyChanged(nameof(CalistoDeviceName));
            }
        }

        public string CalistoDeviceSerialNumber
        {
            get
            {
                return _calistoDeviceSerialNumber;
            }
            set
            {
                _calistoDeviceSerialNumber = value;
                RaisePropertyChanged(nameof(CalistoDeviceSerialNumber));
            }
        }
        
        public double Progress
        {
            get { return _progress; }
            set
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        /// <summary>
        /// Raises a change only when the text differs from the current one.
        /// </summary>
        public string Status
        {
            get { return _status; }
            set
            {
                if (Status != value)
                {
                    _status = value;
                    RaisePropertyChanged(nameof(Status));
                }
            }
        }

        public string CommunicationTitleText
        {
            get { return _communicationTitleText; }
            set
            {
                _communicationTitleText = value;
                RaisePropertyChanged(nameof(CommunicationTitleText));
            }
        }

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
                    RaisePropertyChanged(nameof(IsScanning));
                }
            }
        }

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
                    RaisePropertyChanged(nameof(CancelButtonText));
                }
            }
        }

        public bool IsPullToRefreshing
        {
            get { return _isPullToRefreshing; }
            set
            {
                _isPullToRefreshing = value;
                RaisePropertyChanged(nameof(IsPullToRefreshing));
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// Creates a one-shot timer for _moduleWiFiConnectionTimeout ms. Enabled starts it and
        /// AutoReset false stops it after one tick. The running flag is raised at the same time,
        /// and each attempt replaces the field with a new timer.
        /// </summary>
        private void CreateCalistoModuleWiFiTimer()
        {
            // Timeout
            _moduleWiFiConnectionTimer = new Timer(_moduleWiFiConnectionTimeout)
            {
                Enabled = true,
                AutoReset = false
            };

            _moduleWiFiConnectionTimerIsRunning = true;

            _moduleWiFiConnectionTimer.Elapsed += ModuleWiFiConnectionTimerElapsed;
        }

        /// <summary>
        /// Runs on a thread-pool thread. Clearing the flag lets the next failure report through
        /// OnConnectionStatusUpdate. Cancelling the token stops the progress loop and any scan
        /// delay using that source.
        /// </summary>
        private void ModuleWiFiConnectionTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            _moduleWiFiConnectionTimerIsRunning = false;

            _moduleWiFiConnectionTimer.Enabled = false;
            _moduleWiFiConnectionTimer.Elapsed -= ModuleWiFiConnectionTimerElapsed;

            _cancellationTokenSource?.Cancel();
        }

        /// <summary>
        /// Only the exact strings CONNECTED and DISCONNECTED change the flag. Anything else,
        /// including null, is ignored.
        /// </summary>
        private void OnBleStateChanged(string bleStatus)
        {
            if (bleStatus == null)
            {
                return;
            }

            switch (bleStatus)
            {
                case @"CONNECTED":
                    IsBluetoothModuleConnected = true;
                    break;

                case @"DISCONNECTED":

                    IsBluetoothModuleConnected = false;
                    break;

                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Sends up to three scan requests. Replies arrive through MessagingCenter while the loop
        /// waits, and the loop ends early when _cancelled is set or the token is cancelled.
        /// </summary>
        private async Task ScanForWiFiNetworks()
        {
            // Clear WiFiNetwork list if there are any entries in it. The list is bound to the UI,
            // so the clear is posted to the main thread, ahead of the scan responses.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (WiFiNetworks != null && WiFiNetworks.Count > 0)
                {
                    WiFiNetworks.Clear();
                    // The cleared list is replaced by a new instance, which also raises
                    // WiFiNetworks changed for the binding.
                    WiFiNetworks = new ObservableCollection<WiFiNetwork>();
                }
            });

            // Subscribe to scan results from module.
            MessagingCenter.Subscribe<IWiFiService, AccessPoint>
                (this, WiFiMessaging.ScanResponse, (msgSender, arg) =>
                {
                    OnWiFiScanResponse(arg);
                });

            // Fresh WiFi Network Scan
            _cancellationTokenSource = new CancellationTokenSource();

            var totalWiFiNetworkScansToPerform = 3;
            var totalWiFiNetworkScansPerformed = 0;

            try
            {
                // Trace with three scans: requests go out at 0 s, 2 s and 4 s, and the loop exits
                // after the third delay at about 6 s.
                while (!_cancelled && !_cancellationTokenSource.IsCancellationRequested && (totalWiFiNetworkScansPerformed < totalWiFiNetworkScansToPerform))
                {
                    _wiFiService.StartControlPointScan();

                    await Task.Delay(2000, _cancellationTokenSource.Token);

                    totalWiFiNetworkScansPerformed++;
                }
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
            }

            // Reached on every exit from the loop, including a cancelled delay or any swallowed
            // exception, so the scan subscription ends with the scan.
            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>
                (this, WiFiMessaging.ScanResponse);

            // Offering a saved network needs a non-empty scan result, the option passed in Init
            // and a scan that was not cut short (a cancel or a connect cancels its token). Saved
            // rows are first narrowed to the current user and dealer, then matched by BSSID, and
            // the one with the lowest PriorityIndex wins.
            if (_checkForSavedMobileDeviceWiFiMatch && !_cancellationTokenSource.IsCancellationRequested && _wifiNetworks != null && _wifiNetworks.Count > 0)
            {
                var savedWiFiNetworks = await _wifiNetworkDatabaseRepository.GetItems();

                savedWiFiNetworks = savedWiFiNetworks.Where(t =>
                    t.UserId == _cloudService.UserId
                    && t.DealerNumber == _licenseClientService.License.DealerNumber).ToList();

                if (savedWiFiNetworks != null && savedWiFiNetworks.Count > 0)
                {
                    // Any matches
                    var matchingNetworks = savedWiFiNetworks
                        .Where(x =>
                            _wifiNetworks.Any(t =>
                                x.BSSID == t.BSSID))
                        .OrderBy(x => x.PriorityIndex)
                        .ToList();

                    // Ordering by PriorityIndex means the network saved earliest wins, because
                    // each new save takes an index above all saved ones.
                    if (matchingNetworks != null && matchingNetworks.Count > 0)
                    {
                        // Yes - popup dialog asking to use the mobile device's WiFi connection.

                        var matchingNetwork = matchingNetworks[0];

                        // The resource text holds a {NETWORK} token, which is replaced by the
                        // saved network's SSID.
                        var copy = AppResources.WouldYouLikeToConnectTo;
                        copy = copy.Replace("{NETWORK}", matchingNetwork.Ssid);

                        // The alert is posted to the main thread and not awaited. The scan task,
                        // and Refresh's flags with it, finish before the user answers.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            if (await CoreMethods.DisplayAlert(AppResources.AutoConnect, copy, AppResources.Connect, AppResources.No))
                            {
                                _isConnectingToExistingNetwork = true;
                                // Written to the field directly, so Ssid is not updated and no
                                // change is raised.
                                _selectedWiFiNetwork = matchingNetwork;

                                await ConnectToNetwork(matchingNetwork);
                            }
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Closes the entry popup, tells the user that both name and password are needed, clears
        /// the choice and starts a fresh scan.
        /// </summary>
        private async Task ShowHiddenNetworkError()
        {
            await this.PopPopupPageModel();

            await CoreMethods.DisplayAlert(AppResources.Error, AppResources.PleaseEnterSSIDAndPasswordForHiddenNetwork, AppResources.OK);

            Password = string.Empty;
            SelectedWiFiNetwork = null;

            await ScanForWiFiNetworks();
        }

        /// <summary>
        /// Trace: "Home" + separator + "secret" splits into two parts and connects as a hidden
        /// network. A value that is only the separator, a split that gives other than two parts
        /// (such as a password containing the separator) or an empty part all lead to the error
        /// path.
        /// </summary>
        private async Task ConnectManually(object o)
        {
            if (o == null || !(o is string))
            {
                return;
            }

            if (string.Equals(o.ToString(), EnterWiFiPasswordPopupPageOptions.NETWORK_NAME_PASS_SEPARATOR))
            {
                await ShowHiddenNetworkError();
                return;
            }
            else
            {
                var input = o.ToString();
                var separator = EnterWiFiPasswordPopupPageOptions.NETWORK_NAME_PASS_SEPARATOR;

                var networkNamePassword = input.Split(new string[] { separator }, StringSplitOptions.None);

                if (networkNamePassword.Length == 2)
                {
                    var ssid = networkNamePassword[0];
                    var password = networkNamePassword[1];

                    if (string.IsNullOrEmpty(ssid) || string.IsNullOrEmpty(password))
                    {
                        await ShowHiddenNetworkError();
                        return;
                    }

                    Ssid = ssid;
                    Password = password;

                    // Writes the typed name into the selected row itself, which is the object
                    // saved to the database on success, and marks it hidden.
                    _selectedWiFiNetwork.Ssid = ssid;
                    _selectedWiFiNetwork.IsHidden = true;

                    // Passing true makes Connect mark the AccessPoint hidden and call
                    // ConnectControlPoint(0).
                    await Connect(password, true);

                    return;
                }
                else
                {
                    await ShowHiddenNetworkError();

                    return;
                }
            }
        }

        /// <summary>
        /// The duplicate check and the add both run on the main thread, so two replies cannot
        /// interleave between them. Each BSSID is listed once across all three scan requests.
        /// </summary>
        private void OnWiFiScanResponse(AccessPoint ap)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (WiFiNetworks.Any(t => ap.BSSID == t.BSSID))
                {
                    return;
                }

                WiFiNetworks.Add(new WiFiNetwork(ap));
            });
        }

        /// <summary>
        /// A hidden row opens the manual name-and-password popup, and a secured row opens the
        /// password popup. Both popups receive CancelConnectCommand for their cancel button.
        /// </summary>
        private async Task WiFiNetworkSelectionChanged()
        {
            if (_selectedWiFiNetwork == null)
            {
                return;
            }

            if (_selectedWiFiNetwork.Ssid == "*hidden*")
            {
                EnterWiFiPasswordPopupPageOptions options = new EnterWiFiPasswordPopupPageOptions
                {
                    CancelCommand = CancelConnectCommand,
                    ConnectManuallyCommand = ConnectManuallyCommand,
                    WiFiNetwork = _selectedWiFiNetwork
                };

                await this.PushPopupPageModel<EnterWiFiNetworkManuallyPopupPageModel>(options);

            }
            else if (_selectedWiFiNetwork.Security != WiFiSecurity.Open)
            {
                EnterWiFiPasswordPopupPageOptions options = new EnterWiFiPasswordPopupPageOptions
                {
                    CancelCommand = CancelConnectCommand,
                    ConnectCommand = ConnectCommand,
                    WiFiNetwork = _selectedWiFiNetwork
                };

                await this.PushPopupPageModel<EnterWiFiPasswordPopupPageModel>(options);
            }
            else
            {
                // An open network connects at once with an empty password.
                await Connect("");
            }
        }
        
        async Task Back()
        {
            await CoreMethods.PopPageModel();
        }

        async Task Exit()
        {
            await CoreMethods.PopToRoot();
        }

        /// <summary>
        /// Order matters. The flag and token stop the running loops, and both subscriptions are
        /// removed before the popup closes. The 50 ms pause keeps _cancelled set while those loops
        /// observe it, and the rescan then makes a new token.
        /// </summary>
        private async Task CancelTap()
        {
            _cancelled = true;

            _cancellationTokenSource?.Cancel();

            // The attempt's timeout timer is stopped too, so it cannot cancel the token of the
            // rescan or of a later attempt, nor let that attempt's failures through early.
            _moduleWiFiConnectionTimer?.Stop();
            _moduleWiFiConnectionTimerIsRunning = false;

            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>
                (this, WiFiMessaging.ScanResponse);

            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>
                (this, WiFiMessaging.ConnectionStatus);

            await this.PopPopupPageModel();

            SelectedWiFiNetwork = null;

            // Without this pause the flag could be cleared before a running progress step checks
            // it.
            await Task.Delay(50);

            _cancelled = false;

            await ScanForWiFiNetworks();
        }

        /// <summary>
        /// Only closes the entry popup and clears the choice. Nothing has been sent to the module
        /// at this point.
        /// </summary>
        private async Task CancelConnect()
        {
            await this.PopPopupPageModel();
            SelectedWiFiNetwork = null;
        }

        /// <summary>
        /// The value is a fraction scaled by 100: 0.05 adds 5 and 0.1 adds 10. Each add is posted
        /// to the main thread, so calls from pool threads are safe for the binding.
        /// </summary>
        public void AdjustProgress(decimal value)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                Progress += (double)(value * 100);
            });
        }

        /// <summary>
        /// Used only when the user accepts the offer of a saved network. The password is read from
        /// SecureStorage under the network's BSSID, the key a successful new connect writes. A read
        /// failure is logged and the attempt continues with an empty password.
        /// </summary>
        private async Task ConnectToNetwork(WiFiNetwork matchingNetwork)
        {
            var password = string.Empty;

            // If networkName is hidden, requires a manual connect.
            bool requiresManualConnect = matchingNetwork.IsHidden;

            if (matchingNetwork.Security != WiFiSecurity.Open)
            {
                try
                {
                    password = await SecureStorage.GetAsync(matchingNetwork.BSSID);
                }
                catch (Exception e)
                {
                    DependencyService.Get<ISystemLog>().Error("SelectCalisoModuleWiFiPageModel.ConnectToNetwork()", e);
                }
            }

            AccessPoint accessPoint = new AccessPoint()
            {
                SSID = matchingNetwork.Ssid,
                BSSID = matchingNetwork.BSSID,
                Passphrase = password,
                Index = 0,
                SignalStrength = (short)matchingNetwork.SignalStrength,
                Security = matchingNetwork.Security,
                AutoConnect = true,
                IsHidden = matchingNetwork.IsHidden
            };

            _wiFiService.SaveAccessPoint(accessPoint);

            // Posted to the main thread and not awaited. The timer and subscription below are set
            // up without waiting for the progress popup to appear.
            Device.BeginInvokeOnMainThread(async () =>
            {
                Progress = 0;
                AdjustProgress(0.1M);
                Status = string.Empty;
                CommunicationTitleText = AppResources.Connecting;
                CancelTapCommand = new Command(async () => await CancelTap());

                await this.PushPopupPageModel<CommunicationPageModel>(this);
            });

            _selectedWiFiNetwork = matchingNetwork;

            // The timer starts before the subscription, so early failure reports are already
            // ignored.
            CreateCalistoModuleWiFiTimer();

            // Subscribe to connection status
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>
                (this, WiFiMessaging.ConnectionStatus, async (sender, arg) =>
                {
                    await OnConnectionStatusUpdate(arg);
                });

            // Asks the Wi-Fi service for a status report, which arrives through the subscription
            // just made.
            _wiFiService.ReadConnectionStatus();

            // Both branches start the progress loop without awaiting it. A hidden network also
            // gets an explicit ConnectControlPoint(0) call.
            if (!requiresManualConnect)
            {
                Task.Run(async () => { await StartWiFiConnectionStatusDelay(); }, _cancellationTokenSource.Token);
            }
            else
            {
                _wiFiService.ConnectControlPoint(0);

                Task.Run(async () => { await StartWiFiConnectionStatusDelay(); }, _cancellationTokenSource.Token);
            }
        }

        /// <summary>
        /// Closes the password popup, shows the progress popup, then builds and saves the
        /// AccessPoint on a pool thread. The outcome is reported later through
        /// OnConnectionStatusUpdate, not by this method's return.
        /// </summary>
        private async Task Connect(object password, bool requiresManualConnect = false)
        {
            // A network chosen here is a new one, even after an auto-connect offer that failed or
            // was cancelled, so its password and database row are saved on success.
            _isConnectingToExistingNetwork = false;

            await this.PopPopupPageModel();

            Device.BeginInvokeOnMainThread(async () =>
            {
                Progress = 0;
                AdjustProgress(0.1M);
                Status = string.Empty;
                CommunicationTitleText = AppResources.Connecting;
                CancelTapCommand = new Command(async () => await CancelTap());

                await this.PushPopupPageModel<CommunicationPageModel>(this);
            });

            try
            {
                // Started under the current scan token. If that token is already cancelled,
                // awaiting the task throws TaskCanceledException, which the first catch swallows,
                // so no AccessPoint is saved.
                await Task.Run(async () =>
                {
                    Ssid = SelectedWiFiNetwork.Ssid;
                    // A null password becomes an empty string, as for open networks.
                    Password = password == null ? "" : password.ToString();

                    AccessPoint accessPoint = new AccessPoint()
                    {
                        SSID = Ssid,
                        BSSID = SelectedWiFiNetwork.BSSID,
                        Channel = SelectedWiFiNetwork.Channel,
                        Passphrase = Password,
                        Index = 0,
                        SignalStrength = (short)SelectedWiFiNetwork.SignalStrength,
                        Security = SelectedWiFiNetwork.Security,
                        AutoConnect = true,
                        IsHidden = requiresManualConnect
                    };

                    _wiFiService.SaveAccessPoint(accessPoint);

                    // Create connection timer
                    CreateCalistoModuleWiFiTimer();

                    // Subscribe to connection status
                    MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>
                        (this, WiFiMessaging.ConnectionStatus, async (sender, arg) =>
                        {
                            await OnConnectionStatusUpdate(arg);
                        });
                    
                    // A cancel tapped during the setup above skips starting the module connection
                    // and the progress loop.
                    if (!_cancelled)
                    {
                        if (!requiresManualConnect)
                        {
                            Task.Run(async () => { await StartWiFiConnectionStatusDelay(); },
                                _cancellationTokenSource.Token);
                        }
                        else
                        {
                            _wiFiService.ConnectControlPoint(0);

                            Task.Run(async () => { await StartWiFiConnectionStatusDelay(); },
                                _cancellationTokenSource.Token);
                        }
                    }
                }, _cancellationTokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }
            catch (Exception)
            {
                // The progress popup is closed again and the failure shown, as for a failed connect.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopPopupPageModel();
                    await CoreMethods.DisplayAlert(AppResources.UnableToConnect, AppResources.ModuleUnableToConnectCheckRangeAndPassword, AppResources.OK);
                });
            }
        }

        /// <summary>
        /// Item1 is the success flag. Failure reports are dropped while the timeout timer runs.
        /// After it elapses, or after CancelTap clears the flag, a failure closes the popup, shows
        /// the error and rescans. A success is handled whenever it arrives.
        /// </summary>
        private async Task OnConnectionStatusUpdate(Tuple<bool, int> arg)
        {
            if (!arg.Item1 && _moduleWiFiConnectionTimerIsRunning)
            {
                return;
            }

            if (arg.Item1)
            {
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>
                    (this, WiFiMessaging.ConnectionStatus);

                // Cancelling the token stops the progress loop. Removing the Elapsed handler keeps
                // a late timer tick from touching this attempt.
                _cancellationTokenSource?.Cancel();
                
                if (_moduleWiFiConnectionTimer != null)
                {
                    _moduleWiFiConnectionTimer.Stop();
                    _moduleWiFiConnectionTimer.Elapsed -= ModuleWiFiConnectionTimerElapsed;
                }

                string secret = string.Empty;

                // Store secure storage record.
                if (!_isConnectingToExistingNetwork)
                {
                    try
                    {
                        // Keyed by BSSID, the same key ConnectToNetwork reads on a later
                        // auto-connect. Errors are logged and do not stop the database save below.
                        await SecureStorage.SetAsync(SelectedWiFiNetwork.BSSID.ToString(), Password);

                        secret = await SecureStorage.GetAsync(SelectedWiFiNetwork.BSSID.ToString());
                    }
                    catch (Exception e)
                    {
                        DependencyService.Get<ISystemLog>().Error("SelectCalisoModuleWiFiPageModel.OnConnectionStatusUpdate()", e);
                    }
                }

                if (!_isConnectingToExistingNetwork)
                {
                    // The new row gets an index one above the highest among all saved rows of any
                    // user. For example, saved indexes 1 and 3 give 4, and an empty table gives 1.
                    var currentHighestIndex = 0;

                    var savedWiFiNetworks = await _wifiNetworkDatabaseRepository.GetItems();

                    foreach (var wifiNetwork in savedWiFiNetworks)
                    {
                        if (wifiNetwork.PriorityIndex > currentHighestIndex)
                        {
                            currentHighestIndex = wifiNetwork.PriorityIndex;
                        }
                    }

                    SelectedWiFiNetwork.PriorityIndex = currentHighestIndex + 1;

                    // Deletes the first row with the same BSSID before saving, so reconnecting to
                    // a known network replaces its row instead of adding one.
                    if (savedWiFiNetworks.Any(t => t.BSSID == SelectedWiFiNetwork.BSSID))
                    {
                        var foundWifiNetwork = savedWiFiNetworks.FirstOrDefault(t => t.BSSID == SelectedWiFiNetwork.BSSID);

                        if (foundWifiNetwork != null)
                        {
                            await _wifiNetworkDatabaseRepository.DeleteItem(foundWifiNetwork.Id);
                        }
                    }

                    // Tags the row with the current user and dealer, the two values the scan
                    // filters on before matching saved networks.
                    SelectedWiFiNetwork.UserId = _cloudService.UserId;
                    SelectedWiFiNetwork.DealerNumber = _licenseClientService.License.DealerNumber;

                    await _wifiNetworkDatabaseRepository.Save(SelectedWiFiNetwork);
                }
                
                // Pairs the device from Init with the connected network and hands them to App
                // before the root navigation is switched.
                var calistoDeviceWiFiNetworkData = new Tuple<CalistoDevice, WiFiNetwork>(_calistoDevice, _selectedWiFiNetwork);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    App.PopulateConnectedModulePage(calistoDeviceWiFiNetworkData);

                    await this.PopPopupPageModel();

                    // Navigate to ConnectedMasterDetail
                    CoreMethods.SwitchOutRootNavigation("ConnectedMasterDetail");

                    // Reset on the main thread after navigation, so the next attempt starts as a
                    // new network unless the offer sets it again.
                    _isConnectingToExistingNetwork = false;
                });
            }
            else
            {
                // Unsubscribes first, so further failure reports do not stack alerts while the
                // popup closes.
                MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>
                            (this, WiFiMessaging.ConnectionStatus);

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.PopPopupPageModel();

                    await CoreMethods.DisplayAlert(AppResources.UnableToConnect, AppResources.ModuleUnableToConnectCheckRangeAndPassword, AppResources.OK);

                    SelectedWiFiNetwork = null;
                    Password = string.Empty;

                    await ScanForWiFiNetworks();
                });
            }

        }

        /// <summary>
        /// Twenty steps of 1000 ms give 20 s, the same span as the default timeout. Each step adds
        /// 5 to Progress before waiting. It returns when _cancelled is set, and a cancelled token
        /// makes Task.Delay throw, which ends the loop in its task.
        /// </summary>
        private async Task StartWiFiConnectionStatusDelay()
        {
            int delayInMilliseconds = 1000;

            Decimal progressIncrementer = 0.05M;

            for (int i = 0; i < 20; i++)
            {
                AdjustProgress(progressIncrementer);

                if (_cancelled)
                {
                    return;
                }

                await Task.Delay(delayInMilliseconds, _cancellationTokenSource.Token);
            }
        }

        private void Refresh()
        {
            // Only one refresh runs at a time. Further pull-to-refresh requests are ignored until
            // the scan finishes and clears the flags. The flag is set first, because showing the
            // refresh indicator runs the refresh command again.
            if (!_refreshInProgress)
            {
                _refreshInProgress = true;
                IsPullToRefreshing = true;
                Task.Run(async () => {
                    await ScanForWiFiNetworks();
                    // Cleared from the pool thread once the scan task ends, which lets the next
                    // pull-to-refresh start a scan.
                    IsPullToRefreshing = false;
                    _refreshInProgress = false;
                });
            }
        }
    }
}
