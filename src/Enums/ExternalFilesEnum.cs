/*
 * Files the installer fetches; None marks the start and end of the install sequence.
 */
namespace Installer.Enums
{
    public enum ExternalFilesEnum
    {
        None,
        Installer,
        Redistributables,
        Data
    }
}
