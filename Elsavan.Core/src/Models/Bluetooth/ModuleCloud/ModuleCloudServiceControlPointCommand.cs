namespace Elsavan.Core.Models.Bluetooth.ModuleCloud
{
    /// <summary>
    /// Command byte written to the Cloud Service control point.
    /// </summary>
    public enum ModuleCloudServiceControlPointCommand : byte
    {
        StartOTA = 0x01,
        StopOTA = 0x02,
        SyncTwinData = 0x03
    }
}
