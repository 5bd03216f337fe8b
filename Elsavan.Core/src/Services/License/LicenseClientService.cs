/*
 * Manages this device's license record. It loads the record lazily from local storage, registers
 * it with the cloud service, grants an offline extension and releases it. Registration and release
 * build a LicenseRequest from the cached license, the cloud service's user profile and the app
 * version, then send it through ICloudService. The replies update the cached _license and its
 * stored copy. Key checks run through a KeyValidationService that the constructor creates.
 */
using System;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.License;
using Elsavan.Core.Services.Cloud;
using Elsavan.Utility;
using Elsavan.Utility.SystemLog;
using Mercury.Licensing.Infrastructure.Interfaces;
using Mercury.Licensing.Infrastructure.Models;
using Mercury.Licensing.Infrastructure.Services;
using Xamarin.Essentials;

namespace Elsavan.Core.Services.License
{ 
    using License = Elsavan.Core.Models.License.License;

    public class LicenseClientService : ILicenseClientService
    {
        /// <summary>
        /// Cached license shared by every member; null until the License property is first read,
        /// and replaced with a blank record by a successful release.
        /// </summary>
        private License _license;

        private readonly ICloudService _cloudService;
        private readonly IKeyValidationService _keyValidationService;
        private readonly ILocalStorageService<License> _licenseStorageService;
        private readonly ILocalStorageService<DealerInfoResponse> _dealerInfoStorageService;
        private readonly ILocalLicenseStateService _licenseStateService;
        private readonly ISystemLog _systemLog;

        public LicenseClientService(ICloudService cloudService,
            ILocalLicenseStateService licenseStateService,
            ISystemLog systemLog,
            ILocalStorageService<License> localLicense,
            ILocalStorageService<DealerInfoResponse> localDealer)
        {
            _cloudService = cloudService;
            _licenseStorageService = localLicense;
            _dealerInfoStorageService = localDealer;
            _licenseStateService = licenseStateService;
            _systemLog = systemLog;

            ILicenseTemplateService licenseTemplateService = new LicenseTemplateService();
            IPublicKeyService publicKeyService = new PublicKeyService();
            // The key validator is created here from a template service and a public key service,
            // not injected like the other dependencies.
            _keyValidationService = new KeyValidationService(licenseTemplateService, publicKeyService);
        }

        public License License
        {
            get
            {
                // Loads at most once per cache; if storage returns null, a new License with
                // default values is cached, and the state service is told about whichever record
                // was loaded.
                if (_license == null)
                {
                    _license = _licenseStorageService.Load() ?? new License();
                    _licenseStateService.UpdateLicenseState(_license);
                }

                return _license;
            }
        }

        /// <summary>
        /// NetworkError counts as registered; Extend sets this status, so an extended license still
        /// reports as registered.
        /// </summary>
        public bool IsRegistered => License.Status == LicenseStatus.Success || License.Status == LicenseStatus.NetworkError;

        public async Task<License> RegisterLicense(string dealerNumber, string licenseKey)
        {
            try
            {
                // BuildRequest reads License, which may trigger the lazy load, and it writes the
                // hardware id into the cached record.
                var request = BuildRequest(dealerNumber, licenseKey);

                var cloud = await _cloudService.RegisterLicense(request);

                if (cloud == null)
                {
                    // A null reply returns a separate Error license; the cached and stored records
                    // are left untouched.
                    return new License() {Status = LicenseStatus.Error};
                }


                // These fields are copied into the cache before the status is checked, so failing
                // statuses also change the in-memory record even though it is not saved.
                License.DealerNumber = dealerNumber;
                License.LicenseKey = licenseKey;
                License.ActivationKey = cloud.ActivationKey;
                License.Status = cloud.Status;

                if (cloud.Status == LicenseStatus.Success)
                {
                    // The server's UTC time is converted to local time and cut to its date.
                    License.LastValidationDate = cloud.ServerDateUTC.ToLocalTime().Date;
                    License.UsedExtension = false;

                    _licenseStorageService.Save(License);
                    _licenseStateService.UpdateLicenseState(_license);

                    // Runs after the license is saved; if the dealer lookup throws, the catch logs
                    // and rethrows even though the license is already stored.
                    await GetDealerInfo(dealerNumber, cloud.ActivationKey);
                    return License;
                }

                if (cloud.Status == LicenseStatus.Revoked ||
                    cloud.Status == LicenseStatus.InvalidKey ||
                    cloud.Status == LicenseStatus.Halted ||
                    cloud.Status == LicenseStatus.NotFound ||
                    cloud.Status == LicenseStatus.ExpiredEval ||
                    cloud.Status == LicenseStatus.Timeout ||
                    cloud.Status == LicenseStatus.NoActivation ||
                    cloud.Status == LicenseStatus.MachineNotActivated ||
                    cloud.Status == LicenseStatus.VerificationCode)
                {
                    // Only the stored copy is cleared; the cache keeps the new values until
                    // release or restart. Other statuses, such as Error or NetworkError, leave
                    // storage as it was.
                    _licenseStorageService.Clear();
                }

                return License;
            }
            catch (Exception)
            {
                // Only a fixed message is logged; throw; then rethrows the original exception with
                // its stack trace.
                _systemLog.Error("LicenseClientService.RegisterLicense: Error registering license.");
                throw;
            }
        }
        
