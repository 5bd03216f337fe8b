// Stand-in for Xamarin.Essentials Connectivity, Launcher and PermissionStatus on this machine.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Internet }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) { NetworkAccess = access; }

        public NetworkAccess NetworkAccess { get; }
    }

    /// <summary>The machine's network never changes while the app runs: it has internet access.</summary>
    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess => NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    /// <summary>Nothing is opened here: each uri is logged and kept in Opened.</summary>
    public static class Launcher
    {
        static readonly List<Uri> opened = new List<Uri>();

        public static IReadOnlyList<Uri> Opened { get { lock (opened) return opened.ToArray(); } }

        public static Task OpenAsync(Uri uri)
        {
            lock (opened) opened.Add(uri);
            Trace.WriteLine("Launcher.OpenAsync " + uri, "Xamarin.Essentials");
            return Task.CompletedTask;
        }
    }

    public enum PermissionStatus { Unknown, Denied, Granted }
}

namespace Xamarin.Essentials.Interfaces
{
    public interface IPermissions { }
}

namespace Xamarin.Essentials.Implementation
{
    public class PermissionsImplementation : Xamarin.Essentials.Interfaces.IPermissions { }
}
