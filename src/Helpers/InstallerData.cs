/*
 * Root of the embedded InstallerData.xml (Custom and Settings), with the ids, folders and facts of
 * this installer derived from it. The get-only members are not serialized.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Installer.DataModels;

namespace Installer.Helpers
{
    [XmlRoot("InstallerData")]
    public class InstallerData
    {
        /// <summary>
        /// File in AppDataFolderPath where the installed application keeps its client id.
        /// </summary>
        private const string ClientIdFileName = "ClientId.txt";

        public InstallerCustomDataModel Custom { get; set; }

        public InstallerSettingsDataModel Settings { get; set; }

        /// <summary>
        /// The installer's own id, a GUID kept in its InstallConfig.
        /// </summary>
        public string InstallerClientId => ApplicationHelper.InstallConfig.ClientId;

        /// <summary>
        /// The installed application's id when it has written one, else the installer's; analytics
        /// report a CidUpdate when the two differ.
        /// </summary>
        public string ClientId
        {
            get
            {
                var path = Path.Combine(AppDataFolderPath, ClientIdFileName);
                var clientId = File.Exists(path) ? File.ReadAllText(path).Trim() : null;

                return string.IsNullOrEmpty(clientId) ? InstallerClientId : clientId;
            }
        }

        public string AppDataFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Custom.ApplicationName);

        public string TempFolderPath => Path.Combine(Path.GetTempPath(), Custom.ApplicationName + "_Installer");

        /// <summary>
        /// %ProgramData%\Manufacturer\Application\Uninstaller: the installer copies itself (and, on
        /// update, its zips) there, so the folder is created when missing.
        /// </summary>
        public string UninstallerFolderPath => CreateFolder(Path.Combine(ProgramDataFolderPath, "Uninstaller"));

        public string IconsFolderPath => CreateFolder(Path.Combine(ProgramDataFolderPath, "Icons"));

        public string UpdateFilesFolderPath => Path.Combine(TempFolderPath, "UpdateFiles");

        public string InstallerRunningPath => ProcessHelper.GetCurrentProcessPath();

        public Version InstallerVersion => typeof(InstallerData).Assembly.GetName().Version;

        public bool IsEmbeddedInstaller => typeof(InstallerData).Assembly.GetManifestResourceInfo(ResourceHelper.DataZipResourceName) != null;

        private string ProgramDataFolderPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            Custom.ManufacturerName, Custom.ApplicationName);

        private static string CreateFolder(string path)
        {
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
