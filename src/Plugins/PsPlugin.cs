using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Installer.Helpers;

namespace Installer.Plugins
{
    /// <summary>
    /// Photoshop-family host: the app's .8bf filters are copied into the host's Filters folder.
    /// The copied files are remembered with RegistryHelper.SetCustomPluginPath, so that they can be
    /// removed after the install folder is gone.
    /// </summary>
    public class PsPlugin : PluginBase
    {
        private readonly PsPluginSettingsBase _settings;
        private readonly string _detectedAppPath;

        public PsPlugin(PluginEnum id, PsPluginSettingsBase settings) : base(id, settings.TargetName)
        {
            _settings = settings;
            _detectedAppPath = FindAppPath();
            SelectedForInstall = IsAppDetected;
        }

        public override bool IsAppDetected => !string.IsNullOrEmpty(_detectedAppPath);

        private string AppPath => string.IsNullOrEmpty(CustomAppPath) ? _detectedAppPath : CustomAppPath;

        public override bool CanInstall()
        {
            return Directory.Exists(AppPath);
        }

        public override void Install(string installedAppExePath)
        {
            var filtersPath = Path.Combine(AppPath, PsPluginSettingsBase.PluginInnerPath);
            if (!Directory.Exists(filtersPath))
            {
                filtersPath = Path.Combine(AppPath, PsPluginSettingsBase.PluginInnerPathOld);
                Directory.CreateDirectory(filtersPath);
            }

            var sourceFolderPath = Path.GetDirectoryName(installedAppExePath);
            var copiedFiles = Directory.GetFiles(sourceFolderPath, PsPluginSettingsBase.ExtentionMask).Select(file =>
            {
                var target = Path.Combine(filtersPath, Path.GetFileName(file));
                File.Copy(file, target, true);
                return target;
            }).ToList();

            RegistryHelper.SetCustomPluginPath(_settings.SourceManufacturer, _settings.SourceName, _settings.TargetName,
                string.Join(Path.PathSeparator.ToString(), copiedFiles));
        }

        public override void Uninstall(string installedAppExePath)
        {
            var copiedFiles = RegistryHelper.GetCustomPluginPath(_settings.SourceManufacturer, _settings.SourceName, _settings.TargetName);
            foreach (var file in copiedFiles.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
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
