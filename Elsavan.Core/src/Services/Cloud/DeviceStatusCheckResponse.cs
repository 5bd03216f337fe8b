/*
 * Holds the JSON body returned by DeviceStatusCheck; every field is a plain string, so connection
 * state and firmware versions arrive unparsed.
 */
namespace Elsavan.Core.Services.Cloud
{
    public class DeviceStatusCheckResponse
    {
        public string DeviceId { get; set; }
        public string Hub { get; set; }
        public string ConnectionState { get; set; }
        public string Status { get; set; }
        public string DeviceToCloudMessageTest { get; set; }
        public string DesiredFirmwareVersion { get; set; }
        public string ReportedFirmwareVersion { get; set; }
    }
}
