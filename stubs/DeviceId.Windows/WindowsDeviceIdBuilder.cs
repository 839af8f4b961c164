/*
 * Stand-in for the DeviceId.Windows package, which the package registry does not serve: only the
 * Windows builder that the installer's DeviceId extensions chain on, adding to the base builder.
 */
namespace DeviceId
{
    public class WindowsDeviceIdBuilder
    {
        private readonly DeviceIdBuilder _baseBuilder;

        public WindowsDeviceIdBuilder(DeviceIdBuilder baseBuilder)
        {
            _baseBuilder = baseBuilder;
        }

        public WindowsDeviceIdBuilder AddComponent(string name, IDeviceIdComponent component)
        {
            _baseBuilder.AddComponent(name, component);
            return this;
        }
    }
}
