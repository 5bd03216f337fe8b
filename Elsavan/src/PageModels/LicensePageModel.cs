/*
 * Shows the current licence and dealer details and lets the user revalidate or release the
 * licence. The licence comes from ILicenseClientService and the dealer record from local storage.
 * Both are read at construction and again on every appearance. The displayed properties are
 * computed getters over those two objects, so after each reload they are announced through
 * explicit RaisePropertyChanged calls. Validate and release both wrap the service call in a
 * ModalActivityIndicator popup. A successful release replaces the root navigation with the
 * "VesselRegistration" container.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Elsavan.Core.Contracts;
using Rg.Plugins.Popup.Services;
using Elsavan.Controls.Popups;
using Mercury.Licensing.Infrastructure.Models;
using Elsavan.Core.Models.License;
using FreshMvvm;

namespace Elsavan.PageModels
{
    public class LicensePageModel : BasePageModel
    {
        private ILicenseClientService _licenseClientService;
        private ILocalStorageService<DealerInfoResponse> _localStorageService;
        private License _license;
        private DealerInfoResponse _dealerInfo;

        public LicensePageModel(ILicenseClientService licenseClientService, ILocalStorageService<DealerInfoResponse> localStorageService)
        {
            ValidateCommand = new Command(async () => await ValidateLicense());
            ReleaseCommand = new Command(async () => await ReleaseLicense());
            BackCommand = new Command(Back);

            _licenseClientService = licenseClientService;
            _localStorageService = localStorageService;
            // Loaded here too, so the getters have objects to read if the view binds before the
            // first appearance.
            _license = _licenseClientService.License;
            _dealerInfo = _localStorageService.Load();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Re-reading on every appearance means a return to this page shows the service's
            // current licence and the stored dealer record. The calls that follow are needed
            // because the getters have no notifications of their own.
            _license = _licenseClientService.License;
            _dealerInfo = _localStorageService.Load();
            RaisePropertyChanged(nameof(DealerNumber));
            RaisePropertyChanged(nameof(DealerName));
            RaisePropertyChanged(nameof(Address));
            RaisePropertyChanged(nameof(City));
            RaisePropertyChanged(nameof(State));
            RaisePropertyChanged(nameof(PostalCode));
            RaisePropertyChanged(nameof(ValidationDate));
            RaisePropertyChanged(nameof(LicenseKey));
        }

        /// <summary>
        /// Every getter reads through the cached objects, so a null licence or dealer record throws
        /// when the view reads it.
        /// </summary>
        public string DealerNumber => _license.DealerNumber;

        public string DealerName => _dealerInfo.DealerName;

        public string Address => _dealerInfo.Address1;

        public string City => _dealerInfo.City;

        public string State => _dealerInfo.State;

        public string PostalCode => _dealerInfo.Zip;

        /// <summary>
        /// The format is fixed with the invariant culture: month and day are padded to two digits
        /// and the separator is always '/', whatever the device culture.
        /// </summary>
        public string ValidationDate => _license.LastValidationDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture);

        public string LicenseKey => _license.LicenseKey;

        public ICommand ValidateCommand { get; set; }

        public ICommand ReleaseCommand { get; set; }

        public ICommand BackCommand { get; set; }

        /// <summary>
        /// Revalidates with the current dealer number and key; the returned licence replaces the
        /// cached one, so only ValidationDate is refreshed. A call that throws keeps the licence.
        /// </summary>
        private async Task ValidateLicense()
        {
            // The indicator is pushed before the service call and popped after the try/catch.
            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());

            try
            {
                _license = await _licenseClientService.RegisterLicense(_license.DealerNumber, _license.LicenseKey);
                RaisePropertyChanged(nameof(ValidationDate));
            }
            catch (Exception)
            {
                // The service has logged the failure; the licence shown is kept.
            }

            // This runs after the catch, so the indicator closes whether or not RegisterLicense
            // threw.
            await PopupNavigation.Instance.PopAsync();
        }

        private async Task ReleaseLicense()
        {
            await PopupNavigation.Instance.PushAsync(new ModalActivityIndicator());

            // Returns a bool instead of the licence.
            var success = await _licenseClientService.ReleaseLicense();

            // The indicator is popped before the result is checked, so it closes on both outcomes.
            await PopupNavigation.Instance.PopAsync();

            if (success)
            {
                // The navigation change is posted to the main thread, because it alters the
                // visible page hierarchy.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // In FreshMvvm, constructing the container registers it under the given name.
                    // The variable itself is not read again; SwitchOutRootNavigation finds the
                    // container by that name.
                    var registrationPage = new FreshNavigationContainer(
                        FreshPageModelResolver.ResolvePageModel<VesselAuthenticationPageModel>(),
                        "VesselRegistration");
                    CoreMethods.SwitchOutRootNavigation("VesselRegistration");
                });
            }
        }

        /// <summary>
        /// Declared async void because Command takes a plain Action. PopPageModel(false, true) pops
        /// a non-modal page with animation.
        /// </summary>
        private async void Back()
        {
            await CoreMethods.PopPageModel(false, true);
        }
    }
}
