/*
 * Manages a Photoshop-family filter plugin. The constructor finds the host folder in the 64-bit
 * HKLM registry view and reads any stored custom host path. It preselects the plugin when the
 * folder in use exists. A non-empty custom path takes precedence over the detected folder for both
 * install and uninstall. Install uses the PluginInnerPath folder when it exists and otherwise
 * creates PluginInnerPathOld. It then copies the first file matching ExtentionMask from the
 * installed app and stores the custom path. Uninstall deletes the copy from both folders and
 * always clears the stored path.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Installer.Helpers;

namespace Installer.Plugins
{
    /// <summary>
    /// Photoshop-family host: the app's .8bf filter is copied into the host's Filters folder as
    /// &lt;SourceName&gt;.8bf. A host path the user gave is remembered with RegistryHelper.SetCustomPluginPath.
    /// </summary>
    public class PsPlugin : PluginBase
    {
        private readonly PsPluginSettingsBase _settings;
        private readonly string _detectedAppPath;

        public PsPlugin(PluginEnum id, PsPluginSettingsBase settings) : base(id, settings.TargetName)
        {
            _settings = settings;
            // Detection runs once here, so a host installed after construction is not seen by this
            // instance.
            _detectedAppPath = FindAppPath();
            CustomAppPath = RegistryHelper.GetCustomPluginPath(_settings.SourceManufacturer, _settings.SourceName, _settings.TargetName);
            // True when the custom path, or failing that the detected folder, exists on disk.
            SelectedForInstall = CanInstall();
        }

        public override bool IsAppDetected => !string.IsNullOrEmpty(_detectedAppPath);

        /// <summary>
        /// With no custom path and no detection this is null; Directory.Exists(null) returns false,
        /// so CanInstall answers false.
        /// </summary>
        private string AppPath => string.IsNullOrEmpty(CustomAppPath) ? _detectedAppPath : CustomAppPath;

        private string PluginFileName => _settings.SourceName + PsPluginSettingsBase.Extention;

        public override bool CanInstall()
        {
            return Directory.Exists(AppPath);
        }

        public override void Install(string installedAppExePath)
        {
            var filtersPath = Path.Combine(AppPath, PsPluginSettingsBase.PluginInnerPath);
            // The newer folder name is tried first; the older one is created only when the newer
            // one is absent.
            if (!Directory.Exists(filtersPath))
            {
                filtersPath = Path.Combine(AppPath, PsPluginSettingsBase.PluginInnerPathOld);
                Directory.CreateDirectory(filtersPath);
            }

            var sourceFolderPath = Path.Combine(Path.GetDirectoryName(installedAppExePath), PsPluginSettingsBase.PluginInstalledInnerPath);
            // First throws InvalidOperationException when the installed app's folder holds no
            // matching file.
            var sourceFilePath = Directory.GetFiles(sourceFolderPath, PsPluginSettingsBase.ExtentionMask).First();
            // Overwrite is on, so a repair or reinstall replaces the copy made before.
            File.Copy(sourceFilePath, Path.Combine(filtersPath, PluginFileName), true);

            if (!string.IsNullOrEmpty(CustomAppPath))
            {
                RegistryHelper.SetCustomPluginPath(_settings.SourceManufacturer, _settings.SourceName, _settings.TargetName, CustomAppPath);
            }
        }

        public override void Uninstall(string installedAppExePath)
        {
            // Files are deleted only when the host folder exists, but the stored custom path is
            // removed either way.
            if (CanInstall())
            {
                var pluginFilePaths = new[] { PsPluginSettingsBase.PluginInnerPath, PsPluginSettingsBase.PluginInnerPathOld }
                    .Select(innerPath => Path.Combine(AppPath, innerPath, PluginFileName));

                foreach (var pluginFilePath in pluginFilePaths.Where(File.Exists))
                {
                    File.Delete(pluginFilePath);
                }
            }

            RegistryHelper.RemoveCustomPluginPath(_settings.SourceManufacturer, _settings.SourceName, _settings.TargetName);
        }

        /// <summary>
        /// The newest HKLM\SOFTWARE\Adobe\TargetName\version whose ApplicationPath folder exists.
        /// </summary>
        private string FindAppPath()
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var targetKey = localMachine.OpenSubKey($@"SOFTWARE\{PsPluginSettingsBase.TargetManufacter}\{_settings.TargetName}"))
            {
                // Version names are sorted as invariant numbers, and unparsable names count as 0.
                // For example, 9.0, 120.0 and 70.0 are tried as 120, 70, then 9, where a string
                // sort would put 9.0 first. FirstOrDefault enumerates the lazy query inside the
                // using block, before targetKey is disposed. It yields null when no listed folder
                // exists.
                return targetKey?.GetSubKeyNames()
                    .OrderByDescending(version => double.TryParse(version, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : 0)
                    .Select(version =>
                    {
                        using (var versionKey = targetKey.OpenSubKey(version))
                        {
                            return versionKey?.GetValue(PsPluginSettingsBase.TargetApplicationSubKey) as string;
                        }
                    })
                    .FirstOrDefault(Directory.Exists);
            }
        }
    }
}
