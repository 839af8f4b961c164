using System.Collections.Generic;

namespace Installer.DataModels
{
    /// <summary>
    /// Uninstall keys and UFH\ARP values of older installs that the next registry write removes.
    /// </summary>
    public class RegistryLegacyDataModel
    {
        public List<string> UninstallSubKeyNameList { get; } = new List<string>();

        public List<string> UfhArpValueNameList { get; } = new List<string>();

        public bool IsInstalled => UninstallSubKeyNameList.Count > 0;
    }
}
