/*
 * Backs a popup that asks for the password of a chosen WiFi network. Init takes the network, and
 * the cancel and connect commands, from the same options type the manual-entry popup uses. Only
 * the network's SSID is exposed, for display, through WiFiNetworkSsid.
 */
using System.Windows.Input;
using Elsavan.Core.Services;
using Elsavan.Database.Models;
using Elsavan.PageModels;

namespace Elsavan.PageModels
{
    public class EnterWiFiPasswordPopupPageModel : BasePageModel
    {
        private string _wiFiNetworkSsid;
        private WiFiNetwork _wifiNetwork;
        private bool _showPassword;

        public EnterWiFiPasswordPopupPageModel()
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Any other initData, including null, leaves the SSID and both commands unset.
            if (initData != null && initData is EnterWiFiPasswordPopupPageOptions options)
            {
                // Stored in the field directly, with no notification, because the network is not
                // exposed as a property.
                _wifiNetwork = options.WiFiNetwork;
                // The options must carry a network: a null WiFiNetwork throws here when Ssid is
                // read.
                WiFiNetworkSsid = _wifiNetwork.Ssid;
                CancelCommand = options.CancelCommand;
                // This popup takes ConnectCommand from the options, where the manual-entry popup
                // takes ConnectManuallyCommand.
                ConnectCommand = options.ConnectCommand;
            }
        }

        public bool ShowPassword
        {
            get { return _showPassword; }
            set
            {
                _showPassword = value;
                RaisePropertyChanged(nameof(ShowPassword));
            }
        }

        public string WiFiNetworkSsid
        {
            get { return _wiFiNetworkSsid; }
            set
            {
                _wiFiNetworkSsid = value;
                RaisePropertyChanged(nameof(WiFiNetworkSsid));
            }
        }

        public ICommand CancelCommand { get; private set; }

        public ICommand ConnectCommand { get; private set; }
    }
}
