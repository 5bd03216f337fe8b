/*
 * Runs the screen for a module that is already connected. It shows the device's name, serial
 * number, Wi-Fi network and firmware state, and offers commands to check status, manage Wi-Fi,
 * configure, update firmware, disconnect and open the menu. Init receives the device and network,
 * then checks the cloud for new firmware in the background. ViewIsAppearing subscribes to
 * MessagingCenter updates for signal strength, Wi-Fi connection, update progress and Bluetooth
 * state, and ViewIsDisappearing removes those subscriptions. Each command disables all commands
 * while it runs. A firmware update is a chain of messages: OTA opens a popup and starts the cloud
 * service, control-point states drive OnControlPointStatusUpdate and OnUpdateComplete, and
 * OnServiceSetupComplete checks the firmware again after the module restarts.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;
using FreshMvvm;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.Enum;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Core.Services.Cloud;
using Elsavan.Database.Models;
using Elsavan.Interfaces;
using Elsavan.Utility;
using Elsavan.Utility.Globalization.Resx;
using Elsavan.Utility.SystemLog;
using Xamarin.Forms;
using SystemTimer = System.Timers.Timer;

namespace Elsavan.PageModels
{
    /// <summary>
    /// Implements IMercuryCommunicationPage. During an update, OTA passes this object as the data
    /// for the CommunicationPageModel popup, which is why it sets CommunicationTitleText, Status,
    /// Progress, CancelTapCommand and CancelButtonText just before the push.
    /// </summary>
    public class ConnectedModulePageModel : BasePageModel, IMercuryCommunicationPage
    {
        #region Fields

        private readonly ICloudService _cloudService;
        /// <summary>
        /// Interval in milliseconds for the System.Timers timer that waits for the saved access
        /// point's read response. If no matching response arrives within 6000 ms (six seconds), the
        /// SSID is shown as "Unknown".
        /// </summary>
        private readonly int _savedWiFiReadResponseTimeout = 6000;
        /// <summary>
        /// The command predicates in the constructor read these can-execute flags.
        /// EnablePageCanExectues sets all six together and tells each command to query its
        /// predicate again.
        /// </summary>
        private bool _canDeviceStatusExecute = true;
        private bool _canConfigExecute = true;
        private bool _canManageDeviceWifiExecute = true;
        private bool _canUpdateFirmwareExecute = true;
        private bool _canDisconnectExecute = true;
        private bool _canHamburgerMenuExecute = true;
        /// <summary>
        /// Backs both CalistoModuleName and DeviceName, so the two properties always return the
        /// same string.
        /// </summary>
        private string _deviceName;
        private string _deviceSerialNumber;
        private WiFiNetwork _wifiNetwork;
        private string _wifiNetworkSsid;
        private int _wifiNetworkSignalStrength;
        private bool _hasOta;
        private string _hasOtaString;
        private DateTime _lastSyncDateTime;
        private bool _otaButtonIsEnabled;
        private double _progress;
        private string _status;
        private bool _isScanning;
        private string _cancelButtonText;
        private string _communicationTitleText;
        private bool _isShowingStatusIndicatorDetails;
        private string _showHideStatusDetailsText;
        private bool _accessHamburgerMenu;
        private bool _isUpdateAvailable;
        private bool _isLoading;
        private bool _isWiFiConnected;
        private string _availableFirmwareVersion;
        private string _currentFirmwareVersion;
        private string _loadingStatusText;
        /// <summary>
        /// Holds the last state received on ControlPointStatus. OnControlPointUpdateProgress checks
        /// it before applying progress, and OnServiceSetupComplete checks it to decide whether an
        /// update is still running.
        /// </summary>
        private ModuleCloudState _currentModuleCloudState;
        private bool _isBluetoothModuleConnected;
        private string _isBluetoothModuleConnectedText;
        private IBLEService _bleService;
        /// <summary>
        /// True from the moment a saved-network read is requested until a matching response arrives
        /// or the timeout fires. The timeout handler reads it to decide whether to write "Unknown".
        /// </summary>
        private bool _isAwaitingSavedWiFiReadResponse;
        /// <summary>
        /// A new one-shot timer is created each time the Wi-Fi connection becomes true. It is never
        /// reused across connections.
        /// </summary>
        private SystemTimer _savedWiFiReadResponseTimer;
        private bool _isDeterminingStatusIndicators;
        private bool _isAllConnectedSuccessfully;
        private string _connectedStatusMessage;
        private bool _isPhoneInternetConnected;
        private bool _isDeterminingPhoneInternetConnectivity;
        private bool _isBluetoothConnected;
        private bool _isDeterminingBluetoothConnectivity;
        private bool _isCalistoDeviceInternetConnected;
        private bool _isDeterminingCalistoDeviceInternetConnectivity;
        private bool _isCanPConnected;
        private bool _isDeterminingCanPConnectivity;
        private bool _isCanHConnected;
        private bool _isDeterminingCanHConnectivity;
        private bool _isN2KConnected;
        private bool _isDeterminingN2KConnectivity;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Gets the BLE service from DependencyService and uses it to set the starting Bluetooth
        /// state. Every command is created here as a Xamarin.Forms Command because the CanX helpers
        /// later cast them to Command to call ChangeCanExecute.
        /// </summary>
        public ConnectedModulePageModel(ICloudService cloudService)
        {
            _cloudService = cloudService;
            _bleService = DependencyService.Get<IBLEService>();
            // Assigns through the property rather than the field so that
            // IsBluetoothModuleConnectedText is filled in as well.
            if (_bleService.IsModuleConnected)
            {
                IsBluetoothModuleConnected = true;
            }
            else
            {
                IsBluetoothModuleConnected = false;
            }

            HamburgerMenuCommand = new Command(async () => await HamburgerMenu(), () =>
            {
                return _canHamburgerMenuExecute;
            });
            OTACommand = new Command(async () => await OTA(), () =>
            {
                return _canUpdateFirmwareExecute;
            });
            ManageWiFiCommand = new Command(async () => await ManageWiFi(), () =>
            {
                return _canManageDeviceWifiExecute;
            });
            ConfigureCommand = new Command(async () => await Configure(), () =>
            {
                return _canConfigExecute;
            });
            // This command has no can-execute predicate. Showing or hiding details therefore stays
            // available while other actions have the page disabled.
            StatusDetailsCommand = new Command(() => StatusDetails());
            DeviceStatusCheckCommand = new Command(async () => await DeviceStatusCheck(), () =>
            {
                return _canDeviceStatusExecute;
            });
            DisconnectCommand = new Command(async () => await Disconnect(), () =>
            {
                return _canDisconnectExecute;
            });
            // The label starts as "Details" because IsShowingStatusIndicatorDetails starts false,
            // so the first tap shows the details. Status starts as an empty string rather than
            // null because OnControlPointStatusUpdate calls Status.Equals on it.
            ShowHideStatusDetailsText = AppResources.Details;
            Status = string.Empty;
        }

        #endregion Constructors

        #region Public Properties

        /// <summary>
        /// The setter always rewrites the display text to Connected or NotConnected to match the
        /// flag. The text property raises its own change notification, and this one raises the
        /// flag's.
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

                if (value)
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
            get
            {
                return _isBluetoothModuleConnectedText;
            }

            set
            {
                _isBluetoothModuleConnectedText = value;
                RaisePropertyChanged(nameof(IsBluetoothModuleConnectedText));
            }
        }

        public string LoadingStatusText
        {
            get
            {
                return _loadingStatusText;
            }

            set
            {
                _loadingStatusText = value;
                RaisePropertyChanged(nameof(LoadingStatusText));
            }
        }

        public bool IsLoading
        {
            get
            {
                return _isLoading;
            }

            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public bool IsUpdateAvailable
        {
            get
            {
                return _isUpdateAvailable;
            }

            set
            {
                _isUpdateAvailable = value;
                RaisePropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        public bool AccessHamburgerMenu
        {
            get
            {
                return _accessHamburgerMenu;
            }
            set
            {
                _accessHamburgerMenu = value;
                RaisePropertyChanged(nameof(AccessHamburgerMenu));
            }
        }

        public bool IsDeterminingStatusIndicators
        {
            get { return _isDeterminingStatusIndicators; }
            set
            {
                _isDeterminingStatusIndicators = value;
                RaisePropertyChanged(nameof(IsDeterminingStatusIndicators));
            }
        }

        public string ShowHideStatusDetailsText
        {
            get
            {
                return _showHideStatusDetailsText;
            }

            set
            {
                _showHideStatusDetailsText = value;
                RaisePropertyChanged(nameof(ShowHideStatusDetailsText));
            }
        }

        public bool IsShowingStatusIndicatorDetails
        {
            get
            {
                return _isShowingStatusIndicatorDetails;
            }

            set
            {
                _isShowingStatusIndicatorDetails = value;
                RaisePropertyChanged(nameof(IsShowingStatusIndicatorDetails));
            }
        }

        #region Status Properties

        public bool IsWiFiConnected
        {
            get
            {
                return _isWiFiConnected;
            }
            set
            {
                _isWiFiConnected = value;
                RaisePropertyChanged(nameof(IsWiFiConnected));
            }
        }

        public bool IsDeterminingBluetoothConnectivity
        {
            get
            {
                return _isDeterminingBluetoothConnectivity;
            }
            set
            {
                _isDeterminingBluetoothConnectivity = value;
                RaisePropertyChanged(nameof(IsDeterminingBluetoothConnectivity));
            }
        }

        public bool IsDeterminingCalistoDeviceInternetConnectivity
        {
            get
            {
                return _isDeterminingCalistoDeviceInternetConnectivity;
            }
            set
            {
                _isDeterminingCalistoDeviceInternetConnectivity = value;
                RaisePropertyChanged(nameof(IsDeterminingCalistoDeviceInternetConnectivity));
            }
        }

        public bool IsDeterminingCanPConnectivity
        {
            get
            {
                return _isDeterminingCanPConnectivity;
            }
            set
            {
                _isDeterminingCanPConnectivity = value;
                RaisePropertyChanged(nameof(IsDeterminingCanPConnectivity));
            }
        }

        public bool IsDeterminingCanHConnectivity
        {
            get
            {
                return _isDeterminingCanHConnectivity;
            }
            set
            {
                _isDeterminingCanHConnectivity = value;
                RaisePropertyChanged(nameof(IsDeterminingCanHConnectivity));
            }
        }

        public bool IsDeterminingN2KConnectivity
        {
            get
            {
                return _isDeterminingN2KConnectivity;
            }
            set
            {
                _isDeterminingN2KConnectivity = value;
                RaisePropertyChanged(nameof(IsDeterminingN2KConnectivity));
            }
        }

        public bool IsAllConnectedSuccessfully
        {
            get { return _isAllConnectedSuccessfully; }
            set
            {
                _isAllConnectedSuccessfully = value;
                RaisePropertyChanged(nameof(IsAllConnectedSuccessfully));
            }
        }

        public string ConnectedStatusMessage
        {
            get { return _connectedStatusMessage; }
            set
            {
                _connectedStatusMessage = value;
                RaisePropertyChanged(nameof(ConnectedStatusMessage));
            }
        }

        public bool IsBluetoothConnected
        {
            get { return _isBluetoothConnected; }
            set
            {
                _isBluetoothConnected = value;
                RaisePropertyChanged(nameof(IsBluetoothConnected));
            }
        }

        public bool IsPhoneInternetConnected
        {
            get
            {
                return _isPhoneInternetConnected;
            }
            set
            {
                _isPhoneInternetConnected = value;
                RaisePropertyChanged(nameof(IsPhoneInternetConnected));
            }
        }

        public bool IsCalistoDeviceInternetConnected
        {
            get
            {
                return _isCalistoDeviceInternetConnected;
            }
            set
            {
                _isCalistoDeviceInternetConnected = value;
                RaisePropertyChanged(nameof(IsCalistoDeviceInternetConnected));
            }
        }

        public bool IsCanHConnected
        {
            get
            {
                return _isCanHConnected;
            }
            set
            {
                _isCanHConnected = value;
                RaisePropertyChanged(nameof(IsCanHConnected));
            }
        }

        public bool IsCanPConnected
        {
            get
            {
                return _isCanPConnected;
            }
            set
            {
                _isCanPConnected = value;
                RaisePropertyChanged(nameof(IsCanPConnected));
            }
        }

        public bool IsN2KConnected
        {
            get
            {
                return _isN2KConnected;
            }
            set
            {
                _isN2KConnected = value;
                RaisePropertyChanged(nameof(IsN2KConnected));
            }
        }

        #endregion Status Properties

        public bool OtaButtonIsEnabled
        {
            get
            {
                return _otaButtonIsEnabled;
            }
            set
            {
                _otaButtonIsEnabled = value;
                RaisePropertyChanged(nameof(OtaButtonIsEnabled));
            }
        }

        /// <summary>
        /// Shares _deviceName with DeviceName, but raises a change only for its own name. Bindings
        /// to DeviceName refresh only when DeviceName is also assigned, as Init does with a chained
        /// assignment.
        /// </summary>
        public string CalistoModuleName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(CalistoModuleName));
            }
        }

        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
            set
            {
                _deviceName = value;
                RaisePropertyChanged(nameof(DeviceName));
            }
        }

        public string DeviceSerialNumber
        {
            get
            {
                return _deviceSerialNumber;
            }
            set
            {
                _deviceSerialNumber = value;
                RaisePropertyChanged(nameof(DeviceSerialNumber));
            }
        }

        public WiFiNetwork WiFiNetwork
        {
            get
            {
                return _wifiNetwork;
            }
            set
            {
                _wifiNetwork = value;
                RaisePropertyChanged(nameof(WiFiNetwork));
            }
        }

        public string WiFiNetworkSsid
        {
            get
            {
                return _wifiNetworkSsid;
            }
            set
            {
                _wifiNetworkSsid = value;
                RaisePropertyChanged(nameof(WiFiNetworkSsid));
            }
        }

        /// <summary>
        /// Raises a change only when the new string differs from the current one. Repeated status
        /// messages do not cause repeated notifications.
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
                    RaisePropertyChanged(nameof(Status));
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
                RaisePropertyChanged(nameof(CommunicationTitleText));
            }
        }

        /// <summary>
        /// Like Status, this raises a change only on an actual transition.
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
                    RaisePropertyChanged(nameof(IsScanning));
                }
            }
        }

        public double Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                _progress = value;
                RaisePropertyChanged(nameof(Progress));
            }
        }

        public int WiFiNetworkSignalStrength
        {
            get
            {
                return _wifiNetworkSignalStrength;
            }
            set
            {
                _wifiNetworkSignalStrength = value;
                RaisePropertyChanged(nameof(WiFiNetworkSignalStrength));
            }
        }

        public DateTime LastSyncDateTime
        {
            get
            {
                return _lastSyncDateTime;
            }
            set
            {
                _lastSyncDateTime = value;
                RaisePropertyChanged(nameof(LastSyncDateTime));
            }
        }

        /// <summary>
        /// Also raises HasOtaString because that getter is computed from _hasOta.
        /// </summary>
        public bool HasOta
        {
            get
            {
                return _hasOta;
            }
            set
            {
                _hasOta = value;
                RaisePropertyChanged(nameof(HasOta));
                RaisePropertyChanged(nameof(HasOtaString));
            }
        }

        /// <summary>
        /// Built on every read from _hasOta, giving "OTA: " followed by the UpdateAvailable text or
        /// the YouAreUpToDate text.
        /// </summary>
        public string HasOtaString
        {
            get
            {
                return $"{AppResources.OTA}: {(_hasOta ? AppResources.UpdateAvailable : AppResources.YouAreUpToDate)}";
            }
            set
            {
                _hasOtaString = value;
                RaisePropertyChanged(nameof(HasOtaString));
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

        #region ICommands

        /// <summary>
        /// These commands are assigned once in the constructor. CancelTapCommand is the exception:
        /// OTA replaces it on each update run.
        /// </summary>
        public ICommand DeviceStatusCheckCommand { get; private set; }
        public ICommand DisconnectCommand { get; private set; }
        public ICommand HamburgerMenuCommand { get; private set; }
        public ICommand StatusDetailsCommand { get; private set; }
        public ICommand RemoveActivityIndicatorPopupCommand { get; private set; }
        public ICommand OTACommand { get; private set; }
        public ICommand ManageWiFiCommand { get; private set; }
        public ICommand ConfigureCommand { get; private set; }
        public ICommand CancelTapCommand { get; set; }

        #endregion ICommands

        #endregion Public Properties

        #region Methods

        /// <summary>
        /// Acts only when initData is a Tuple&lt;CalistoDevice, WiFiNetwork&gt;. Any other value,
        /// including null, leaves the device and network fields unset.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);

            if (initData != null && initData is Tuple<CalistoDevice, WiFiNetwork>)
            {
                var data = (Tuple<CalistoDevice, WiFiNetwork>)initData;

                // The chained assignment sets both name properties so that both raise their change
                // notifications.
                CalistoModuleName = DeviceName = data.Item1.Name;
                DeviceSerialNumber = data.Item1.SerialNumber;
                WiFiNetwork = data.Item2;
                WiFiNetworkSsid = data.Item2.Ssid;
                WiFiNetworkSignalStrength = data.Item2.SignalStrength;
                // Records the moment the page was set up as the last sync time.
                LastSyncDateTime = DateTime.Now;

                // Runs the firmware check on the thread pool so Init returns without waiting on
                // the cloud call. The properties below are therefore set from a background thread.
                Task.Run(async () =>
                {
                    FirmwareCheckResponse firmwareCheckResponse = await DeviceFirmwareCheck();

                    if (firmwareCheckResponse != null)
                    {
                        string firmwareVersion = DependencyService.Get<IDeviceInformationService>().FirmwareVersionNumber;

                        // When the module has reported no firmware version, the cloud's own
                        // UpdateAvailable and CurrentVersion are used. Otherwise the comparison is
                        // plain string inequality: latest "2.1" against reported "2.0" means an
                        // update is available, and any difference counts the same way.
                        if (string.IsNullOrWhiteSpace(firmwareVersion))
                        {
                            IsUpdateAvailable = firmwareCheckResponse.UpdateAvailable;
                            _currentFirmwareVersion = firmwareCheckResponse.CurrentVersion;
                        }
                        else
                        {
                            IsUpdateAvailable = firmwareCheckResponse.LatestVersion != firmwareVersion;
                            _currentFirmwareVersion = firmwareVersion;
                        }

                        // Enables the OTA button and sets HasOta to the same result, so the button
                        // state and the OTA text always agree after a check.
                        OtaButtonIsEnabled = HasOta = IsUpdateAvailable;

                        // Kept for the confirmation text that OTA builds from the current and
                        // available versions.
                        _availableFirmwareVersion = firmwareCheckResponse.LatestVersion;
                    }
                });
            }
        }

        /// <summary>
        /// Subscribes every time the view appears. ViewIsDisappearing removes these same four
        /// subscriptions, so each view cycle holds exactly one of each.
        /// </summary>
        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            MessagingCenter.Subscribe<IWiFiService, int>(this, WiFiMessaging.SignalStrength, (wiFiService, arg) =>
            {
                OnSignalStrengthUpdate(arg);
            });

            // The tuple carries the connected flag and the saved network index that
            // OnConnectionStatusUpdate matches against read responses.
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus, (wiFiService, arg) =>
            {
                OnConnectionStatusUpdate(arg);
            });

            MessagingCenter.Subscribe<IModuleCloudService, int>(this, ModuleCloudServiceMessaging.ControlPointUpdateProgress, (moduleCloudService, arg) =>
            {
                OnControlPointUpdateProgress(arg);
            });

            MessagingCenter.Subscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED, (bleService, arg) =>
            {
                OnBleStateChanged(arg);
            });
        }

        /// <summary>
        /// Removes only the four subscriptions made in ViewIsAppearing. The subscriptions made
        /// during an update or a saved-network read are removed by their own handlers.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);

            MessagingCenter.Unsubscribe<IWiFiService, int>(this, WiFiMessaging.SignalStrength);
            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);
            MessagingCenter.Unsubscribe<IModuleCloudService, int>(this, ModuleCloudServiceMessaging.ControlPointUpdateProgress);
            MessagingCenter.Unsubscribe<IBLEService, string>(this, BLEConstants.BLE_STATE_CHANGED);
        }

        /// <summary>
        /// Called with false at the start of every command and true at the end, so no two page
        /// actions run at once.
        /// </summary>
        void EnablePageCanExectues(bool enable)
        {
            CanManageDeviceWifi(enable);
            CanConfigure(enable);
            CanUpdateFirmware(enable);
            CanDeviceStatus(enable);
            CanDisconnect(enable);
            CanHamburgerMenu(enable);
        }

        /// <summary>
        /// ChangeCanExecute makes bound controls query the predicate again, which now reads the new
        /// flag value. The other CanX helpers follow the same pattern for their own command.
        /// </summary>
        void CanManageDeviceWifi(bool value)
        {
            _canManageDeviceWifiExecute = value;
            ((Command)ManageWiFiCommand).ChangeCanExecute();
        }

        void CanDeviceStatus(bool value)
        {
            _canDeviceStatusExecute = value;
            ((Command)DeviceStatusCheckCommand).ChangeCanExecute();
        }

        void CanConfigure(bool value)
        {
            _canConfigExecute = value;
            ((Command)ConfigureCommand).ChangeCanExecute();
        }

        void CanUpdateFirmware(bool value)
        {
            _canUpdateFirmwareExecute = value;
            ((Command)OTACommand).ChangeCanExecute();
        }

        void CanDisconnect(bool value)
        {
            _canDisconnectExecute = value;
            ((Command)DisconnectCommand).ChangeCanExecute();
        }

        void CanHamburgerMenu(bool value)
        {
            _canHamburgerMenuExecute = value;
            ((Command)HamburgerMenuCommand).ChangeCanExecute();
        }

        /// <summary>
        /// Only the exact strings "CONNECTED" and "DISCONNECTED" change the Bluetooth flag. Blank
        /// or any other state strings are ignored.
        /// </summary>
        void OnBleStateChanged(string bleStatus)
        {
            if (!string.IsNullOrWhiteSpace(bleStatus))
            {
                switch (bleStatus)
                {
                    case "CONNECTED":
                        {
                            IsBluetoothModuleConnected = true;
                            break;
                        }
                    case "DISCONNECTED":
                        {
                            IsBluetoothModuleConnected = false;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Asks the cloud about the serial number currently shown. Both callers treat a null result
        /// as a failed check.
        /// </summary>
        async Task<FirmwareCheckResponse> DeviceFirmwareCheck()
        {
            return await _cloudService.DeviceFirmwareCheck(DeviceSerialNumber);
        }

        /// <summary>
        /// Disables the page, shows a loading indicator, queries the cloud and reports the result
        /// in an alert. A null response produces the UnableToRetrieveDeviceStatus message instead.
        /// </summary>
        async Task DeviceStatusCheck()
        {
            EnablePageCanExectues(false);

            IsLoading = true;
            LoadingStatusText = AppResources.CheckingDeviceStatus;

            var response = await _cloudService.DeviceStatusCheck(DeviceSerialNumber);

            if (response != null)
            {
                // Builds one line per field, each a localized label followed by a value from the
                // cloud response.
                var builder = new StringBuilder();
                builder.Append($"{AppResources.DeviceId}: {response.DeviceId}");
                builder.AppendLine();
                builder.Append($"{AppResources.Hub}: {response.Hub}");
                builder.AppendLine();
                builder.Append($"{AppResources.ConnectionState}: {response.ConnectionState}");
                builder.AppendLine();
                builder.Append($"{AppResources.Status}: {response.Status}");
                builder.AppendLine();
                builder.Append($"{AppResources.DeviceToCloudMessageTest}: {response.DeviceToCloudMessageTest}");
                builder.AppendLine();
                builder.Append($"{AppResources.DesiredFirmwareVersion}: {response.DesiredFirmwareVersion}");
                builder.AppendLine();
                // The reported firmware line comes from the local device information service, not
                // from the cloud response.
                builder.Append($"{AppResources.ReportedFirmwareVersion}: {DependencyService.Get<IDeviceInformationService>().FirmwareVersionNumber}");

                // Loading is cleared before the alert is awaited, so the indicator is not left
                // behind the dialog while it waits for OK.
                IsLoading = false;
                LoadingStatusText = string.Empty;

                await CoreMethods.DisplayAlert(AppResources.DeviceStatus, builder.ToString(), AppResources.OK);
            }
            else
            {
                IsLoading = false;
                LoadingStatusText = string.Empty;

                await CoreMethods.DisplayAlert(AppResources.DeviceStatus, AppResources.UnableToRetrieveDeviceStatus, AppResources.OK);
            }

            // Reached on both branches, but only after the user dismisses the alert.
            EnablePageCanExectues(true);
        }

        /// <summary>
        /// Keeps all commands disabled until App.DisconnectModule completes.
        /// </summary>
        async Task Disconnect()
        {
            EnablePageCanExectues(false);
            await App.DisconnectModule();
            EnablePageCanExectues(true);
        }

        /// <summary>
        /// Sets AccessHamburgerMenu to true and keeps all commands disabled for 50 ms before
        /// enabling them again.
        /// </summary>
        async Task HamburgerMenu()
        {
            EnablePageCanExectues(false);
            AccessHamburgerMenu = true;
            await Task.Delay(50);
            EnablePageCanExectues(true);
        }

        void HandleConnectedStatusChange()
        {
        }

        /// <summary>
        /// Treats the value as a fraction and adds it as a percentage: 0.05 adds 5 to Progress.
        /// Calls accumulate and are never reset here.
        /// </summary>
        public void AdjustProgress(decimal value)
        {
            Progress += (double)value * 100;
        }

        /// <summary>
        /// Confirms with the user, then opens the communication popup, subscribes to the update
        /// messages and starts the update. If no update is available it shows the NoUpdates alert
        /// instead.
        /// </summary>
        async Task OTA()
        {
            EnablePageCanExectues(false);

            // Reads the field that the firmware checks set, so the result depends on a check
            // having completed.
            if (_otaButtonIsEnabled)
            {
                // Fills the two placeholders in the localized template with the version strings
                // saved by the last firmware check.
                string alertText = AppResources.FirmwareUpdateVersion;
                alertText = alertText.Replace("{CURRENT_FIRMWARE_VERSION}", _currentFirmwareVersion);
                alertText = alertText.Replace("{AVAILABLE_FIRMWARE_VERSION}", _availableFirmwareVersion);

                // The update starts only if the user taps Proceed. Cancel falls through and just
                // enables the commands again.
                if (await CoreMethods.DisplayAlert(AppResources.Attention, alertText, AppResources.Proceed, AppResources.Cancel))
                {
                    // These values are set before the popup is pushed because the popup receives
                    // this object as its data. Each run starts from Connecting with Progress at 0.
                    CommunicationTitleText = AppResources.OTA;
                    Status = AppResources.Connecting;
                    Progress = 0;
                    // A new cancel command is created for each run. It closes the popup, drops the
                    // update subscriptions and calls StopOTA.
                    CancelTapCommand = new Command(async () => await CancelTapExecuted());
                    CancelButtonText = AppResources.Cancel;
                    await this.PushPopupPageModel<CommunicationPageModel>(this);

                    // Both subscriptions are made before StartOTA, so messages sent as soon as the
                    // update starts are not missed.
                    MessagingCenter.Subscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete", async (sender) =>
                    {
                        await OnServiceSetupComplete();
                    });

                    MessagingCenter.Subscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus, async (sender, arg) =>
                    {
                        await OnControlPointStatusUpdate(arg);
                    });

                    DependencyService.Get<IModuleCloudService>().StartOTA();
                }
            }
            else
            {
                await CoreMethods.DisplayAlert(AppResources.NoUpdates, AppResources.NoUpdatesDescription, AppResources.OK);
            }

            // Commands are enabled again as soon as StartOTA returns. From here the update is
            // driven only by the subscribed messages.
            EnablePageCanExectues(true);
        }

        /// <summary>
        /// Closes the popup first, then removes the two update subscriptions, so later status
        /// messages no longer reach this page. Finally it asks the cloud service to stop.
        /// </summary>
        async Task CancelTapExecuted()
        {
            await this.PopPopupPageModel();

            MessagingCenter.Unsubscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete");
            MessagingCenter.Unsubscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus);

            DependencyService.Get<IModuleCloudService>().StopOTA();
        }

        /// <summary>
        /// The setup-complete message can arrive while an update is still running. In that case it
        /// is ignored and the subscription kept for a later one. For example, with state Updating
        /// and Progress at 40 it returns at once. At Progress 100 it finishes the update, checks
        /// the firmware again and reports the result.
        /// </summary>
        async Task OnServiceSetupComplete()
        {
            if ((_currentModuleCloudState == ModuleCloudState.Updating || _currentModuleCloudState == ModuleCloudState.Syncing) && Progress < 100)
            {
                return;
            }

            // Removed once the early-return check has passed, so the rest of this method runs for
            // only one setup-complete message.
            MessagingCenter.Unsubscribe<IModuleCloudService>(this, "ModuleCloudService Setup Complete");

            // OnUpdateComplete also sets Progress to 100. A module that sent UpdateComplete first
            // therefore passes the check above with a different state and skips this call.
            if ((_currentModuleCloudState == ModuleCloudState.Updating || _currentModuleCloudState == ModuleCloudState.Syncing) && Progress == 100)
            {
                await OnUpdateComplete();
            }

            FirmwareCheckResponse firmwareCheckResponse = await DeviceFirmwareCheck();

            // Repeats the firmware decision from Init so the OTA button and text reflect the
            // firmware now running on the module.
            if (firmwareCheckResponse != null)
            {
                DependencyService.Get<ISystemLog>().Info($"ConnectedModulePageModel.OnServiceSetupComplete() firmwareCheckResponse.UpdateAvailable: {firmwareCheckResponse.UpdateAvailable}");
                DependencyService.Get<ISystemLog>().Info($"ConnectedModulePageModel.OnServiceSetupComplete() firmwareCheckResponse.LatestVersion: {firmwareCheckResponse.LatestVersion}");
                DependencyService.Get<ISystemLog>().Info($"ConnectedModulePageModel.OnServiceSetupComplete() firmwareCheckResponse.CurrentVersion: {firmwareCheckResponse.CurrentVersion}");

                string firmwareVersion = DependencyService.Get<IDeviceInformationService>().FirmwareVersionNumber;

                DependencyService.Get<ISystemLog>().Info($"ConnectedModulePageModel.OnServiceSetupComplete() Module Reported Firmware Version: {firmwareVersion}");

                if (string.IsNullOrWhiteSpace(firmwareVersion))
                {
                    IsUpdateAvailable = firmwareCheckResponse.UpdateAvailable;
                    _currentFirmwareVersion = firmwareCheckResponse.CurrentVersion;
                }
                else
                {
                    IsUpdateAvailable = firmwareCheckResponse.LatestVersion != firmwareVersion;
                    _currentFirmwareVersion = firmwareVersion;
                }

                OtaButtonIsEnabled = HasOta = IsUpdateAvailable;
                _availableFirmwareVersion = firmwareCheckResponse.LatestVersion;

                // Clears the RebootingModule loading state that OnUpdateComplete set.
                IsLoading = false;
                LoadingStatusText = string.Empty;

                // The alert is posted to the main thread because this handler runs from a
                // MessagingCenter callback that may arrive on another thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert(AppResources.UpdateComplete, AppResources.UpdateCompleteSuccessDescription, AppResources.OK);
                });
            }
            else
            {
                IsLoading = false;
                LoadingStatusText = string.Empty;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.DisplayAlert(AppResources.Error, AppResources.UpdateErrorDescription, AppResources.OK);
                });
            }
        }

        /// <summary>
        /// Stores the state first so that progress handling and OnServiceSetupComplete see it. Then
        /// it updates the popup: Updating shows DownloadingFirmware, UpdateComplete finishes the
        /// update, and UpdateFailed closes the popup.
        /// </summary>
        async Task OnControlPointStatusUpdate(ModuleCloudState state)
        {
            _currentModuleCloudState = state;

            if (state == ModuleCloudState.Updating)
            {
                Status = AppResources.DownloadingFirmware;
            }
            else if (state == ModuleCloudState.UpdateComplete)
            {
                await OnUpdateComplete();
            }
            else if (state == ModuleCloudState.UpdateFailed)
            {
                // After a failure, no further control-point states are handled. The failed text
                // stays visible for two seconds before the popup closes.
                MessagingCenter.Unsubscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus);
                Status = AppResources.UpdateFailed;
                await Task.Delay(2000);
                await this.PopPopupPageModel();
            }
            else
            {
                // Any other state is shown by its enum name, except while the status still reads
                // Connecting. For example, Syncing arriving during Connecting leaves Connecting on
                // screen.
                if (!Status.Equals(AppResources.Connecting))
                {
                    Status = state.ToString();
                }
            }
        }

        /// <summary>
        /// Progress percentages count only while the module is Updating. Progress sent in any other
        /// state is dropped.
        /// </summary>
        void OnControlPointUpdateProgress(int progress)
        {
            if (_currentModuleCloudState == ModuleCloudState.Updating)
            {
                Progress = progress;
            }
        }

        /// <summary>
        /// Reacts only when the connected flag actually changes. On a change to connected it starts
        /// the timeout, subscribes to access-point read responses and asks the Wi-Fi service to
        /// read them. A change to disconnected only updates the flag.
        /// </summary>
        void OnConnectionStatusUpdate(Tuple<bool, int> arg)
        {
            if (IsWiFiConnected != arg.Item1)
            {
                IsWiFiConnected = arg.Item1;

                if (IsWiFiConnected)
                {
                    _isAwaitingSavedWiFiReadResponse = true;
                    // AutoReset false makes the timer fire once, after
                    // _savedWiFiReadResponseTimeout milliseconds.
                    _savedWiFiReadResponseTimer = new SystemTimer(_savedWiFiReadResponseTimeout) { AutoReset = false };
                    _savedWiFiReadResponseTimer.Elapsed += SavedWiFiReadResponseTimerElapsed;
                    _savedWiFiReadResponseTimer.Start();
                    // The lambda captures arg.Item2, so each response is compared against the
                    // saved index from this connection message.
                    MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse, (sender, accessPoint) =>
                    {
                        OnSavedWiFiReadResponse(accessPoint, arg.Item2);
                    });
                    DependencyService.Get<IWiFiService>().ReadAccessPoints();
                }
            }
        }

        /// <summary>
        /// Fires once on a thread-pool thread. It detaches itself and the read-response
        /// subscription, and writes "Unknown" only if no matching response arrived first.
        /// </summary>
        void SavedWiFiReadResponseTimerElapsed(object sender, ElapsedEventArgs e)
        {
            _savedWiFiReadResponseTimer.Elapsed -= SavedWiFiReadResponseTimerElapsed;
            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse);

            if (_isAwaitingSavedWiFiReadResponse)
            {
                WiFiNetworkSsid = "Unknown";
            }

            _isAwaitingSavedWiFiReadResponse = false;
        }

        /// <summary>
        /// Closes out an update in the popup. Progress 0 means nothing was downloaded, so it
        /// reports that the latest version is installed. Otherwise it shows DownloadComplete,
        /// forces Progress to 100 and then shows RebootingModule. It waits about a second in total
        /// before closing the popup.
        /// </summary>
        async Task OnUpdateComplete()
        {
            MessagingCenter.Unsubscribe<IModuleCloudService, ModuleCloudState>(this, ModuleCloudServiceMessaging.ControlPointStatus);

            if (Progress == 0)
            {
                Status = AppResources.LatestVersionInstalled;
            }
            else
            {
                Status = AppResources.DownloadComplete;
                // Setting 100 here lets a later setup-complete message get past the Progress < 100
                // check in OnServiceSetupComplete.
                Progress = 100;
                await Task.Delay(250);
                Status = AppResources.RebootingModule;
            }
            await Task.Delay(750);

            await this.PopPopupPageModel();

            // OTA is hidden, and the page stays in a loading state showing RebootingModule until
            // OnServiceSetupComplete clears it.
            HasOta = OtaButtonIsEnabled = false;
            IsLoading = true;
            LoadingStatusText = AppResources.RebootingModule;
        }

        /// <summary>
        /// Responses for other indexes are ignored and keep the subscription alive. On a match it
        /// records the SSID, stops listening and detaches the timer handler, so the timeout can no
        /// longer overwrite the SSID with "Unknown".
        /// </summary>
        void OnSavedWiFiReadResponse(AccessPoint ap, int index)
        {
            if (ap.Index == index)
            {
                WiFiNetworkSsid = ap.SSID;
                MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse);
                _isAwaitingSavedWiFiReadResponse = false;
                _savedWiFiReadResponseTimer.Elapsed -= SavedWiFiReadResponseTimerElapsed;
            }
        }

        /// <summary>
        /// Passes a new device holding only the name and serial number. Commands are enabled again
        /// once the push completes, not when the Wi-Fi page closes.
        /// </summary>
        async Task ManageWiFi()
        {
            EnablePageCanExectues(false);

            var device = new CalistoDevice() { Name = CalistoModuleName, SerialNumber = DeviceSerialNumber };
            await CoreMethods.PushPageModel<ModuleWiFiManagementPageModel>(device, false, true);

            EnablePageCanExectues(true);
        }

        /// <summary>
        /// The tuple holds the serial number first and the module name second. The receiving page
        /// model depends on that order.
        /// </summary>
        async Task Configure()
        {
            EnablePageCanExectues(false);

            Tuple<string, string> data = new Tuple<string, string>(_deviceSerialNumber, CalistoModuleName);
            await CoreMethods.PushPageModel<ConfigurationSelectionPageModel>(data, false, true);

            EnablePageCanExectues(true);
        }

        /// <summary>
        /// Toggles the details panel. The label always names what the next tap will do: Hide while
        /// details are shown, Details while they are hidden.
        /// </summary>
        void StatusDetails()
        {
            if (!_isShowingStatusIndicatorDetails)
            {
                ShowHideStatusDetailsText = AppResources.Hide;
                IsShowingStatusIndicatorDetails = true;
            }
            else
            {
                ShowHideStatusDetailsText = AppResources.Details;
                IsShowingStatusIndicatorDetails = false;
            }
        }

        /// <summary>
        /// Receives the signal strength from the WiFiMessaging.SignalStrength message and shows it
        /// as received.
        /// </summary>
        void OnSignalStrengthUpdate(int signalStrength)
        {
            WiFiNetworkSignalStrength = signalStrength;
        }

        #endregion Methods
    }
}
