/*
 * Persists a License as separate string properties through IPropertyManager, one fixed key per
 * field, and rebuilds it field by field on Load. Values that are missing when loaded fall back to
 * defaults: null strings, DateTime.MinValue dates, zero counts, false, and NotRegistered status.
 * Clear sets all eleven keys to null, so a later Load yields that default license. Save and Load
 * log a failure and rethrow it, so callers still see the exception.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.License;
using Elsavan.Utility.SystemLog;
using System;
using System.Globalization;

namespace Elsavan.Core.Services.License
{
    /// <summary>
    /// Has no memory of its own; each Save and Load reads or writes the property store directly, so
    /// the store is the only copy of the license.
    /// </summary>
    public class LicenseStorageService : ILocalStorageService<Models.License.License>
    {
        private readonly IPropertyManager _helper;
        private readonly ISystemLog _systemLog;
        private const string Prefix = "License";
        private readonly string _dealerNumberKey = "LicenseDealerNumber";
        private readonly string _licenseKeyKey = "LicenseDealerLicenseKey";
        private readonly string _activationKeyKey = "LicenseActivationKey";
        private readonly string _hardwareIdKey = "LicenseHardwareId";
        private readonly string _expirationDateKey = "LicenseExpirationDate";
        private readonly string _lastValidationDateKey = "LicenseLastValidationDate";
        private readonly string _extensionLengthKey = "LicenseExtensionLength";
        private readonly string _validationIntervalKey = "LicenseValidationInterval";
        private readonly string _statusKey = "LicenseDealerStatus";
        private readonly string _usedExtensionKey = "LicenseUsedExtension";
        private readonly string _extensionStartDateKey = "LicenseExtensionStartDate";

        public LicenseStorageService(ISystemLog systemLog, IPropertyManager helper)
        {
            _systemLog = systemLog;
            _helper = helper;
        }

        /// <summary>
        /// Writes null for every key, which Load then treats as missing, giving a NotRegistered
        /// license with default dates and counts.
        /// </summary>
        public void Clear()
        {
            _helper.SetProperty(_dealerNumberKey, null);
            _helper.SetProperty(_licenseKeyKey, null);
            _helper.SetProperty(_activationKeyKey, null);
            _helper.SetProperty(_hardwareIdKey, null);
            _helper.SetProperty(_expirationDateKey, null);
            _helper.SetProperty(_lastValidationDateKey, null);
            _helper.SetProperty(_extensionLengthKey, null);
            _helper.SetProperty(_validationIntervalKey, null);
            _helper.SetProperty(_statusKey, null);
            _helper.SetProperty(_usedExtensionKey, null);
            _helper.SetProperty(_extensionStartDateKey, null);
        }

        /// <summary>
        /// Writes all fields in sequence without a transaction; an exception partway leaves earlier
        /// keys already updated.
        /// </summary>
        public void Save(Models.License.License license)
        {
            try
            {
                _helper.SetProperty(_dealerNumberKey, license.DealerNumber);
                _helper.SetProperty(_licenseKeyKey, license.LicenseKey);
                _helper.SetProperty(_activationKeyKey, license.ActivationKey);
                _helper.SetProperty(_hardwareIdKey, license.HardwareId);
                // Dates are written as MM/dd/yyyy in the invariant culture, which drops the time of
                // day; a 23:59 expiration reads back as midnight of the same day.
                _helper.SetProperty(_expirationDateKey, license.ExpirationDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                _helper.SetProperty(_lastValidationDateKey, license.LastValidationDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
                _helper.SetProperty(_extensionLengthKey, license.ExtensionLength.ToString());
                _helper.SetProperty(_validationIntervalKey, license.ValidationInterval.ToString());
                // Stores the enum's integer value, so renumbering LicenseStatus would change what
                // previously saved values mean.
                _helper.SetProperty(_statusKey, ((int)(license.Status)).ToString());
                // bool.ToString writes True or False, which bool.Parse accepts on Load.
                _helper.SetProperty(_usedExtensionKey, license.UsedExtension.ToString());
                _helper.SetProperty(_extensionStartDateKey, license.ExtensionStartDate.ToString("MM/dd/yyyy", CultureInfo.InvariantCulture));
            }
            catch (Exception)
            {
                // Logs, then rethrows with throw so the original stack trace is kept.
                _systemLog.Error("LicenseStorageService.Save: Error saving license data to Realm.");
                throw;
            }
        }
        /// <summary>
        /// Rebuilds a License from whatever keys exist; a present but malformed value makes the
        /// matching Parse throw, which is logged and rethrown.
        /// </summary>
        public Models.License.License Load()
        {
            try
            {
                // String fields are passed through as stored, so a missing key leaves that
                // property null.
                var dealerNumber = _helper.GetProperty(_dealerNumberKey);
                var licenseKey = _helper.GetProperty(_licenseKeyKey);
                var activationKey = _helper.GetProperty(_activationKeyKey);
                var hardwareId = _helper.GetProperty(_hardwareIdKey);
                // A missing key gives DateTime.MinValue; dates are read in the invariant culture
                // they are written in, whatever the current one.
                var expirationDate = _helper.GetProperty(_expirationDateKey) != null ? DateTime.Parse(_helper.GetProperty(_expirationDateKey), CultureInfo.InvariantCulture) : new DateTime();
                var validationDate = _helper.GetProperty(_lastValidationDateKey) != null ? DateTime.Parse(_helper.GetProperty(_lastValidationDateKey), CultureInfo.InvariantCulture) : new DateTime();
                // A missing value gives 0; a present value that is not an integer throws
                // FormatException.
                var extensionLength = _helper.GetProperty(_extensionLengthKey) != null ? int.Parse(_helper.GetProperty(_extensionLengthKey)) : 0;
                var validationInterval = _helper.GetProperty(_validationIntervalKey) != null ? int.Parse(_helper.GetProperty(_validationIntervalKey)) : 0;
                // A missing status gives NotRegistered. An unknown stored integer is cast without
                // error and yields an undefined enum value.
                var status = _helper.GetProperty(_statusKey) != null ? int.Parse(_helper.GetProperty(_statusKey)) : (int)Mercury.Licensing.Infrastructure.Models.LicenseStatus.NotRegistered;
                var usedExtension = _helper.GetProperty(_usedExtensionKey) != null ? bool.Parse(_helper.GetProperty(_usedExtensionKey)) : false;
                // default here is DateTime.MinValue, the same as the new DateTime() used for the
                // other dates.
                var extensionStartDate = _helper.GetProperty(_extensionStartDateKey) != null ? DateTime.Parse(_helper.GetProperty(_extensionStartDateKey), CultureInfo.InvariantCulture) : default;

                return new Models.License.License()
                {
                    DealerNumber = dealerNumber,
                    LicenseKey = licenseKey,
                    ActivationKey = activationKey,
                    HardwareId = hardwareId,
                    ExpirationDate = expirationDate,
                    LastValidationDate = validationDate,
                    ExtensionLength = extensionLength,
                    ValidationInterval = validationInterval,
                    Status = (Mercury.Licensing.Infrastructure.Models.LicenseStatus)status,
                    UsedExtension = usedExtension,
                    ExtensionStartDate = extensionStartDate
                };
            }
            catch (Exception)
            {
                _systemLog.Error("LicenseStorageService.Load: Error reading license data from Realm.");
                throw;
            }
        }        
    }
}
