using Rg.Plugins.Popup.Pages;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CommunicationPage : PopupPage
    {
        /// <summary>
        /// The view binds to the page model that pushed the popup (CommunicationPageModel.Caller).
        /// </summary>
        public CommunicationPage()
        {
            InitializeComponent();
        }
    }
}
