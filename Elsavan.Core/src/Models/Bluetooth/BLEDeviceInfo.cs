namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// A device as the platform driver reports it.
    /// </summary>
    public class BLEDeviceInfo
    {
        public BLEDeviceInfo(string name, string address, int rssi)
        {
            Name = name;
            Address = address;
            RSSI = rssi;
        }

        public string Name { get; }

        public string Address { get; }

        public int RSSI { get; }
    }
}
