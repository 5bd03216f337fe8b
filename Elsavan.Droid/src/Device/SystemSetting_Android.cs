/*
 * Registered with DependencyService as the ISystemSetting. Each navigation method starts the
 * matching system settings screen from the application context.
 */
using Android.Content;
using Android.Content.PM;
using Android.Provider;
using Elsavan.Core.Contracts;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elsavan.Droid.Device.SystemSetting_Android))]

namespace Elsavan.Droid.Device
{
    /// <summary>
    /// Opens the phone's settings screens and reports the background location permission.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SystemSetting_Android : ISystemSetting
    {
        public void NavToLocationSettings() => Open(Settings.ActionLocationSourceSettings);

        public void NavToBlueToothSettings() => Open(Settings.ActionBluetoothSettings);

        public void NavToDataSettings() => Open(Settings.ActionDataRoamingSettings);

        public PermissionStatus CheckLocationAlwaysPermission()
        {
            var context = Android.App.Application.Context;
            // Reports Granted only when both fine and background location are granted. Any other
            // mix, e.g. fine granted but background not, gives Denied, and no other status is ever
            // returned.
            return context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Permission.Granted
                && context.CheckSelfPermission(Android.Manifest.Permission.AccessBackgroundLocation) == Permission.Granted
                ? PermissionStatus.Granted : PermissionStatus.Denied;
        }

        static void Open(string action)
        {
            var intent = new Intent(action);
            // Starting an activity from the application context rather than from an Activity
            // requires NewTask; without it Android throws.
            intent.AddFlags(ActivityFlags.NewTask);
            Android.App.Application.Context.StartActivity(intent);
        }
    }
}
