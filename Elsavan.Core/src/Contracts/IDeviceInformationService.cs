/*
 * Declares device information fields as settable strings, except FirmwareVersionNumber, which is
 * read-only. Setup is the only asynchronous member, and each Read method returns nothing, so a
 * read value is not handed back through the call.
 */
using System.Threading.Tasks;

namespace Elsavan.Core.Contracts
{
    public interface IDeviceInformationService
    {
        string ManufacturerName { get; set; }

        string ModelNumber { get; set; }

        string SerialNumber { get; set; }

        string HardwareRevision { get; set; }

        string FirmwareRevision { get; set; }

        string SoftwareRevision { get; set; }

        string FirmwareVersionNumber { get; }

        Task Setup();

        void ReadManufacturerName();

        void ReadModelNumber();

        void ReadSerialNumber();

        void ReadHardwareRevision();

        void ReadFirmwareRevision();

        void ReadSoftwareRevision();
    }
}
