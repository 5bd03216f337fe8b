/*
 * Carries DeviceFirmwareCheck's result: current and latest version strings plus an
 * update-available flag.
 */
namespace Elsavan.Core.Services.Cloud
{
    public class FirmwareCheckResponse
    {
        public string CurrentVersion { get; set; }
        public string LatestVersion { get; set; }
        public bool UpdateAvailable { get; set; }
    }
}
