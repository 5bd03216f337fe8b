using Elsavan.Core.Models.Bluetooth;
using Elsavan.Core.Models.Bluetooth.Enum;

namespace Elsavan.Core.Contracts
{
    /// <summary>
    /// Routes characteristic events to the GATT service that registered the characteristic.
    /// </summary>
    public interface IBLEMessageBroker
    {
        string BuildMessageKey(string name, BLEMessageTypes type);

        void RegisterService(GATTService service);
    }
}
