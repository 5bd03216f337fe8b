/*
 * Declares read-only device details: a name, an address, an int RSSI and a double distance.
 */
namespace Elsavan.Core.Contracts
{
    public interface IDeviceInfo
    {
        string Name { get; }

        string Address { get; }

        int RSSI { get; }

        double Distance { get; }

        string Id { get;}
    }
}
