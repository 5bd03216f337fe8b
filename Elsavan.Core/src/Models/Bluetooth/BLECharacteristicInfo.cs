namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// A request for a characteristic: which one, the payload and the notification setting.
    /// </summary>
    public class BLECharacteristicInfo
    {
        public string ServiceUUID { get; set; }

        public string CharacteristicUUID { get; set; }

        public string DescriptorUUID { get; set; }

        public byte[] Data { get; set; }

        public bool Notify { get; set; }
    }
}
