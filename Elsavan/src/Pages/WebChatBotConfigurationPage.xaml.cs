/*
 * Builds a Xamarin.Forms page from XAML, shown without a navigation bar.
 */
using Xamarin.Forms;

namespace Elsavan.Pages
{
    public partial class WebChatBotConfigurationPage : ContentPage
    {
        public WebChatBotConfigurationPage()
        {
            InitializeComponent();
            // Only takes effect when the page is hosted inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
