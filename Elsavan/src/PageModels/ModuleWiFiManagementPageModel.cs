/*
 * Shows the Wi-Fi network saved on the module and lets the user replace or delete it. On each
 * appearance the page sets Ssid to the no-network text, subscribes to access point read responses
 * and asks the Wi-Fi service to read access points; only the response with index 0 replaces Ssid.
 * Deleting saves a fixed access point, deletes index 0, then disconnects the control point and
 * waits for one ConnectionStatus message, rerunning that sequence while the module still reports
 * connected. Both message subscriptions are removed when the view disappears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Elsavan.Controls.Popups;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth.WiFi;
using Elsavan.Core.Services.Bluetooth;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Models;
using Elsavan.Utility.Globalization.Resx;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    public class ModuleWiFiManagementPageModel : BasePageModel
    {
        /// <summary>
        /// Counts retries after the first disconnect attempt, so a delete makes at most 4
        /// disconnect attempts before the error is shown.
        /// </summary>
        private const int MAX_DISCONNECT_RETRY_ATTEMPTS = 3;

        IDatabaseRepository<CalistoDevice> _calistoDevicesDatabaseRepository;
        IWiFiService _wiFiService;
        CalistoDevice _calistoDevice;
        Utility.SystemLog.ISystemLog _systemLog;
        private string _cancelButtonText;
        private string _communicationTitleText;
        private WiFiNetwork _titlePopupDecisionSelectedWiFiNetworkItem;
        private bool _isLoading;
        private string _loadingStatusText;
        /// <summary>
        /// Shared across retries of one delete and reset to 0 on both success and final failure, so
        /// the next delete starts a fresh count.
        /// </summary>
        private int _numDisconnectRetryAttempts = 0;
        private string _ssid;

        public ModuleWiFiManagementPageModel(IDatabaseRepository<CalistoDevice> calistoDevicesDatabaseRepository)
        {
            // Services are resolved once here and reused by the delete and disconnect steps below.
            _systemLog = DependencyService.Get<Utility.SystemLog.ISystemLog>();
            _calistoDevicesDatabaseRepository = calistoDevicesDatabaseRepository;
            _wiFiService = DependencyService.Get<IWiFiService>();

            EditCommand = new Command(async () => await EditWiFiExecuted());
            DeleteCommand = new Command(async () => await DeleteWiFiExecuted());
            BackCommand = new Command(async () => await Back());
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Any other init data leaves _calistoDevice null, and the edit flow then passes null
            // as SelectedCalistoDevice.
            if (initData != null && initData is CalistoDevice)
            {
                _calistoDevice = (CalistoDevice)initData;
            }
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Reset before the read is sent, so the no-network text stays if no index 0 response
            // arrives.
            Ssid = AppResources.NoSavedWiFiNetwork;
            // The subscription must exist before ReadAccessPoints runs, or the response could be
            // sent before anyone listens.
            SubscribeToBLEMessages();
             
            DependencyService.Get<IWiFiService>().ReadAccessPoints();
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Also drops a pending ConnectionStatus subscription, so a disconnect result that
            // arrives after leaving the page is not handled.
            UnsubscribeFromMessages();
        }

        public override void ReverseInit(object returnedData)
        {
            base.ReverseInit(returnedData);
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

        public string CancelButtonText
        {
            get => _cancelButtonText;
            set
            {
                // Unlike the other setters here, this one skips the notification when the text is
                // unchanged.
                if(CancelButtonText == value)
                    return;
                _cancelButtonText = value;
                RaisePropertyChanged(nameof(CancelButtonText));
            }
        }

        public ICommand BackCommand
        {
            get;
            private set;
        }

        public ICommand EditCommand
        {
            get;
            private set;
        }

        public ICommand DeleteCommand { get; private set; }

        async Task Back()
        {
            await CoreMethods.PopPageModel();
        }

        private void SubscribeToBLEMessages()
        {
            MessagingCenter.Subscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse, (sender, arg) =>
            {
                OnSavedWiFiReadResponse(arg);
            });
        }

        public void UnsubscribeFromMessages()
        {
            MessagingCenter.Unsubscribe<IWiFiService, AccessPoint>(this, WiFiMessaging.ReadResponse);
            // Unsubscribing when no ConnectionStatus subscription exists does nothing, so this is
            // safe to call on every disappearance.
            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);
        }

        private void OnSavedWiFiReadResponse(AccessPoint ap)
        {
            // Index 0 is the slot the delete step removes, so the shown SSID and the deleted
            // network are the same entry.
            if (ap.Index == 0)
            {
                Ssid = ap.SSID;
            }
        }

        private async Task DeleteWiFiExecuted()
        {
            // Verify there is a network to delete
            if (!string.IsNullOrEmpty(Ssid))
            {
                // Check for specific case where there is no network, only "No Wi-Fi Network"
                if (string.Equals(Ssid, AppResources.NoSavedWiFiNetwork))
                {
                    // The no-network text doubles as the empty marker, so a network whose SSID
                    // matches it cannot be deleted from here.
                    await CoreMethods.DisplayAlert(AppResources.NoNetwork, AppResources.MustSaveNetwork, AppResources.OK);
                }
                else
                {
                    // Generate and show confirmation message box
                    var message = AppResources.AreYouSureDeleteNetwork;
                    // Fills the "{NETWORK}" token of the localized prompt, e.g. a network "Home"
                    // yields the prompt with "Home" in place of the token.
                    message = message.Replace("{NETWORK}", Ssid);
                    bool result = await CoreMethods.DisplayAlert(AppResources.DeleteNetwork, message, AppResources.Delete, AppResources.Cancel);
                    // Cancel returns false and nothing is sent to the module.
                    if (result)
                    {
                        // Call firmware to delete the current network
                        await AttemptNetworkDeleteDisconnectWithHack();
                    }
                }
            }
        }

        private async Task DeleteAccessPoint()
        {
            // Always removes slot 0, the entry read into Ssid.
            _wiFiService.DeleteAccessPoint(0);
            await Task.Delay(500); // Need some delay between commands
        }

        private async Task DisconnectModuleControlPoint()
        {
            // Subscribe to response
            MessagingCenter.Subscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus, async (sender, arg) =>
            {
                await OnConnectionStatusUpdate(arg);
            });

            // Send command to disconnect
            _systemLog.Info("ModuleWiFiManagementPageModel.DisconnectModuleControlPoint() - WiFiService.DisconnectControlPoint");
            _wiFiService.DisconnectControlPoint();
            await Task.Delay(500); // Need some delay between commands
        }

        private async Task AttemptNetworkDeleteDisconnectWithHack()
        {
            // The loading overlay stays up until OnConnectionStatusUpdate clears it, which only
            // happens once a status message arrives.
            LoadingStatusText = AppResources.DeletingNetwork;
            IsLoading = true;

            // Temp hack to set state of firmware to be ready to receive delete command
            var accessPoint = new AccessPoint { AutoConnect = true, BSSID = "00:00:00:00:00:00", Passphrase = "blah", Security = WiFiSecurity.WPA_WPA2_PSK, SSID = "Unknown" };
            DependencyService.Get<IWiFiService>().SaveAccessPoint(accessPoint);
            await Task.Delay(500); // Need some delay between commands

            // Steps are awaited in order (save, delete, disconnect), each followed by a 500 ms
            // gap, so a full attempt takes about 1.5 s before the status reply.
            await DeleteAccessPoint();
            LoadingStatusText = AppResources.DisconnectingNetwork;
            await DisconnectModuleControlPoint();
        }

        private async Task OnConnectionStatusUpdate(Tuple<bool, int> arg)
        {
            // Removed first so a second status message cannot start a parallel retry while this
            // one is being handled.
            MessagingCenter.Unsubscribe<IWiFiService, Tuple<bool, int>>(this, WiFiMessaging.ConnectionStatus);

            _systemLog.Info($"ModuleWiFiManagementPageModel.OnConnectionStatusUpdate() - Connection Status: {arg.Item1}");
            // Item1 true means the module still reports a connection, so the disconnect has not
            // taken effect yet.
            if (arg.Item1)
            {
                // Trace: first attempt true with count 0 moves it to 1, then 2, then 3, and the
                // fourth true reply with count 3 takes this branch.
                if (_numDisconnectRetryAttempts == MAX_DISCONNECT_RETRY_ATTEMPTS)
                {
                    // Alert user that the network still thinks its connected
                    LoadingStatusText = AppResources.ErrorDisconnectingNetwork;
                    // Keeps the error text on screen for a second before the overlay is hidden.
                    await Task.Delay(1000);
                    IsLoading = false;
                    LoadingStatusText = "";
                    _numDisconnectRetryAttempts = 0;
                    // The page pop is queued onto the UI thread because this handler runs from a
                    // messaging callback.
                    Device.BeginInvokeOnMainThread(async () => await CoreMethods.PopPageModel());
                }
                else
                {
                    // Reattach with the hack delete scenario
                    _numDisconnectRetryAttempts++;           
                    // Reruns the save, delete and disconnect sequence, which subscribes to
                    // ConnectionStatus again.
                    await AttemptNetworkDeleteDisconnectWithHack();
                }
            }
            else
            {
                _systemLog.Info("ModuleWiFiManagementPageModel.OnConnectionStatusUpdate() - DisconnectModuleControlPoint successful");
                IsLoading = false;
                LoadingStatusText = "";
                _numDisconnectRetryAttempts = 0;
                // Rereads the slots so any remaining entry can replace the no-network text through
                // OnSavedWiFiReadResponse.
                _wiFiService.ReadAccessPoints();
                Ssid = AppResources.NoSavedWiFiNetwork;
            }
        }

        private async Task EditWiFiExecuted()
        {
            // Starts the selection page with an empty network list; it is filled by the scan
            // started below.
            var titlePopupDecisionOptions = new TitlePopupDecisionOptions
            {
                AvailableWiFiNetworks = new List<WiFiNetwork>(),
                SelectedCalistoDevice = _calistoDevice,
                CheckForSavedMobileDeviceWiFiMatch = true
            };

            await CoreMethods.PushPageModel<SelectCalistoModuleWiFiPageModel>(titlePopupDecisionOptions);
            // Runs only after the push has completed, so the pushed page is already listening when
            // scan results arrive.
            _wiFiService.StartControlPointScan();
        }
    }
}
