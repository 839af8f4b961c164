/*
 * Bundle choices; Default has the value zero, so an unset field means Default.
 */
namespace Installer.Enums
{
    public enum BundleIdEnum
    {
        Default,
        AirMagic,
        LuminarFlex
    }
}
