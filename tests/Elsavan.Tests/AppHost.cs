using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Services.Cloud;
using Elsavan.Pages;
using FreshMvvm;
using Xamarin.Forms;
using Xamarin.Forms.Headless;
using Xunit;

namespace Elsavan.Tests
{
    // Tests that start the app share one platform, one app data folder and one server port.
    [CollectionDefinition("App", DisableParallelization = true)]
    public class AppCollection { }

    // Starts the app as example/ does: the headless platform, DependencyService finding 002 and 003
    // by their [assembly: Dependency], the cloud settings pointed at the server stand-in.
    public static class AppHost
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
        public static readonly string Url = "http://127.0.0.1:" + FreePort();
        private static Process _server;

        // Before any test: app data (database, preferences) in a fresh folder of this run.
        [ModuleInitializer]
        internal static void Setup()
        {
            var data = Path.Combine(Path.GetTempPath(), "elsavan-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            // The database goes in the documents folder, which .NET finds only when it exists.
            Directory.CreateDirectory(Path.Combine(data, "Documents"));
            Environment.SetEnvironmentVariable("HOME", data);
            Environment.SetEnvironmentVariable("ESSENTIALS_DATA_DIR", data);
            CloudConstants.MercuryLicensingUrl = Url + "/api/v1/";
            CloudConstants.MercuryConfigUrl = Url + "/";
            CloudConstants.MercuryApiUrl = Url + "/";
            AppDomain.CurrentDomain.ProcessExit += (s, e) => StopServer();
            // DependencyService looks for [assembly: Dependency] once, in the assemblies loaded then.
            Assembly.Load("Elsavan.Core");
            Assembly.Load("Elsavan.Droid");
        }

        public static App StartApp()
        {
            Assembly.Load("Elsavan.Core");
            Assembly.Load("Elsavan.Droid");
            return HeadlessPlatform.Start(() => new App());
        }

        public static void StartServer()
        {
            if (_server != null)
                return;
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Elsavan.sln")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            var dll = Directory.GetFiles(Path.Combine(root, "stubs", "CloudServer", "bin"), "CloudServer.dll", SearchOption.AllDirectories).First();
            _server = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" {new Uri(Url).Port}") { UseShellExecute = false, RedirectStandardOutput = true });
            using (var client = new HttpClient())
            {
                var end = DateTime.UtcNow + Timeout;
                while (true)
                {
                    try
                    {
                        if (client.GetAsync(Url + "/HealthCheck").Result.StatusCode == HttpStatusCode.OK)
                            return;
                    }
                    catch (Exception) when (DateTime.UtcNow < end)
                    {
                    }
                    Thread.Sleep(100);
                }
            }
        }

        public static void StopServer()
        {
            if (_server == null)
                return;
            _server.Kill();
            _server.WaitForExit();
            _server = null;
        }

        // Starts the app with the server and, behind the licence check (it ends on vessel
        // registration), goes to the main menu as a valid start does.
        public static ScanHomePage StartAtMainMenu()
        {
            StartServer();
            StartApp();
            var registration = WaitForPage<VesselAuthenticationPage>();
            HeadlessPlatform.Invoke(() => ((FreshBasePageModel)registration.BindingContext).CoreMethods.SwitchOutRootNavigation("MainMasterDetail"));
            return WaitForPage<ScanHomePage>();
        }

        public static void Until(Func<bool> condition, string what = null) => Assert.True(HeadlessPlatform.WaitUntil(condition, Timeout), what);

        public static T Model<T>(Page page) => HeadlessPlatform.Invoke(() => (T)page.BindingContext);

        public static IBLEService Ble => DependencyService.Get<IBLEService>();

        // Runs the action and waits until the disconnect it starts has finished: the app publishes
        // DISCONNECTED once it has closed the GATT connection. The link's own DISCONNECTED, which
        // may come first, is reported on the simulated connection's thread ("Gatt <address>").
        public static void UntilDisconnectFinished(Action action)
        {
            var finished = new ManualResetEventSlim();
            var me = new object();
            MessagingCenter.Subscribe<IBLEService, string>(me, BLEConstants.BLE_STATE_CHANGED, (s, state) =>
            {
                if (state == "DISCONNECTED" && Thread.CurrentThread.Name?.StartsWith("Gatt ") != true)
                    finished.Set();
            });
            try
            {
                action();
                Assert.True(finished.Wait(Timeout), "disconnect finished");
            }
            finally
            {
                MessagingCenter.Unsubscribe<IBLEService, string>(me, BLEConstants.BLE_STATE_CHANGED);
            }
        }

        // Waits until the page shown is of type T and returns it.
        public static T WaitForPage<T>() where T : Page
        {
            Assert.True(HeadlessPlatform.WaitUntil(() => HeadlessPlatform.CurrentPage is T, Timeout),
                "Expected " + typeof(T).Name + ", shown: " + HeadlessPlatform.Invoke(() => HeadlessPlatform.CurrentPage?.GetType().Name));
            return (T)HeadlessPlatform.Invoke(() => HeadlessPlatform.CurrentPage);
        }

        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
