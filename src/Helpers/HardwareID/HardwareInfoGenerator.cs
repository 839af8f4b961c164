using DeviceId;
using Installer.Interfaces;

namespace Installer.Helpers.HardwareID
{
    /// <summary>
    /// Builds the hardware id from the readings each generator version adds to a DeviceId builder.
    /// </summary>
    public abstract class HardwareInfoGenerator : IHardwareIDGenerator
    {
        public string GetHardwareId()
        {
            var builder = new DeviceIdBuilder();
            AddComponents(builder);
            return builder.ToString();
        }

        protected abstract void AddComponents(DeviceIdBuilder builder);
    }
}
