/*
 * Shared base for host-application plugins. It holds the identifier, display name, the user's
 * selection and an optional custom host path. Detection, install and uninstall are left to
 * subclasses, which get access to the assembly's embedded resources through it.
 */
using System.IO;
using Installer.Helpers;
using Installer.Interfaces;

namespace Installer.Plugins
{
    public abstract class PluginBase : IPlugin
    {
        private const string IconResourceName = "Installer.Resources.Plugins.placeholder.png";

        protected PluginBase(PluginEnum id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        public PluginEnum Id { get; }

        public string DisplayName { get; }

        /// <summary>
        /// Set from outside; PsPlugin prefers it over the detected host folder whenever it is not
        /// empty.
        /// </summary>
        public string CustomAppPath { get; set; }

        public bool SelectedForInstall { get; set; }

        public abstract bool IsAppDetected { get; }

        /// <summary>
        /// One blank placeholder image for all plugins, exported into the installer's temp folder.
        /// </summary>
        public string IconPath
        {
            get
            {
                var path = Path.Combine(ApplicationHelper.Data.TempFolderPath, "placeholder.png");
                // The file is checked on every get, so a deleted copy is written again, while an
                // existing one is reused as it is.
                if (!File.Exists(path))
                {
                    // The temp folder may not exist yet; CreateDirectory does nothing when it
                    // does.
                    Directory.CreateDirectory(ApplicationHelper.Data.TempFolderPath);
                    using (var resource = GetResourceStream(IconResourceName))
                    using (var file = File.Create(path))
                    {
                        resource.CopyTo(file);
                    }
                }

                return path;
            }
        }

        public abstract bool CanInstall();

        public abstract void Install(string installedAppExePath);

        public abstract void Uninstall(string installedAppExePath);

        protected static Stream GetResourceStream(string resourceName)
        {
            // GetManifestResourceStream returns null when no resource has exactly this name, and
            // the comparison is case-sensitive.
            return typeof(PluginBase).Assembly.GetManifestResourceStream(resourceName);
        }
    }
}
