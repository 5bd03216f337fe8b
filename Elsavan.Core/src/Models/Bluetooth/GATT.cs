using System.Collections.Generic;

namespace Elsavan.Core.Models.Bluetooth
{
    /// <summary>
    /// The module's GATT profile as the app ships it (loaded through IFileManager).
    /// </summary>
    public class GATT
    {
        public List<GATTService> Service { get; set; }
    }

    public class GATTService
    {
        public string Name { get; set; }

        public string Uuid { get; set; }

        public List<GATTServiceCharacteristic> Characteristics { get; set; }
    }

    public class GATTServiceCharacteristic
    {
        public string Name { get; set; }

        public string Uuid { get; set; }
    }
}
