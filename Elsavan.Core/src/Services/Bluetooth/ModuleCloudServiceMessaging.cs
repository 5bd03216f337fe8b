/*
 * Holds the MessagingCenter message names under which ModuleCloudService publishes control point
 * status and update progress. Subscribers must use these same strings.
 */
using Elsavan.Core.Contracts;
using Elsavan.Core.Models.Bluetooth.Enum;

namespace Elsavan.Core.Services.Bluetooth
{
    public class ModuleCloudServiceMessaging
    {
        public ModuleCloudServiceMessaging()
        {
        }

        public static string ControlPointStatus = "ControlPointStatus";
        public static string ControlPointUpdateProgress = "ControlPointUpdateProgress";

    }
}
