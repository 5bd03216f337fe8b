// Stand-in for Plugin.Permissions: permission checks answer with Status (Granted unless a
// test sets another), and opening the app settings is recorded.
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    /// <summary>
    /// RequestPermissionAsync shows no system dialog here and answers with Status as set, and
    /// OpenAppSettings opens no settings screen, unlike Plugin.Permissions.
    /// </summary>
    public static class CrossPermissions
    {
        public static PermissionsImplementation Current { get; } = new PermissionsImplementation();
    }

    public class PermissionsImplementation
    {
        public PermissionStatus Status { get; set; } = PermissionStatus.Granted;

        public bool AppSettingsOpened { get; set; }

        public Task<PermissionStatus> CheckPermissionStatusAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(Status);
        }

        public Task<PermissionStatus> RequestPermissionAsync<T>() where T : BasePermission, new()
        {
            return Task.FromResult(Status);
        }

        public bool OpenAppSettings()
        {
            AppSettingsOpened = true;
            return true;
        }
    }

    public abstract class BasePermission
    {
    }

    public class LocationPermission : BasePermission
    {
    }
}

namespace Plugin.Permissions.Abstractions
{
    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
