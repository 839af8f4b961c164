/*
 * The two stages of a diff update: config generation, then file downloading.
 */
namespace Installer.Enums
{
    public enum UpdateStatesEnum
    {
        ConfigGeneration,
        FilesDownloading
    }
}
