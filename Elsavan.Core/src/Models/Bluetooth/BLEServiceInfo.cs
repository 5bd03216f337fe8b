using System.Collections.Generic;

namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// One GATT service identified by Name and UUID, together with its characteristics.
    /// </summary>
    public class BLEServiceInfo
    {
        public string Name { get; set; }

        public string UUID { get; set; }

        public IEnumerable<BLECharacteristicInfo> Characteristics { get; set; }
    }
}
