/*
 * Standard Device Information characteristics in two spellings: the full 128-bit lower-case form
 * built on the Bluetooth base UUID, and the 16-bit upper-case short form. Each pair names one
 * characteristic, e.g. ModelNumber "00002a24-…" and ModelNumberiOS "2A24". Matching a reported
 * UUID therefore needs the form and case that the platform uses.
 */
namespace Elsavan.Core.Models.Bluetooth.DeviceInformation
{
    /// <summary>
    /// Device Information characteristic UUIDs as Android reports them, and as iOS reports them.
    /// </summary>
    public static class DeviceInformationCharacteristic
    {
        public const string ManufacturerName = "00002a29-0000-1000-8000-00805f9b34fb";
        public const string ModelNumber = "00002a24-0000-1000-8000-00805f9b34fb";
        public const string SerialNumber = "00002a25-0000-1000-8000-00805f9b34fb";
        public const string HardwareRevision = "00002a27-0000-1000-8000-00805f9b34fb";
        public const string FirmwareRevision = "00002a26-0000-1000-8000-00805f9b34fb";
        public const string SoftwareRevision = "00002a28-0000-1000-8000-00805f9b34fb";

        public const string ManufacturerNameiOS = "2A29";
        public const string ModelNumberiOS = "2A24";
        public const string SerialNumberiOS = "2A25";
        public const string HardwareRevisioniOS = "2A27";
        public const string FirmwareRevisioniOS = "2A26";
        public const string SoftwareRevisioniOS = "2A28";
    }
}
