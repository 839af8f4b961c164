/*
 * The first hardware-id generator: it identifies the machine by its processor id and motherboard
 * serial number only.
 */
using DeviceId;
using Installer.Extensions;

namespace Installer.Helpers.HardwareID
{
    public class HardwareIDGeneratorV1 : HardwareInfoGenerator
    {
        protected override void AddComponents(DeviceIdBuilder builder)
        {
            new WindowsDeviceIdBuilder(builder)
                .AddProcessorId()
                .AddMotherboardSerialNumber();
        }
    }
}
