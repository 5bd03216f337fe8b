/*
 * Registered with DependencyService as the ISystemLog. Every level maps onto the matching Android
 * Log call under one tag, so all app entries can be filtered together. The overloads that take an
 * exception append it after a space, and concatenation adds its ToString text, stack trace
 * included.
 */
using System;
using Android.Util;
using Elsavan.Utility.SystemLog;
using Xamarin.Forms;

[assembly: Dependency(typeof(Elsavan.Droid.Device.SystemLog_Android))]

namespace Elsavan.Droid.Device
{
    /// <summary>
    /// Writes the app's log to the Android system log.
    /// </summary>
    [Android.Runtime.Preserve(AllMembers = true)]
    public class SystemLog_Android : ISystemLog
    {
        const string Tag = "Elsavan";

        public void Error(string msg) => Log.Error(Tag, msg);

        public void Error(string msg, Exception ex) => Log.Error(Tag, msg + " " + ex);

        public void Debug(string msg) => Log.Debug(Tag, msg);

        public void Info(string msg) => Log.Info(Tag, msg);

        public void Warn(string msg) => Log.Warn(Tag, msg);

        public void Wtf(string msg) => Log.Wtf(Tag, msg);

        public void Wtf(string msg, Exception ex) => Log.Wtf(Tag, msg + " " + ex);
    }
}
