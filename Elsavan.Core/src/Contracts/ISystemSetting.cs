/*
 * Declares settings navigation calls and a synchronous Xamarin.Essentials PermissionStatus check
 * for location-always permission.
 */
using Xamarin.Essentials;

namespace Elsavan.Core.Contracts
{
    public interface ISystemSetting
    {
        void NavToLocationSettings();

        void NavToBlueToothSettings();

        void NavToDataSettings();

        PermissionStatus CheckLocationAlwaysPermission();
    }
}
