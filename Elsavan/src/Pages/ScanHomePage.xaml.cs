/*
 * Hides this page's navigation bar and, once its binding context is set to a ScanHomePageModel,
 * watches that model's property changes, opening or closing the app's master-detail menu whenever
 * AccessHamburgerMenu is raised.
 */
using Xamarin.Forms;

using Elsavan.PageModels;
using System.ComponentModel;

namespace Elsavan.Pages
{
    public partial class ScanHomePage : ContentPage
    {
        private ScanHomePageModel _pageModel;

        /// <summary>
        /// Constructor
        /// </summary>
        public ScanHomePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (BindingContext != null)
            {
                // The cast throws if the binding context is any other type.
                _pageModel = (ScanHomePageModel)BindingContext;
                _pageModel.PropertyChanged += _pageModel_PropertyChanged;
            }
        }

        private void _pageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(_pageModel.AccessHamburgerMenu))
            {
                // The menu state flips on each notification, whatever value the property holds.
                App.MainMasterDetailNavigationContainer.IsPresented = !App.MainMasterDetailNavigationContainer.IsPresented;
            }
        }
       }
}
