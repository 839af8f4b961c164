/*
 * The second generator: V1's processor and motherboard readings plus the BIOS serial and system
 * volume serial, so its id differs from V1's.
 */
using DeviceId;
using Installer.Extensions;

namespace Installer.Helpers.HardwareID
{
    public class HardwareIDGeneratorV2 : HardwareIDGeneratorV1
    {
        protected override void AddComponents(DeviceIdBuilder builder)
        {
            base.AddComponents(builder);
            builder
                .AddBiosSerialNumber()
                .AddSystemVolumeSerialNumber();
        }
    }
}
