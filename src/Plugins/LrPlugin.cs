/*
 * Installs a Lightroom Classic plugin by expanding embedded template resources into a folder under
 * the user's roaming Adobe\Lightroom\Modules folder, and removes that folder on uninstall.
 * Detection only checks that the Adobe\Lightroom folder exists under application data. That same
 * check sets the initial selection and answers CanInstall. Each Install call writes every template
 * with its placeholders filled: the app name, the installed executable path, the name without
 * spaces and a GUID created for that call.
 */
using System;
using System.IO;
using System.Linq;
using Installer.Helpers;

namespace Installer.Plugins
{
    /// <summary>
    /// Lightroom host: a &lt;spacelessAppName&gt;.lrplugin folder written from the embedded templates
    /// into Lightroom's Modules folder.
    /// </summary>
    public class LrPlugin : PluginBase
    {
        private const string TemplatesResourcePrefix = "Installer.Resources.Plugins.Lightroom.";

        /// <summary>
        /// Computed once per process from the current user's roaming application data folder.
        /// </summary>
        private static readonly string LightroomFolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "Lightroom");

        private readonly string _appName;

        public LrPlugin(string appName) : base(PluginEnum.Lightroom, "Lightroom Classic")
        {
            _appName = appName;
            SelectedForInstall = IsAppDetected;
        }

        public override bool IsAppDetected => Directory.Exists(LightroomFolderPath);

        /// <summary>
        /// For "My App" this is "MyApp", which gives the folder MyApp.lrplugin.
        /// </summary>
        private string SpacelessAppName => _appName.Replace(" ", "");

        private string PluginFolderPath => Path.Combine(LightroomFolderPath, "Modules", $"{SpacelessAppName}.lrplugin");

        public override bool CanInstall()
        {
            return IsAppDetected;
        }

        public override void Install(string installedAppExePath)
        {
            // One GUID is shared by every template written in this call; a later install generates
            // a new one.
            var guid = Guid.NewGuid().ToString();
            // CreateDirectory also makes a missing Modules folder and does nothing when the folder
            // already exists. WriteAllText then overwrites same-named files and leaves other files
            // in place.
            Directory.CreateDirectory(PluginFolderPath);

            var templates = typeof(LrPlugin).Assembly.GetManifestResourceNames().Where(name => name.StartsWith(TemplatesResourcePrefix));
            foreach (var resourceName in templates)
            {
                string text;
                using (var reader = new StreamReader(GetResourceStream(resourceName)))
                {
                    text = reader.ReadToEnd();
                }

                text = text.Replace(LrPluginPlaceholders.AppName, _appName)
                    .Replace(LrPluginPlaceholders.PluginPath, installedAppExePath)
                    .Replace(LrPluginPlaceholders.SpacelessAppName, SpacelessAppName)
                    .Replace(LrPluginPlaceholders.Guid, guid);

                // The output name is the resource name minus the prefix, e.g.
                // Installer.Resources.Plugins.Lightroom.Info.lua becomes Info.lua.
                File.WriteAllText(Path.Combine(PluginFolderPath, resourceName.Substring(TemplatesResourcePrefix.Length)), text);
            }
        }

        public override void Uninstall(string installedAppExePath)
        {
            FileSystemHelper.RemoveDirectory(PluginFolderPath);
        }
    }
}
