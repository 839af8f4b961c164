namespace Installer.DataModels
{
    /// <summary>
    /// One entry of the diff-update config: a file of the application and its hash.
    /// </summary>
    public class FileConfig
    {
        public string RelativePath { get; set; }

        public string MD5Hash { get; set; }

        public long Size { get; set; }
    }
}
