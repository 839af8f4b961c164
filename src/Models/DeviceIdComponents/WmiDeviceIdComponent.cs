using System;
using System.Collections.Generic;
using System.Management;
using DeviceId;

namespace Installer.Models.DeviceIdComponents
{
    /// <summary>
    /// A device id component holding one WMI property of every instance of a WMI class, sorted and
    /// joined; values not of type T are skipped. Null when WMI can't be read.
    /// </summary>
    public class WmiDeviceIdComponent<T> : IDeviceIdComponent
    {
        private readonly string _wmiClass;
        private readonly string _wmiProperty;

        public WmiDeviceIdComponent(string name, string wmiClass, string wmiProperty)
        {
            _wmiClass = wmiClass;
            _wmiProperty = wmiProperty;
        }

        public string GetValue()
        {
            var values = new List<string>();
            try
            {
                using (var searcher = new ManagementObjectSearcher($"SELECT {_wmiProperty} FROM {_wmiClass}"))
                using (var results = searcher.Get())
                {
                    foreach (var result in results)
                    {
                        using (result)
                        {
                            if (result[_wmiProperty] is T value)
                            {
                                values.Add(value.ToString());
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            values.Sort(StringComparer.Ordinal);
            return string.Join(",", values);
        }
    }
}
