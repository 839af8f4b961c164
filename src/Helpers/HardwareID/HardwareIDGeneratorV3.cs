/*
 * The third generator: everything V2 reads plus the video controller and physical memory size, so
 * a change to either changes the id.
 */
using DeviceId;
using Installer.Extensions;

namespace Installer.Helpers.HardwareID
{
    public class HardwareIDGeneratorV3 : HardwareIDGeneratorV2
    {
        protected override void AddComponents(DeviceIdBuilder builder)
        {
            base.AddComponents(builder);
            builder
                .AddVideoController()
                .AddPhysicalMemorySize();
        }
    }
}
