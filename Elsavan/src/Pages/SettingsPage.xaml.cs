/*
 * Code-behind for the settings page: it hides the navigation bar, subscribes once to its bound
 * page model, and toggles the active container's hamburger menu on each AccessHamburgerMenu change
 * notification.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

using Elsavan.PageModels;

namespace Elsavan.Pages {
    public partial class SettingsPage : ContentPage {
        SettingsPageModel _pageModel;

        public SettingsPage() {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        protected override void OnBindingContextChanged() {
            base.OnBindingContextChanged();

            // Only the first non-null binding context is taken and subscribed, so the handler is
            // never attached twice and later contexts are ignored.
            if (BindingContext != null && _pageModel == null) {
                _pageModel = (SettingsPageModel) BindingContext;
                _pageModel.PropertyChanged += _pageModel_PropertyChanged;
            }
        }

        void _pageModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            if (e.PropertyName == nameof(_pageModel.AccessHamburgerMenu)) {
                // The property's value is never read; each notification just flips IsPresented on
                // the container that App.IsConnected selects.
                if (App.IsConnected) {
                    App.ConnectedMasterDetailNavigationContainer.IsPresented = !App.ConnectedMasterDetailNavigationContainer.IsPresented;
                } else {
                    App.MainMasterDetailNavigationContainer.IsPresented = !App.MainMasterDetailNavigationContainer.IsPresented;
                }
            }
        }
    }
}
