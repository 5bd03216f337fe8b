/*
 * Closes the app on Android: it notifies subscribers, brings up the home screen, then kills its
 * own process ten seconds later, but only if the app is no longer visible; registered with
 * DependencyService as the IMethods implementation.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using System.Threading.Tasks;
using Elsavan.Core.Contracts;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elsavan.Droid.Device.Methods_Android))]

namespace Elsavan.Droid.Device
{
    [Android.Runtime.Preserve(AllMembers = true)]
    public class Methods_Android : IMethods
    {

        public async Task CloseApplication()
        {
            await App.DisconnectFromAndroidBackButtonCloseApplicationRequest();
            MessagingCenter.Send(new ContentPage(), "ApplicationSentToBackground");
            SendAppToBackground();
            // This pause lets the user return; if the app is visible again afterwards, the process
            // is kept.
            await Task.Delay(10000);
            if (!ApplicationInForeground())
            {
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        private static bool ApplicationInForeground()
        {
            ActivityManager.RunningAppProcessInfo appProcessInfo = new ActivityManager.RunningAppProcessInfo();
            ActivityManager.GetMyMemoryState(appProcessInfo);
            // Lower importance values rank higher, so Foreground and Visible both count.
            return appProcessInfo.Importance <= Importance.Visible;
        }

        public void SendAppToBackground()
        {
            var intent = new Intent(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryHome);
            // NewTask is required when starting an activity from the application context.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
