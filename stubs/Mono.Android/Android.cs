// Stand-in for the Android platform API of Mono.Android that the Android head calls
// (Android.Runtime, .App, .Content, .OS, .Util, .Provider).
using System;
using System.Diagnostics;
using System.IO;

namespace Android.Runtime
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }
}

namespace Android.App
{
    public static class Application
    {
        public static Android.Content.Context Context { get; } = new Android.Content.Context();
    }

    public enum Importance
    {
        Foreground = 100,
        Visible = 200,
        Service = 300,
        Cached = 400,
        Gone = 1000
    }

    public class ActivityManager : Java.Lang.Object
    {
        /// <summary>The process in front of the user; Context.StartActivity of the home screen sends it to the back,
        /// the host sets Foreground again when the user reopens the app.</summary>
        public static Importance AppImportance = Importance.Foreground;

        public static void GetMyMemoryState(RunningAppProcessInfo outState)
        {
            outState.Importance = AppImportance;
        }

        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryHome = "android.intent.category.HOME";

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; }

        public string Category { get; private set; }

        public ActivityFlags Flags { get; private set; }

        public Intent AddCategory(string category)
        {
            // Replaces the single stored category, while Android's Intent keeps a set and adds to
            // it.
            Category = category;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }
    }

    public class Context : Java.Lang.Object
    {
        public const string BluetoothService = "bluetooth";

        public Res.AssetManager Assets { get; } = new Res.AssetManager();

        public Java.Lang.Object GetSystemService(string name)
        {
            // Only the bluetooth name yields a service here; any other name gives null, whereas
            // Android also returns its other system services.
            return name == BluetoothService ? Android.Bluetooth.BluetoothManager.Instance : null;
        }

        /// <summary>Starting the home screen puts this app in the background.</summary>
        public void StartActivity(Intent intent)
        {
            Trace.WriteLine($"StartActivity {intent.Action} {intent.Category}");
            if (intent.Category == Intent.CategoryHome)
                Android.App.ActivityManager.AppImportance = Android.App.Importance.Cached;
        }

        /// <summary>
        /// Always Granted here; Android checks the permission the app actually holds.
        /// </summary>
        public PM.Permission CheckSelfPermission(string permission) => PM.Permission.Granted;
    }
}

namespace Android.Content.PM
{
    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }
}

namespace Android.Content.Res
{
    /// <summary>The app's assets: the Assets folder next to the app's assemblies.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
        }
    }
}

namespace Android.OS
{
    public static class Process
    {
        public static int MyPid() => System.Diagnostics.Process.GetCurrentProcess().Id;

        public static void KillProcess(int pid)
        {
            // Other pids are ignored here, and the app's own pid ends by a normal exit with code 0
            // rather than Android's kill signal.
            if (pid == MyPid())
                Environment.Exit(0);
        }
    }
}

namespace Android.Util
{
    /// <summary>The system log (logcat); here the trace listeners.</summary>
    public static class Log
    {
        static int Write(string level, string tag, string msg)
        {
            Trace.WriteLine($"{level}/{tag}: {msg}");
            // Returns 0 where Android's Log methods return the number of bytes written.
            return 0;
        }

        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Wtf(string tag, string msg) => Write("F", tag, msg);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionLocationSourceSettings = "android.settings.LOCATION_SOURCE_SETTINGS";
        public const string ActionBluetoothSettings = "android.settings.BLUETOOTH_SETTINGS";
        public const string ActionDataRoamingSettings = "android.settings.DATA_ROAMING_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessBackgroundLocation = "android.permission.ACCESS_BACKGROUND_LOCATION";
        }
    }
}
