/*
 * Builds a page from its compiled XAML, then hides the navigation bar a NavigationPage host would
 * show.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Elsavan.Utility.Globalization;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LicensePage : ContentPage
    {
        public LicensePage()
        {
            InitializeComponent();

            // Applies only to this page; other pages on the same navigation stack keep their bars.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
