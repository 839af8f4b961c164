/*
 * Extension methods that register hardware readings as named components of a DeviceId builder,
 * each returning the builder so the calls chain. Most readings are built from a component name, a
 * WMI class and one of its properties; the system volume serial uses its own component type.
 */
using DeviceId;
using Installer.Models.DeviceIdComponents;

namespace Installer.Extensions
{
    static class DeviceIdBuilderExtensions
    {

        /// <summary>
        /// This and the next method take and return WindowsDeviceIdBuilder, so they only chain on
        /// Windows builders, while the rest work on the base DeviceIdBuilder.
        /// </summary>
        public static WindowsDeviceIdBuilder AddProcessorId(this WindowsDeviceIdBuilder builder)
        {
            return builder
                .AddComponent(
                    "ProcessorId",
                    new WmiDeviceIdComponent<string>("ProcessorId", "Win32_Processor", "ProcessorId")
                );
        }

        public static WindowsDeviceIdBuilder AddMotherboardSerialNumber(this WindowsDeviceIdBuilder builder)
        {
            return builder
                .AddComponent(
                    "MotherboardSerialNumber",
                    new WmiDeviceIdComponent<string>("MotherboardSerialNumber", "Win32_BaseBoard", "SerialNumber")
                );
        }

        public static DeviceIdBuilder AddBiosSerialNumber(this DeviceIdBuilder deviceIdBuilder)
        {
            // Arguments are the component name, then the WMI class and the property read from it;
            // the same name is used as the builder key.
            var deviceIdComponent = new WmiDeviceIdComponent<string>("BiosSerialNumber", "Win32_BIOS", "SerialNumber");
            deviceIdBuilder.AddComponent("BiosSerialNumber", deviceIdComponent);
            return deviceIdBuilder;
        }

        public static DeviceIdBuilder AddSystemVolumeSerialNumber(this DeviceIdBuilder deviceIdBuilder)
        {
            // Unlike the others, this reading needs no class or property arguments.
            deviceIdBuilder.AddComponent("SystemVolumeSerialNumber", new SystemVolumeSerialNumberDeviceIdComponent());
            return deviceIdBuilder;
        }

        public static DeviceIdBuilder AddVideoController(this DeviceIdBuilder deviceIdBuilder)
        {
            var deviceIdComponent = new WmiDeviceIdComponent<string>("VideoController", "Win32_VideoController", "Name");
            deviceIdBuilder.AddComponent("VideoController", deviceIdComponent);
            return deviceIdBuilder;
        }
        
        public static DeviceIdBuilder AddPhysicalMemorySize(this DeviceIdBuilder deviceIdBuilder)
        {
            // Typed as object rather than string because Capacity is a numeric WMI property.
            var deviceIdComponent = new WmiDeviceIdComponent<object>("PhysicalMemorySize", "Win32_PhysicalMemory", "Capacity");
            deviceIdBuilder.AddComponent("PhysicalMemorySize", deviceIdComponent);
            return deviceIdBuilder;
        }
    }
}
