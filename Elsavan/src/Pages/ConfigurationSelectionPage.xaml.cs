/*
 * A Xamarin.Forms page built from compiled XAML that shows no navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigurationSelectionPage : ContentPage
    {
        public ConfigurationSelectionPage()
        {
            // This takes effect when the page is shown inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
