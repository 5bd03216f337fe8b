/*
 * Lists six cloud sync and update states; Idle is 0 and therefore the default.
 */
namespace Elsavan.Core.Models.Bluetooth.Enum
{
    public enum ModuleCloudState
    {
        Idle,
        Syncing,
        Synced,
        Updating,
        UpdateComplete,
        UpdateFailed,
    }
}
