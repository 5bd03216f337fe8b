using System.Collections.Generic;
using Microsoft.AppCenter.Analytics;

namespace Elsavan.Utility.AppCenter
{
    public enum EventCategory
    {
        Action,
        User
    }

    /// <summary>
    /// Sends usage events to App Center analytics, named "category: name".
    /// </summary>
    public static class MetricsManager
    {
        public static void TrackEvent(EventCategory category, string name, IDictionary<string, string> properties = null)
        {
            Analytics.TrackEvent($"{category}: {name}", properties);
        }
    }
}
