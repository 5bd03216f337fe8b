/*
 * Starts the app with the test server up, expecting vessel authentication, then with it stopped,
 * expecting the registration error page.
 */
using Elsavan.Pages;
using Elsavan.Utility.Globalization.Resx;
using Xamarin.Forms.Headless;
using Xunit;

namespace Elsavan.Tests
{
    [Collection("App")]
    public class StartupTests
    {
        [Fact]
        public void WithNoLicenceStoredStartupEndsOnVesselRegistration_AndWithTheServerDownOnTheErrorPage()
        {
            AppHost.StartServer();
            AppHost.StartApp();
            AppHost.WaitForPage<VesselAuthenticationPage>();

            AppHost.StopServer();
            AppHost.StartApp();
            var page = AppHost.WaitForPage<RegistrationErrorPage>();
            // Page texts are read through HeadlessPlatform.Invoke and must include the connection
            // message.
            Assert.Contains("No connection to the Internet", HeadlessPlatform.Invoke(() => HeadlessPlatform.Texts(page)));
        }
    }
}
