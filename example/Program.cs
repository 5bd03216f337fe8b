// Starts the app on this machine as the Android head starts it on the phone, and prints each
// page, popup and alert that the app shows. ELSAVAN_CLOUD_URL (e.g. http://127.0.0.1:5080)
// points the app's cloud settings at the server stand-in.
using System;
using System.Reflection;
using System.Threading;
using Elsavan.Core.Services.Cloud;
using Xamarin.Forms.Headless;

public static class Program
{
    public static void Main()
    {
        var url = Environment.GetEnvironmentVariable("ELSAVAN_CLOUD_URL");
        if (!string.IsNullOrEmpty(url))
        {
            url = url.TrimEnd('/');
            CloudConstants.MercuryLicensingUrl = url + "/api/v1/";
            CloudConstants.MercuryConfigUrl = url + "/";
            CloudConstants.MercuryApiUrl = url + "/";
        }

        // The app keeps its database in the user's documents folder, which a phone always has.
        Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create);

        // DependencyService finds the platform classes and services by their [assembly: Dependency].
        Assembly.Load("Elsavan.Core");
        Assembly.Load("Elsavan.Droid");

        HeadlessPlatform.PageShown += (s, page) => Console.WriteLine("Page: " + HeadlessPlatform.Describe(page));
        HeadlessPlatform.PopupShown += (s, popup) => Console.WriteLine("Popup: " + HeadlessPlatform.Describe(popup));
        HeadlessPlatform.DialogShown += (s, dialog) => Console.WriteLine(dialog);
        HeadlessPlatform.Start(() => new Elsavan.App());
        Thread.Sleep(Timeout.Infinite);
    }
}