        public (bool, LicenseStatus) VerifyLicenseKey(string licenseKey)
        {
            var isValid = _keyValidationService.IsValidLicenseKey(licenseKey);
            if (!isValid)
            {
                return (false, LicenseStatus.InvalidKey);
            }
            // A valid key returns (true, Error), so callers must read the bool, not the status.
            return (true, LicenseStatus.Error);
        }

        private async Task GetDealerInfo(string dealerNumber, string activationKey)
        {
            var dealerInfo = await _cloudService.GetDealerInfo(dealerNumber, activationKey);

            if (dealerInfo != null)
            {
                _dealerInfoStorageService.Save(dealerInfo);
            }
        }

        public License Extend()
        {
            License.UsedExtension = true;
            // The state service is not notified here, unlike in the load and registration paths.
            License.Status = LicenseStatus.NetworkError; 
            License.ExtensionStartDate = DateTime.Now;
            _licenseStorageService.Save(License);
            return License;
        }

        public async Task<bool> ReleaseLicense()
        {
            var request = BuildRequest();

            var released = await _cloudService.ReleaseLicense(request);

            if (released)
            {
                // On a false reply the cache and stored copy are both kept.
                _license = new License();
                _licenseStorageService.Clear();
            }

            return released;
        }

        public bool IsValidLicenseKey(string licenseKey)
        {
            return _keyValidationService.IsValidLicenseKey(licenseKey);
        }

        #region Private methods

        private Mercury.Licensing.Infrastructure.Models.Version GetAppVersion()
        {
            // The last character is dropped before parsing, and only Major, Minor and Build are
            // passed on; Build is -1 if the string has only two parts.
            var sysVersion = new System.Version(_cloudService.AppVersion.TrimLastCharacter());
            var mercuryVersion = new Mercury.Licensing.Infrastructure.Models.Version(sysVersion.Major, sysVersion.Minor, sysVersion.Build);
            return mercuryVersion;
        }

        private LicenseRequest BuildRequest(string dealerNumber, string licenseKey)
        {
            // Empty string if the preference is missing; the value is kept on the cached license
            // so the release request reuses it.
            License.HardwareId = Preferences.Get("my_deviceId", string.Empty);

            var request = new LicenseRequest
            {
                ActivationKey = License.ActivationKey,
                MachineName = _cloudService.UserProfile.UserId,
                DealerNumber = dealerNumber,
                LicenseKey = licenseKey,
                HardwareId = License.HardwareId,
                Version = GetAppVersion(),
                ProductCode = CloudConstants.LicensingProductCode
            };

            return request;
        }

        private LicenseRequest BuildRequest()
        {
            // Release takes the dealer number, keys and hardware id from the cached license rather
            // than from parameters.
            var lmsUser = _cloudService.UserProfile.Email;

            var request = new LicenseRequest
            {
                ActivationKey = License.ActivationKey,
                MachineName = lmsUser,
                DealerNumber = License.DealerNumber,
                LicenseKey = License.LicenseKey,
                HardwareId = License.HardwareId,
                Version = GetAppVersion(),
                ProductCode = CloudConstants.LicensingProductCode
            };

            return request;
        }

        #endregion
    }
}
