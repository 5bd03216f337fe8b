/*
 * Backs a popup for entering a WiFi network by hand. Init copies the network and both commands
 * from the EnterWiFiPasswordPopupPageOptions passed in, so the code that opens the popup decides
 * what cancelling and connecting do. SSID, Password and ShowPassword are notifying properties
 * filled through binding.
 */
using System.Windows.Input;
using Elsavan.Core.Services;
using Elsavan.Database.Models;
using Elsavan.PageModels;

namespace Elsavan.PageModels
{
    public class EnterWiFiNetworkManuallyPopupPageModel : BasePageModel
    {
        private WiFiNetwork _wifiNetwork;
        private string _ssid;
        private string _password;
        private bool _showPassword;

        public EnterWiFiNetworkManuallyPopupPageModel()
        {
        }

        public override void Init(object initData)
        {
            base.Init(initData);

            // Any other initData, including null, fails the pattern match, leaving WiFiNetwork and
            // both commands null.
            if (initData != null && initData is EnterWiFiPasswordPopupPageOptions options)
            {
                // Assigned through the property so a change notification reaches the bound view.
                WiFiNetwork = options.WiFiNetwork;
                // The caller supplies these commands; their private setters mean only Init
                // replaces them after construction.
                CancelCommand = options.CancelCommand;
                ConnectManuallyCommand = options.ConnectManuallyCommand;
            }
        }

        public WiFiNetwork WiFiNetwork
        {
            get { return _wifiNetwork; }
            set
            {
                _wifiNetwork = value;
                RaisePropertyChanged(nameof(WiFiNetwork));
            }
        }

        public string SSID
        {
            get { return _ssid; }
            set
            {
                _ssid = value;
                RaisePropertyChanged(nameof(SSID));
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// Toggled from the view; each assignment raises a change, which lets the bound password
        /// field react.
        /// </summary>
        public bool ShowPassword
        {
            get { return _showPassword; }
            set
            {
                _showPassword = value;
                RaisePropertyChanged(nameof(ShowPassword));
            }
        }

        public ICommand CancelCommand { get; private set; }

        public ICommand ConnectManuallyCommand { get; private set; }
    }
}
