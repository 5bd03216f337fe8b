/*
 * Runs the licence client service against an in-memory property manager and a log that discards
 * everything. All licence state lives in the dictionary that a test shares between its storage
 * services and clients. A client built over stored values judges them as it is constructed, so
 * each check builds a new client after saving. The date rules are checked on a licence object
 * alone.
 */
using System;
using System.Collections.Generic;
using Elsavan.Core.Contracts;
using Elsavan.Core.Services.License;
using Elsavan.Utility.SystemLog;
using Mercury.Licensing.Infrastructure.Models;
using Xunit;
using License = Elsavan.Core.Models.License.License;

namespace Elsavan.Tests
{
    public class CoreLicenseTests
    {
        class Properties : IPropertyManager
        {
            /// <summary>
            /// Returns null for keys never set, and setting a key again overwrites its value.
            /// </summary>
            readonly Dictionary<string, string> _values = new Dictionary<string, string>();
            public void SetProperty(string key, string value) => _values[key] = value;
            public string GetProperty(string key) => _values.TryGetValue(key, out var v) ? v : null;
        }

        class Log : ISystemLog
        {
            public void Error(string msg) { }
            public void Error(string msg, Exception ex) { }
            public void Debug(string msg) { }
            public void Info(string msg) { }
            public void Warn(string msg) { }
            public void Wtf(string msg) { }
            public void Wtf(string msg, Exception ex) { }
        }

        static LicenseClientService Client(IPropertyManager properties) =>
            new LicenseClientService(null, new LocalLicenseStateService(), new Log(),
                new LicenseStorageService(new Log(), properties), new DealerInfoStorageService(new Log(), properties));

        [Fact]
        public void StoredLicenceIsJudgedOnLoad_NothingStoredIsNotRegistered_RefusedKeyIsInvalid()
        {
            var properties = new Properties();
            var empty = Client(properties);
            Assert.Equal(LicenseStatus.NotRegistered, empty.License.Status);
            Assert.Equal(45, empty.License.ValidationInterval);
            Assert.False(empty.IsRegistered);

            var license = new License { DealerNumber = "12345", LicenseKey = "AAAAA-BBBBB-CCCCC", ActivationKey = "ACT", HardwareId = "HW", Status = LicenseStatus.Success };
            new LicenseStorageService(new Log(), properties).Save(license);
            var stored = Client(properties);
            // A stored licence with Success status and an activation key does not load as saved;
            // the new client reports it as InvalidLicenseKey.
            Assert.Equal(LicenseStatus.InvalidLicenseKey, stored.License.Status);
            Assert.False(stored.IsRegistered);

            // Without an activation key, the same stored data loads as not registered.
            license.ActivationKey = null;
            new LicenseStorageService(new Log(), properties).Save(license);
            Assert.Equal(LicenseStatus.NotRegistered, Client(properties).License.Status);
        }

        [Fact]
        public void VerifyLicenseKeyRefusesAKeyAsAnInvalidLicenseKey()
        {
            var client = Client(new Properties());
            Assert.Equal((false, LicenseStatus.InvalidLicenseKey), client.VerifyLicenseKey("ABCDE-12345-FGHIJ-67890-KLMNO"));
            Assert.False(client.IsValidLicenseKey("ABCDE-12345-FGHIJ-67890-KLMNO"));
        }

        [Fact]
        public void LicenceDateRules()
        {
            var license = new License
            {
                LastValidationDate = DateTime.Now.AddDays(-12),
                ValidationInterval = 30,
                ExpirationDate = DateTime.Now.AddDays(10).AddHours(1),
                ExtensionStartDate = new DateTime(2024, 6, 3, 14, 0, 0),
                ExtensionLength = 7
            };
            // Twelve days since the last validation against a thirty-day interval leaves eighteen.
            Assert.Equal(18, license.DaysRemainingUntilValidationRequired);
            Assert.Equal(license.LastValidationDate.AddDays(30), license.ValidationRequiredByDate);
            Assert.False(license.IsExpired);
            // DaysLeft stays 0 until the status is Valid. After that, the extra hour beyond ten
            // days still counts as ten.
            Assert.Equal(0, license.DaysLeft);
            license.Status = LicenseStatus.Valid;
            Assert.Equal(10, license.DaysLeft);
            // Seven days after the extension start, at 23:59.
            Assert.Equal(new DateTime(2024, 6, 10, 23, 59, 0), license.ExtensionExpirationDate);

            license.Status = LicenseStatus.Extended;
            Assert.False(license.IsExtensionExpired);
            license.UsedExtension = true;
            // Once the extension is marked used, it counts as expired whatever its dates say.
            Assert.True(license.IsExtensionExpired);
            Assert.Equal(0, license.ExtensionDaysRemaining);
            // Restarting the extension now gives back the full seven days, even with UsedExtension
            // still set.
            license.ExtensionStartDate = DateTime.Now;
            Assert.Equal(7, license.ExtensionDaysRemaining);

            // A minute in the past is enough for the licence to count as expired.
            license.ExpirationDate = DateTime.Now.AddMinutes(-1);
            Assert.True(license.IsExpired);
        }
    }
}
