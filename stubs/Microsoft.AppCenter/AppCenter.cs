// Stand-in for the Microsoft.AppCenter SDK core (AppCenter, LogLevel, AppCenterLog): logs only, sends nothing.
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public enum LogLevel { Verbose, Debug, Info, Warn, Error, Assert, None }

    public static class AppCenter
    {
        /// <summary>
        /// A new Guid every process, unlike App Center's install ID, which persists across
        /// launches.
        /// </summary>
        static readonly Guid InstallId = Guid.NewGuid();

        public static bool Configured { get; private set; }

        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        public static void Start(string appSecret, params Type[] services)
        {
            Configured = true;
            AppCenterLog.Info("AppCenter", "Start: " + string.Join(", ", Array.ConvertAll(services ?? new Type[0], t => t.Name)));
        }

        public static Task<Guid?> GetInstallIdAsync() => Task.FromResult<Guid?>(InstallId);
    }

    public static class AppCenterLog
    {
        public static void Info(string tag, string message) => Trace.WriteLine(tag + ": " + message, "AppCenter");
    }
}
