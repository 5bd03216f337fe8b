using Rg.Plugins.Popup.Pages;

namespace Elsavan.Pages
{
    /// <summary>
    /// Popup for entering wifi credentials
    /// </summary>
    public partial class EnterWiFiNetworkManuallyPopupPage : PopupPage
    {
        /// <summary>
        /// Sets no BindingContext; the caller must supply ShowPassword and both commands.
        /// </summary>
        public EnterWiFiNetworkManuallyPopupPage()
        {
            InitializeComponent();
        }
    }
}
