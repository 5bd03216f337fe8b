/*
 * Defines a XAML-compiled page with no state or logic of its own; it builds its controls from
 * markup and hides the navigation bar.
 */
namespace Elsavan.Pages
{
    using System.Net.Http;

	using FreshMvvm;
    using Microsoft.AppCenter.Crashes;
    using Microsoft.AppCenter.Analytics;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using Xamarin.Essentials;

    using Mercury.Licensing;
    using Mercury.Licensing.Infrastructure;


    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SelectCalistoModuleWiFiPage : ContentPage
	{
        #region "  Constructor(s)  "
        public SelectCalistoModuleWiFiPage()
		{
			InitializeComponent();

            // When the page is pushed onto a NavigationPage, no title bar or back button is shown.
            NavigationPage.SetHasNavigationBar(this, false);
        }
        #endregion
    }
}
