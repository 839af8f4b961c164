/*
 * The four actions the installer can perform on the application.
 */
namespace Installer.Enums
{
    public enum InstallActionEnum
    {
        Install,
        Update,
        Repair,
        Uninstall
    }
}
