/*
 * Creates a XAML content page with no navigation bar, which is turned off before
 * InitializeComponent builds the layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedCustomMasterPage : ContentPage
    {
        public ConnectedCustomMasterPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
