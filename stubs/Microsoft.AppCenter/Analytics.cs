// Stand-in for Microsoft.AppCenter.Analytics: events are logged, not sent.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            // Logged locally only; the real SDK uploads events.
            var props = properties == null ? "" : " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value));
            AppCenterLog.Info("Analytics", name + props);
        }
    }
}
