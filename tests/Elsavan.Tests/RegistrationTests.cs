/*
 * Exercises licence registration through the app against a test licensing server. It covers the
 * vessel registration form's refusals, the registration error page, and the licence page reached
 * from About. Submit fills the form and presses its only button, Shows waits until the page shows
 * texts with no popup over it, and Tap runs a command through the tap gesture bound to it. Closing
 * the error page ends the process, so that case runs in a child process started with this assembly
 * as its startup hook.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.License;
using Elsavan.PageModels;
using Elsavan.Pages;
using Elsavan.Utility.Globalization.Resx;
using FreshMvvm;
using Mercury.Licensing.Infrastructure.Models;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;
using static Elsavan.Tests.AppHost;

namespace Elsavan.Tests
{
    [Collection("App")]
    public class RegistrationTests
    {
        /// <summary>
        /// The first Entry is the dealer number and the second the licence key; the page must have
        /// exactly one button.
        /// </summary>
        static void Submit(Page page, string dealerNumber, string licenseKey) => HeadlessPlatform.Invoke(() =>
        {
            var entries = HeadlessPlatform.Find<Entry>(page);
            entries[0].Text = dealerNumber;
            entries[1].Text = licenseKey;
            HeadlessPlatform.Find<Button>(page).Single().SendClicked();
        });

        // Waits until the page shows the text with no activity popup left over it.
        static void Shows(Page page, params string[] texts) =>
            Assert.True(HeadlessPlatform.WaitUntil(() => HeadlessPlatform.Popups.Count == 0 &&
                texts.All(HeadlessPlatform.Texts(page).Contains), AppHost.Timeout),
                string.Join(" | ", HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(page))));

        // Taps the element of the page whose tap gesture runs the command.
        static void Tap(Page page, ICommand command) => HeadlessPlatform.Invoke(() =>
            HeadlessPlatform.Find<View>(page).SelectMany(v => v.GestureRecognizers.OfType<TapGestureRecognizer>())
                .First(t => t.Command == command).Command.Execute(null));

        [Fact]
        public void VesselRegistrationRefusesEmptyFieldsAnyKeyAndNoInternet_SubmitWorksAgainEachTime()
        {
            // The server runs before the app starts, so registration requests have somewhere to
            // go.
            AppHost.StartServer();
            AppHost.StartApp();
            var page = AppHost.WaitForPage<VesselAuthenticationPage>();

            // An empty field is refused with no request sent.
            Submit(page, "12345", "");
            Shows(page, "Dealer number and license key are required.");
            // A licence key in the right shape that the server refuses.
            Submit(page, "12345", "ABCDE12345FGHIJ67890KLMNO");
            Shows(page, AppResources.InvalidLicenseKey);
            // With the server stopped, the same submission must report no internet connection.
            AppHost.StopServer();
            Submit(page, "12345", "ABCDE12345FGHIJ67890KLMNO");
            Shows(page, AppResources.NoConnectionToTheInternet);
            // After three failures the form still validates, showing that Submit works each time.
            Submit(page, "", "ABCDE12345FGHIJ67890KLMNO");
            Shows(page, "Dealer number and license key are required.");
            Assert.Empty(HeadlessPlatform.Errors);
        }

        [Fact]
        public void RegistrationErrorPageShowsTheStatusOrTextItOpensWith_CloseEndsTheApp()
        {
            AppHost.StartApp();
            // A LicenseStatus value is shown as its own text (InvalidDealer as "Invalid Dealer
            // Number", NotFound as its name), while a string is shown as given.
            foreach (var (data, text) in new (object, string)[] { (LicenseStatus.InvalidDealer, "Invalid Dealer Number"), (LicenseStatus.NotFound, "NotFound"), ("License Registration failed", "License Registration failed") })
                Assert.Contains(text, HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(FreshPageModelResolver.ResolvePageModel<RegistrationErrorPageModel>(data))));

            // Close ends the process, so it is pressed in a child process (StartupHook below).
            var dll = typeof(RegistrationTests).Assembly.Location;
            // Runs the test assembly itself, with its output redirected so the child's line can be
            // read.
            var start = new ProcessStartInfo("dotnet", $"exec \"{dll}\"") { UseShellExecute = false, RedirectStandardOutput = true };
            // The runtime calls StartupHook.Initialize before the program's entry point, so the
            // child only does what the hook does.
            start.Environment["DOTNET_STARTUP_HOOKS"] = dll;
            using (var child = Process.Start(start))
            {
                // Reading to the end before waiting keeps the child from blocking on a full output
                // pipe.
                Assert.Contains("Pressing Close", child.StandardOutput.ReadToEnd());
                Assert.True(child.WaitForExit(60000));
                // Exit code 0 means Close ended the process; the hook's own fallback exits with 1.
                Assert.Equal(0, child.ExitCode);
            }
        }

        [Fact]
        public void LicencePageShowsStoredDealerDetails_ValidateAndReleaseAreRefused_BackReturnsToAbout()
        {
            // Checks that the licence page shows stored dealer details, that validate and release
            // are refused without leaving the page, and that back returns to About.
            AppHost.StartServer();
            AppHost.StartApp();
            AppHost.WaitForPage<VesselAuthenticationPage>();
            // What LicenseClientService stores after a successful registration.
            HeadlessPlatform.Invoke(() =>
            {
                // The hardware ID is read from the my_deviceId preference the app keeps.
                FreshIOC.Container.Resolve<ILocalStorageService<License>>().Save(new License
                {
                    DealerNumber = "12345", LicenseKey = "ABCDE-12345-FGHIJ-67890-KLMNO", ActivationKey = "ACTIVATION",
                    HardwareId = Preferences.Get("my_deviceId", ""), Status = LicenseStatus.Success, LastValidationDate = new DateTime(2026, 3, 7)
                });
                FreshIOC.Container.Resolve<ILocalStorageService<DealerInfoResponse>>().Save(new DealerInfoResponse
                { DealerName = "Harbour Marine", Address1 = "1 Quay Street", City = "Fond du Lac", State = "WI", Zip = "54935" });
            });
            // The check stays in force: the app starts on vessel registration; the test goes on behind it.
            StartAtMainMenu();
            // Opens the menu and chooses About by its localized text instead of by index.
            HeadlessPlatform.Invoke(() =>
            {
                App.MainMasterDetailNavigationContainer.IsPresented = true;
                var menu = HeadlessPlatform.Find<CollectionView>(App.MainMasterDetailNavigationContainer.Master).Single();
                menu.SelectedItem = ((CustomMasterPageModel)menu.BindingContext).MasterPageOptions.Single(o => o.MainText == AppResources.About);
            });
            var about = AppHost.WaitForPage<AboutPage>();
            // The licence info link is reached through the tap gesture bound to its command.
            Tap(about, ((AboutPageModel)about.BindingContext).LicenseInfoCommand);

            var page = AppHost.WaitForPage<LicensePage>();
            var model = (LicensePageModel)page.BindingContext;
            var details = new[] { "12345", "Harbour Marine", "1 Quay Street", "Fond du Lac", "WI", "54935", "ABCDE-12345-FGHIJ-67890-KLMNO" };
            // Besides the details, the page shows the stored last validation date in its own
            // format.
            Shows(page, details.Append("03/07/2026").ToArray());
            // Sign-in fails offline before the server is asked; the refused licence then gives the date.
            Tap(page, model.ValidateCommand);
            // Validate fails, yet the details stay shown.
            Shows(page, details);
            Tap(page, model.ReleaseCommand);
            // Release is refused too, and the details stay shown.
            Shows(page, details);
            // Neither command navigated away from the licence page.
            Assert.Same(page, AppHost.WaitForPage<LicensePage>());
            Tap(page, model.BackCommand);
            AppHost.WaitForPage<AboutPage>();
            Assert.Empty(HeadlessPlatform.Errors);
        }
    }
}

// The child process of the Close test: started with this assembly as its startup hook, it starts
// the app with no server reachable, which ends on the registration error page, and presses Close.
internal class StartupHook
{
    /// <summary>
    /// Runs in the child process before its entry point.
    /// </summary>
    public static void Initialize()
    {
        Elsavan.Tests.AppHost.StartApp();
        var page = Elsavan.Tests.AppHost.WaitForPage<Elsavan.Pages.RegistrationErrorPage>();
        // Written just before Close is pressed, so the parent knows the child got this far; the
        // flush pushes it out before the process can end.
        Console.WriteLine("Pressing Close");
        Console.Out.Flush();
        Xamarin.Forms.Headless.HeadlessPlatform.Invoke(() => Xamarin.Forms.Headless.HeadlessPlatform.Find<Xamarin.Forms.Button>(page).Single().SendClicked());
        // If Close does not end the process within the timeout, the child exits with 1 and the
        // parent's assert fails.
        System.Threading.Thread.Sleep(Elsavan.Tests.AppHost.Timeout);
        Environment.Exit(1);
    }
}
