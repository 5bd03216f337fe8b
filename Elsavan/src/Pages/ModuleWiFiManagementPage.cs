/*
 * Xamarin.Forms page built from compiled XAML and shown without a navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ModuleWiFiManagementPage : ContentPage
    {
        public ModuleWiFiManagementPage()
        {
            // This attached property only has an effect when the page is hosted in a
            // NavigationPage.
            Xamarin.Forms.NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
