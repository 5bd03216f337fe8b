/*
 * Exercises the app's real database file. Rows are saved by id, updated in place by saving again,
 * and deleted. A licence is written through the property manager, read back field for field, then
 * cleared back to the unregistered default. HeadlessPlatform.Init runs before every request for
 * the connection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Core.Services.License;
using Elsavan.Database;
using Elsavan.Database.Models;
using Elsavan.Droid.Device;
using Mercury.Licensing.Infrastructure.Models;
using Xamarin.Forms.Headless;
using Xunit;
using License = Elsavan.Core.Models.License.License;

namespace Elsavan.Tests
{
    // The app's database file lies in the documents folder of the test run's HOME (AppHost).
    [Collection("App")]
    public class DatabaseTests
    {
        static IElsavanDatabaseConnection Connection()
        {
            HeadlessPlatform.Init();
            return ElsavanDatabaseConnection.Current();
        }

        [Fact]
        public async Task RepositorySavesListsAndDeletesRowsInTheDatabaseFile()
        {
            var repository = ElsavanDatabaseRepository<WiFiNetwork>.Current(Connection());
            var home = new WiFiNetwork { Id = Guid.NewGuid(), Ssid = "Home", BSSID = "aa:bb:cc:00:00:01", PriorityIndex = 1 };
            var dock = new WiFiNetwork { Id = Guid.NewGuid(), Ssid = "Dock", BSSID = "aa:bb:cc:00:00:02", PriorityIndex = 2 };
            await repository.Save(home);
            await repository.Save(dock);
            home.PriorityIndex = 3;
            await repository.Save(home);

            // Filters to this test's two ids, since the shared file may hold rows written by other
            // tests.
            var rows = (await repository.GetItems()).Where(t => t.Id == home.Id || t.Id == dock.Id).ToList();
            // Exactly two rows come back, so saving home again updated its row rather than adding
            // one. OrderBy on the bool puts Home (false) before Dock.
            Assert.Equal(new[] { ("Home", 3), ("Dock", 2) }, rows.OrderBy(t => t.Ssid == "Dock").Select(t => (t.Ssid, t.PriorityIndex)));
            Assert.True(File.Exists(Path.Combine(Environment.GetEnvironmentVariable("HOME"), "Documents", "database", "Elsavan.db3")));

            await repository.DeleteItem(home.Id);
            var left = await repository.GetItems();
            Assert.DoesNotContain(left, t => t.Id == home.Id);
            Assert.Contains(left, t => t.Id == dock.Id);
            // Removes the remaining row so the file is left as it was found.
            await repository.DeleteItem(dock.Id);
        }

        [Fact]
        public void LicenceStorageSavesAndLoadsALicenceThroughThePropertyManager_AndClears()
        {
            var storage = new LicenseStorageService(new SystemLog_Android(), PropertyManager.Current(Connection()));
            var culture = CultureInfo.CurrentCulture;
            try
            {
                // A day-first culture writes and reads the same dates.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");
                storage.Save(new License
                {
                    DealerNumber = "12345", LicenseKey = "AAAAA-BBBBB", ActivationKey = "ACT", HardwareId = "HW",
                    ExpirationDate = new DateTime(2027, 3, 31), LastValidationDate = new DateTime(2026, 12, 1),
                    ExtensionLength = 7, ValidationInterval = 45, Status = LicenseStatus.Valid, UsedExtension = true,
                    ExtensionStartDate = new DateTime(2026, 12, 2)
                });

                var loaded = storage.Load();
                Assert.Equal(("12345", "AAAAA-BBBBB", "ACT", "HW"), (loaded.DealerNumber, loaded.LicenseKey, loaded.ActivationKey, loaded.HardwareId));
                Assert.Equal((new DateTime(2027, 3, 31), new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)),
                    (loaded.ExpirationDate, loaded.LastValidationDate, loaded.ExtensionStartDate));
                Assert.Equal((7, 45, LicenseStatus.Valid, true), (loaded.ExtensionLength, loaded.ValidationInterval, loaded.Status, loaded.UsedExtension));
            }
            finally
            {
                // The culture is restored and the stored licence cleared even when an assertion
                // fails.
                CultureInfo.CurrentCulture = culture;
                storage.Clear();
            }
            // After Clear, loading gives a licence with no dealer and NotRegistered status.
            var cleared = storage.Load();
            Assert.Equal((null, LicenseStatus.NotRegistered), (cleared.DealerNumber, cleared.Status));
        }
    }
}
