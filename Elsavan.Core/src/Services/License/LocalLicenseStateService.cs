/*
 * Derives a license's Status from ordered checks that use the licensing library's
 * KeyValidationService, mutating the passed object in place. Each check returns on failure, so the
 * first failing check decides the status. The order is: missing fields, the license key, the
 * activation key against this device's stored id, a last validation date in the future, expiry,
 * and an overdue validation with its grace extension. UpdateLicenseState also rewrites
 * ExtensionLength, ValidationInterval, HardwareId and ExpirationDate along the way; it does not
 * save anything.
 */
using Elsavan.Core.Contracts;
using Mercury.Licensing.Infrastructure.Interfaces;
using Mercury.Licensing.Infrastructure.Services;
using System;
using Xamarin.Essentials;

namespace Elsavan.Core.Services.License
{
    public class LocalLicenseStateService : ILocalLicenseStateService
    {
        private readonly IKeyValidationService _keyValidationService;
        /// <summary>
        /// These values are written onto every license passed in, replacing whatever the license
        /// carried.
        /// </summary>
        private int _extensionLength = 5;
        private int _validationInterval = 45;

        /// <summary>
        /// Builds its own template, public-key and validation services rather than receiving them,
        /// so each instance has a separate validation service.
        /// </summary>
        public LocalLicenseStateService()
        {
            ILicenseTemplateService _serviceLicenseTemplate = new LicenseTemplateService();
            IPublicKeyService _servicePublicKey = new PublicKeyService();
            _keyValidationService = new KeyValidationService(_serviceLicenseTemplate, _servicePublicKey);
        }

        public void UpdateLicenseState(Models.License.License license)
        {
            // Assigned before any check, so even a NotRegistered license leaves with 5 and 45.
            license.ExtensionLength = _extensionLength;
            license.ValidationInterval = _validationInterval;

            // If any of the four values is null or empty, the status becomes NotRegistered and the
            // expiration date is not recomputed.
            if (string.IsNullOrEmpty(license.LicenseKey) || string.IsNullOrEmpty(license.ActivationKey) || string.IsNullOrEmpty(license.HardwareId) || string.IsNullOrEmpty(license.DealerNumber))
            {
                license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.NotRegistered;
                return;
            }

            if (!_keyValidationService.IsValidLicenseKey(license.LicenseKey))
            {
                license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.InvalidLicenseKey;
                return;
            }

            // Replaces the license's hardware id with the stored my_deviceId preference, or an
            // empty string if none is set. The emptiness check above tested the old value, so an
            // empty id can reach the activation check.
            license.HardwareId = Preferences.Get("my_deviceId", string.Empty);

            if (!_keyValidationService.IsValidActivationKey(license.ActivationKey, license.LicenseKey, license.HardwareId))
            {
                license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.InvalidActivationKey;
                return;
            }

            var expirationDate = _keyValidationService.GetExpirationDate(license.ActivationKey);
            // Moves the expiry to one minute before the next midnight, so an expiry at any time on
            // day D becomes 23:59 on D.
            expirationDate = expirationDate.Date.AddDays(1).AddMinutes(-1);
            license.ExpirationDate = expirationDate;

            // A last validation later than the current local time gives InvaliDateTime, before
            // expiry is looked at.
            if (license.LastValidationDate > DateTime.Now.ToLocalTime())
            {
                license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.InvaliDateTime;
                return;
            }

            if (license.IsExpired)
            {
                license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.ExpiredLicenseKey;
                return;
            }

            // The boundary is inclusive: with an interval of 45, 44 days since validation passes
            // to Valid, while 45 enters this branch.
            if (license.DaysSinceLastValidation >= _validationInterval)
            {
                // Grace applies only to an extension that is both used and not yet expired. An
                // unused or expired extension gives FailedValidation, and this method never sets
                // UsedExtension or ExtensionStartDate itself.
                if (license.UsedExtension && !license.IsExtensionExpired)
                {
                    // An extension start later than now gives InvaliDateTime rather than grace.
                    if (license.ExtensionStartDate > DateTime.Now)
                    {
                        license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.InvaliDateTime;
                        return;
                    }
                    else
                    {
                        license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.GraceValidationPeriod;
                        return;
                    }
                }
                else
                {
                    license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.FailedValidation;
                    return;
                }
            }

            // Reached only when every check above has passed.
            license.Status = Mercury.Licensing.Infrastructure.Models.LicenseStatus.Valid;
        }
    }
}
