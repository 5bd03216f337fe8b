/*
 * Code-behind for a Rg.Plugins.Popup page that only loads its compiled XAML layout.
 */
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EnterWiFiPasswordPopupPage : PopupPage
    {
        public EnterWiFiPasswordPopupPage()
        {
            // Builds the XAML-declared controls, which exist only after this call.
            InitializeComponent();
        }
    }
}
