/*
 * Shows a page with no navigation bar that toggles the app's connected master-detail menu whenever
 * its page model raises a property change named "AccessHamburgerMenu". The model comes in through
 * the binding context, so the page subscribes to it only after a non-null context is set.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Elsavan.PageModels;

namespace Elsavan.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConnectedModulePage : ContentPage
    {
        private ConnectedModulePageModel _pageModel;

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectedModulePage()
        {
            NavigationPage.SetHasNavigationBar(this, false);
            InitializeComponent();
        }

        #endregion

        #region Event handlers

        /// <summary>
        /// The binding context has changed.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            // perform the default processing
            base.OnBindingContextChanged();

            // A non-null context that is not a ConnectedModulePageModel makes the cast throw an
            // InvalidCastException.
            if (null != BindingContext)
            {
                // handle events published by this page's model
                _pageModel = (ConnectedModulePageModel)BindingContext;
                _pageModel.PropertyChanged += _pageModel_PropertyChanged;
            }
        }

        void _pageModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The property name acts only as a signal, so each raise flips IsPresented: two raises
            // open the menu and then close it again.
            if (e.PropertyName == "AccessHamburgerMenu")
                App.ConnectedMasterDetailNavigationContainer.IsPresented
                    = !App.ConnectedMasterDetailNavigationContainer.IsPresented;
        }

        #endregion
    }
}
