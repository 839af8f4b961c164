using System;
using System.Management;
using DeviceId;

namespace Installer.Models.DeviceIdComponents
{
    /// <summary>
    /// A device id component holding the serial number of the volume Windows is installed on.
    /// Null when WMI can't be read.
    /// </summary>
    public class SystemVolumeSerialNumberDeviceIdComponent : IDeviceIdComponent
    {
        public string GetValue()
        {
            try
            {
                var systemDrive = Environment.GetFolderPath(Environment.SpecialFolder.System).Substring(0, 2);
                var query = $"SELECT VolumeSerialNumber FROM Win32_LogicalDisk WHERE DeviceID = '{systemDrive}'";

                using (var searcher = new ManagementObjectSearcher(query))
                using (var results = searcher.Get())
                {
                    foreach (var result in results)
                    {
                        using (result)
                        {
                            return result["VolumeSerialNumber"] as string;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return null;
        }
    }
}
