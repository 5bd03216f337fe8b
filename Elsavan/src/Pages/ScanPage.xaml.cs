using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanPage : ContentPage
    {
        public ScanPage()
        {
            // The page draws its own Back button and title.
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
