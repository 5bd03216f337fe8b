namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// A characteristic value reported by the device (changed, read, written or descriptor written).
    /// </summary>
    public class BLECharacteristicData
    {
        public string UUID { get; set; }

        public byte[] Data { get; set; }

        public string Status { get; set; }
    }
}
