/*
 * Home screen that offers to find a device and to open the hamburger menu. Each time the view
 * appears, it starts a location permission check on a background task without waiting for it. The
 * check treats iOS as already granted. On other platforms it checks the permission, requests it if
 * needed, and on denial shows a popup whose Settings button opens the app settings.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Elsavan.Controls.Popups;
using Elsavan.Core.Contracts;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    public class ScanHomePageModel : BasePageModel
    {
        bool _accessHamburgerMenu;

        IBLEService _bleService;

        public ScanHomePageModel()
        {
            // Resolved and stored here.
            _bleService = DependencyService.Get<IBLEService>();

            FindMyDeviceCommand = new Command(async () => await FindMyDevice());

            // The menu is opened through the AccessHamburgerMenu binding rather than by
            // navigation.
            HamburgerMenuCommand = new Command(() => HamburgerMenu());
        }
        protected override void ViewIsAppearing(object sender, System.EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            // Verify system location settings are on if running on Android
            Task.Run(async () => await CheckForLocationPermissionGranted());
        }

        public bool AccessHamburgerMenu
        {
            get
            {
                return _accessHamburgerMenu;
            }
            set
            {
                // No equality check, so setting true again still raises a notification, letting a
                // repeated tap reach the binding again.
                _accessHamburgerMenu = value;
                RaisePropertyChanged(nameof(AccessHamburgerMenu));
            }
        }

        private async Task<bool> CheckForLocationPermissionGranted()
        {
            bool locationPermissionGranted = false;

            // iOS skips the permission check here and counts as granted.
            if (Device.RuntimePlatform == Device.iOS)
            {
                locationPermissionGranted = true;
            }

            else
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
                if (status != PermissionStatus.Granted)
                {
                    // The request is made only when the permission is not yet granted, so a user
                    // who already granted it sees no prompt.
                    var results = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();

                    if (results == PermissionStatus.Granted)
                    {
                        locationPermissionGranted = true;
                    }
                    else
                    {
                        // Denied: offer to open the app settings
                        await PopupNavigation.Instance.PushAsync(new ModalAlertPage("Location", "Permission Denied", "Settings", () => { CrossPermissions.Current.OpenAppSettings(); }, "OK", null));
                        DependencyService.Get<Utility.SystemLog.ISystemLog>().Info("PERMISSION DENIED! User has denied Location permission. EngineMainNoConnectionViewModel.OnConnectExecuted");
                    }
                }
                else if (status == PermissionStatus.Granted)
                {
                    locationPermissionGranted = true;
                }
            }
            return locationPermissionGranted;
        }

        private void HamburgerMenu()
        {
            AccessHamburgerMenu = true;
        }

        private async Task FindMyDevice()
        {
            // Passes true as init data to the scan page model.
            await CoreMethods.PushPageModel<ScanPageModel>(true);
        }

        public ICommand HamburgerMenuCommand
        {
            get;
            private set;
        }

        public ICommand FindMyDeviceCommand
        {
            get;
            private set;
        }
    }
}
