/*
 * Describes a plugin by its flag ID, display name and icon, and whether its app was detected. It
 * carries a user selection and optional custom app path, and has install and uninstall actions
 * that take the installed executable path.
 */
using Installer.Plugins;

namespace Installer.Interfaces
{
    public interface IPlugin
    {
        PluginEnum Id { get; }
        string DisplayName { get; }
        bool CanInstall();
        void Install(string installedAppExePath);
        void Uninstall(string installedAppExePath);
        bool IsAppDetected { get; }
        string IconPath { get; }
        string CustomAppPath { get; set; }
        bool SelectedForInstall { get; set; }
    }
}
