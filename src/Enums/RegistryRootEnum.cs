/*
 * Short names of the five standard Windows registry root hives.
 */
namespace Installer.Enums
{
    public enum RegistryRootEnum
    {
        HKLM,
        HKCU,
        HKCR,
        HKCC,
        HKU
    }
}
