/*
 * Hides the navigation bar, then, once a page model is bound, listens for its AccessHamburgerMenu
 * notifications and toggles the side menu of the master-detail container matching App.IsConnected.
 */
using Elsavan.Controls;
using Elsavan.PageModels;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        AboutPageModel _pageModel;

        public AboutPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // Subscribes only for the first non-null binding context; a later replacement
                // model is neither subscribed nor cast.
                if (_pageModel == null)
                {
                    // The cast throws if the binding context is not an AboutPageModel.
                    _pageModel = (AboutPageModel)BindingContext;

                    _pageModel.PropertyChanged += _pageModel_PropertyChanged;
                }
            }
        }

        private void _pageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The notification itself acts as the trigger: the property's value is never read, and
            // each raise flips the menu state.
            if (e.PropertyName == nameof(_pageModel.AccessHamburgerMenu))
            {
                if (App.IsConnected)
                {
                    App.ConnectedMasterDetailNavigationContainer.IsPresented = !App.ConnectedMasterDetailNavigationContainer.IsPresented;
                }
                else
                {
                    App.MainMasterDetailNavigationContainer.IsPresented = !App.MainMasterDetailNavigationContainer.IsPresented;
                }
            }
        }
    }
}
