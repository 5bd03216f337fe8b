/*
 * Decides where the app goes at launch. The constructor starts InitializeAppStartup on a
 * background thread. That method ensures a persisted device id, checks connectivity and license
 * status, and may log in to the cloud account. It then swaps the root navigation to an error page,
 * the vessel registration flow, or the main master-detail page. Because this work runs off the UI
 * thread, each navigation change is dispatched through Device.BeginInvokeOnMainThread.
 */
using System;
using Xamarin.Essentials;
using FreshMvvm;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models;
using Elsavan.Core.Models.License;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Utility.SystemLog;
using Mercury.Licensing.Infrastructure.Models;
using Xamarin.Forms;

namespace Elsavan.PageModels
{
    public class AppStartupPageModel : BasePageModel
    {
        private IDatabaseRepository<DealerRegistration> _dealerRegistrationDatabaseRepository;
        private ILicenseClientService _licenseClientService;
        private ICloudService _cloudService;
        private ISystemLog _systemLog;
        private IInternetConnectionStatus _internetConnectionStatus;

        public AppStartupPageModel(IDatabaseRepository<DealerRegistration> dealerRegistrationDatabaseRepository, ILicenseClientService licenseClientService, ICloudService cloudService, ISystemLog systemLog, IInternetConnectionStatus connectionStatus)
        {
            _dealerRegistrationDatabaseRepository = dealerRegistrationDatabaseRepository;
            _licenseClientService = licenseClientService;
            _cloudService = cloudService;
            _systemLog = systemLog;
            _internetConnectionStatus = connectionStatus;
            // The constructor returns at once, and routing happens later when the background task
            // reaches a decision.
            System.Threading.Tasks.Task.Run(async () => { await InitializeAppStartup(); });
        }
        
        private async System.Threading.Tasks.Task InitializeAppStartup()
        {
            // A device id is generated once and kept in Preferences; a blank or whitespace stored
            // value is treated as absent and replaced with a new GUID.
            var deviceId = Preferences.Get("my_deviceId", string.Empty);
            if (String.IsNullOrWhiteSpace(deviceId)) {
                deviceId = Guid.NewGuid().ToString();
                Preferences.Set("my_deviceId", deviceId);
            }
            

            // Connectivity is checked first, so when offline no license logic runs and the user
            // lands on the error page with a connection message.
            var internetConnectionStatus = await _internetConnectionStatus.IsInternetConnected(true);
            if (!internetConnectionStatus.IsInternetConnectionOnline)
            {
                Device.BeginInvokeOnMainThread((async () =>
                {
                    // Constructing the named container registers it with FreshMvvm under that
                    // name, which is what SwitchOutRootNavigation looks up on the next line.
                    var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>("No connection to the Internet"), "RegistrationError");
                    CoreMethods.SwitchOutRootNavigation("RegistrationError");
                }));
                return;
            }
            try
            {
                var license = _licenseClientService.License;

                // These two statuses go straight to the error page, which is resolved with the
                // status itself as its init data.
                if (license.Status == LicenseStatus.InvalidDealer ||
                    license.Status == LicenseStatus.InvalidKeyType)
                {
                    Device.BeginInvokeOnMainThread((async () =>
                    {
                        var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>(license.Status), "RegistrationError");
                        CoreMethods.SwitchOutRootNavigation("RegistrationError");
                    }));
                    return;
                }

                // Trial conversion or upgrade needs a successful account login before the license
                // is re-registered. For example, UpgradeRequired with a successful login leads to
                // AutoValidateLicense, while a failed login leads to the error page.
                if (license.Status == LicenseStatus.TrialConversionRequired || license.Status ==
                    LicenseStatus.UpgradeRequired)
                {
                    //Check user is actually logged in as an Account first and log that in
                    var loggedInResult = await _cloudService.LoginAsync();
                    // Item1 of the login result is treated as the success flag.
                    if (!loggedInResult.Item1)
                    {
                        Device.BeginInvokeOnMainThread((async () =>
                        {
                            var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>(license.Status), "RegistrationError");
                            CoreMethods.SwitchOutRootNavigation("RegistrationError");
                        }));
                        return;
                    }
                    await AutoValidateLicense(license);
                    return;
                }
                
                if (_licenseClientService.IsRegistered)
                {
                    //Check user is actually logged in as an Account first and log that in
                    var loggedInResult = await _cloudService.LoginAsync();
                    if (!loggedInResult.Item1)
                    {
                        Device.BeginInvokeOnMainThread((async () =>
                        {
                            var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>(license.Status), "RegistrationError");
                            CoreMethods.SwitchOutRootNavigation("RegistrationError");
                        }));
                        return;
                    }
                    
                    // Registration is refreshed in the background without awaiting, so the user
                    // reaches the main page immediately whatever its outcome.
                    System.Threading.Tasks.Task.Run(() => LicenseValidationAsync(license));
                    
                    Device.BeginInvokeOnMainThread((async () =>
                    {
                        CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
                    }));
                }
                else
                {
                    // Installs that are not registered start the vessel registration flow instead.
                    Device.BeginInvokeOnMainThread((async () =>
                    {
                        var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<VesselAuthenticationPageModel>(), "VesselRegistration");
                        CoreMethods.SwitchOutRootNavigation("VesselRegistration");
                    })); 
                }

            }
            catch (Exception e)
            {
                // Any exception in the license or login steps is logged and mapped to a generic
                // registration-failure page.
                _systemLog.Error("Application.OnStart: Error validating license.");
                Device.BeginInvokeOnMainThread((async () =>
                {
                    var main = new FreshNavigationContainer(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>("License Registration failed"), "RegistrationError");
                    CoreMethods.SwitchOutRootNavigation("RegistrationError");
                }));
            }
        }

        /// <summary>
        /// Re-registers the license with its stored dealer number and key, and opens the main page
        /// only if the result is Valid. When offline, when the server is offline, or for any other
        /// status, it returns without navigating, leaving the current root in place.
        /// </summary>
        private async System.Threading.Tasks.Task AutoValidateLicense(License license)
        {
            var internetConnectionStatus = await _internetConnectionStatus.IsInternetConnected(true);
            if (!internetConnectionStatus.IsInternetConnectionOnline)
                return;
            if (internetConnectionStatus.ConnectionStatus == InternetConnectionStatusEnum.MercuryServerOffline) 
                return;
            license = await _licenseClientService.RegisterLicense(license.DealerNumber, license.LicenseKey)
                    .ConfigureAwait(false);
            if (license.Status == LicenseStatus.Valid)
            {
               Device.BeginInvokeOnMainThread((async () => 
               {
                   CoreMethods.SwitchOutRootNavigation("MainMasterDetail");
               }));
            }
        }
        
        /// <summary>
        /// Uses Xamarin.Essentials connectivity directly rather than the connection status service;
        /// without internet access it completes immediately without registering.
        /// </summary>
        private System.Threading.Tasks.Task LicenseValidationAsync(License license)
        {
            if (Connectivity.NetworkAccess != NetworkAccess.Internet)
                return System.Threading.Tasks.Task.CompletedTask;
            return _licenseClientService.RegisterLicense(license.DealerNumber, license.LicenseKey);
        }
    }
}
