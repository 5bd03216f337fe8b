/*
 * Enables the page model's submit button only while both the dealer-number and license entries
 * hold text, re-checking whenever either entry changes. The page model comes from the first
 * non-null binding context, and until then validation does nothing.
 */
using Elsavan.PageModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Elsavan.Pages
{
    public partial class VesselAuthenticationPage : ContentPage
    {
        private VesselAuthenticationPageModel _pageModel;

        public VesselAuthenticationPage()
        {
            NavigationPage.SetHasNavigationBar(this, false);

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Reassigned on each appearance, so the license entry always gets a
            // character-capitalizing keyboard.
            licenseEntry.Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeCharacter);

            base.OnAppearing();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A later binding-context change does not replace the model captured here.
            if (BindingContext != null && _pageModel == null)
            {
                _pageModel = (VesselAuthenticationPageModel)BindingContext;
            }
        }

        private void dealerNumberEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateVesselAuthenticationEntries();
        }

        private void licenseEntry_TextChanged(object sender, TextChangedEventArgs e)
        {
            ValidateVesselAuthenticationEntries();
        }

        private void ValidateVesselAuthenticationEntries()
        {
            if (_pageModel != null)
            {
                // Null text makes the lifted comparison false, so null and empty entries are
                // treated alike.
                if (dealerNumberEntry.Text?.Length > 0)
                {
                    if (licenseEntry.Text?.Length > 0)
                    {
                        _pageModel.SubmitButtonEnabled = true;
                        return;
                    }
                }

                // Reached whenever either entry is null or empty.
                _pageModel.SubmitButtonEnabled = false;
            }
        }
    }
}
