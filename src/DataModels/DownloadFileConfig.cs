/*
 * A file to download: its source URL, size and destination path.
 */
namespace Installer.DataModels
{
    public class DownloadFileConfig
    {
        public string Url { get; set; }

        public long Size { get; set; }

        public string DestinationPath { get; set; }
    }
}
