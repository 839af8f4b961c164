/*
 * The installer's environment: the application it installs (embedded InstallerData.xml), the
 * command-line switches it was started with and its own saved settings.
 */
using System;
using System.IO;

namespace Installer.Helpers
{
    public static class ApplicationHelper
    {
        private const string DataResourceName = "Installer.Resources.InstallerData.xml";
        private const string InstallConfigFileName = "InstallConfig.xml";

        private static readonly Lazy<InstallerData> _data = new Lazy<InstallerData>(() =>
            SerializeHelper.DeserializeXml<InstallerData>(ResourceHelper.GetEmbeddedText(DataResourceName)));

        private static readonly Lazy<StartupArgs> _startup = new Lazy<StartupArgs>(() =>
            new StartupArgs(Environment.GetCommandLineArgs()));

        private static readonly Lazy<InstallConfig> _installConfig = new Lazy<InstallConfig>(() =>
            InstallConfig.Load(Path.Combine(Data.AppDataFolderPath, InstallConfigFileName)));

        public static InstallerData Data => _data.Value;

        public static StartupArgs Startup => _startup.Value;

        public static InstallConfig InstallConfig => _installConfig.Value;

        /// <returns>The parsed version, or null when the text is no version.</returns>
        public static Version GetVersion(string version)
        {
            return Version.TryParse(version, out var result) ? result : null;
        }
    }
}
