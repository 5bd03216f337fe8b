using Elsavan.Core.Contracts;

namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// A module as IBLEService reports it to the app; the address serves as its id.
    /// </summary>
    public class ModuleInfo : IDeviceInfo
    {
        public ModuleInfo(string name, string address, int rssi)
        {
            Name = name;
            Address = address;
            RSSI = rssi;
        }

        public string Name { get; }

        public string Address { get; }

        public int RSSI { get; }

        public double Distance { get; }

        public string Id => Address;
    }
}
