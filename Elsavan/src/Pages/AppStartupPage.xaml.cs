/*
 * Defines a startup content page whose layout is loaded from compiled XAML, and hides the
 * navigation bar when the page is shown inside a NavigationPage.
 */
using Elsavan.Models;
using Elsavan.Utility;
using Elsavan.Utility.Globalization;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppStartupPage : ContentPage
    {
        public AppStartupPage () {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }
    }
}
