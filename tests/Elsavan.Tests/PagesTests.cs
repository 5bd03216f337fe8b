/*
 * Resolves every page in the Elsavan.Pages namespace from its page model through FreshMvvm,
 * supplying init data where a page model needs it. It checks that each page has the expected type,
 * is bound to its model, and produces no binding warnings. It then checks that a popup pushed with
 * a separate page type is bound to, and initialised by, its page model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elsavan.Database.Models;
using Elsavan.Models;
using Elsavan.PageModels;
using Elsavan.Pages;
using Elsavan.Utility;
using FreshMvvm;
using Mercury.Licensing.Infrastructure.Models;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xamarin.Forms.Internals;
using Xunit;

namespace Elsavan.Tests
{
    [Collection("App")]
    public class PagesTests
    {
        /// <summary>
        /// Collects Xamarin.Forms log warnings in the "Binding" category, which is where failed
        /// bindings are reported. The list is locked because warnings can be logged from more than
        /// one thread.
        /// </summary>
        class BindingLog : LogListener
        {
            public readonly List<string> Failures = new List<string>();
            public override void Warning(string category, string message)
            {
                if (category == "Binding")
                    lock (Failures)
                        Failures.Add(message);
            }
        }

        [Fact]
        public async Task EveryPageResolvedFromItsPageModelLoadsWithItsBindings()
        {
            AppHost.StartApp();
            // Shared test data for the init-data factories below.
            var device = new CalistoDevice { Id = Guid.NewGuid(), Name = "TortaTro CONNECT 001", SerialNumber = "EM-001", Address = "00:11:22:33:44:55" };
            var network = new WiFiNetwork { Id = Guid.NewGuid(), Ssid = "Marina", BSSID = "aa:bb:cc:dd:ee:ff" };
            // Init data for each page model that needs it; every other page model gets null. The
            // factories are called on the UI thread.
            var initData = new Dictionary<Type, Func<object>>
            {
                [typeof(ConfigurationSelectionPageModel)] = () => new Tuple<string, string>("EM-001", device.Name),
                [typeof(ConnectedModulePageModel)] = () => new Tuple<CalistoDevice, WiFiNetwork>(device, network),
                [typeof(EnterWiFiNetworkManuallyPopupPageModel)] = () => new EnterWiFiPasswordPopupPageOptions { WiFiNetwork = network },
                [typeof(EnterWiFiPasswordPopupPageModel)] = () => new EnterWiFiPasswordPopupPageOptions { WiFiNetwork = network },
                [typeof(ModuleWiFiManagementPageModel)] = () => device,
                [typeof(RegistrationErrorPageModel)] = () => LicenseStatus.NotFound,
                [typeof(SelectCalistoModuleWiFiPageModel)] = () => new TitlePopupDecisionOptions { SelectedCalistoDevice = device, AvailableWiFiNetworks = new List<WiFiNetwork> { network } },
                [typeof(WebChatBotConfigurationPageModel)] = () => ("EM-001", "conversation"),
                [typeof(CommunicationPageModel)] = () => FreshIOC.Container.Resolve<ScanPageModel>(),
            };
            // Every Page type in the pages namespace; the ScanPage check guards against an empty
            // or wrong selection.
            var pages = typeof(App).Assembly.GetTypes().Where(t => t.Namespace == "Elsavan.Pages" && typeof(Page).IsAssignableFrom(t)).ToList();
            Assert.Contains(pages, t => t.Name == "ScanPage");
            var log = new BindingLog();
            // Listening starts before any page is resolved, so warnings from every page are
            // caught.
            Log.Listeners.Add(log);
            try
            {
                foreach (var pageType in pages)
                {
                    // A page XPage needs a model XPageModel. With throwOnError true, a page
                    // lacking one fails the test.
                    var pageModelType = typeof(App).Assembly.GetType("Elsavan.PageModels." + pageType.Name + "Model", true);
                    var data = initData.TryGetValue(pageModelType, out var make) ? HeadlessPlatform.Invoke(make) : null;
                    // The model type is known only at run time, so the one-parameter generic
                    // ResolvePageModel overload, which takes the init data, is closed over it
                    // through reflection.
                    var resolve = typeof(FreshPageModelResolver).GetMethods()
                        .Single(m => m.Name == "ResolvePageModel" && m.GetParameters().Length == 1).MakeGenericMethod(pageModelType);
                    var page = HeadlessPlatform.Invoke(() => (Page)resolve.Invoke(null, new[] { data }));
                    Assert.IsType(pageType, page);
                    Assert.IsType(pageModelType, page.BindingContext);
                }
            }
            finally
            {
                // Removed in finally so the listener does not keep collecting during later tests.
                Log.Listeners.Remove(log);
            }
            // Checked after all pages, so one failure lists every binding problem together.
            Assert.Empty(log.Failures);

            // A popup pushed with its page type is bound to its page model, initialised with the data.
            var sender = HeadlessPlatform.Invoke(() => FreshIOC.Container.Resolve<ScanPageModel>());
            var options = new EnterWiFiPasswordPopupPageOptions { WiFiNetwork = network };
            // Pushes the popup with both its page model type and its page type.
            await HeadlessPlatform.InvokeAsync(() => sender.PushPopupPageModel<EnterWiFiPasswordPopupPageModel, EnterWiFiPasswordPopupPage>(options));
            var popup = HeadlessPlatform.Popups.Single();
            // The popup is closed before the assert, so none is left open for later tests.
            await HeadlessPlatform.InvokeAsync(() => PopupNavigation.Instance.PopAsync());
            // The SSID shown comes from the init data handed to the page model.
            Assert.Equal("Marina", Assert.IsType<EnterWiFiPasswordPopupPageModel>(popup.BindingContext).WiFiNetworkSsid);
        }
    }
}
