using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;

namespace Installer.Helpers
{
    /// <summary>
    /// Extracts a zip into a folder in the background, reporting progress per entry; a canceled extraction also ends with ExtractCompleted.
    /// </summary>
    public class ZipHelper
    {
        private readonly string _folderPath;

        public event Action<int> ProgressChanged;
        public event Action ExtractCompleted;
        public event Action<Exception> ExtractError;

        public string SourceFile { get; }

        public bool IsCanceled { get; private set; }

        public ZipHelper(string zipFile, string folderPath)
        {
            SourceFile = zipFile;
            _folderPath = folderPath;
        }

        public void StartExtract(bool overwrite)
        {
            IsCanceled = false;
            Task.Run(() => Extract(overwrite));
        }

        public void StopExtract()
        {
            IsCanceled = true;
        }

        private void Extract(bool overwrite)
        {
            try
            {
                using (var archive = ZipFile.OpenRead(SourceFile))
                {
                    var entries = archive.Entries;

                    for (var i = 0; i < entries.Count && !IsCanceled; i++)
                    {
                        var path = Path.Combine(_folderPath, entries[i].FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(path));

                        if (entries[i].Name.Length > 0)
                        {
                            entries[i].ExtractToFile(path, overwrite);
                        }

                        ProgressChanged?.Invoke((i + 1) * 100 / entries.Count);
                    }
                }
            }
            catch (Exception ex)
            {
                ExtractError?.Invoke(ex);
                return;
            }

            ExtractCompleted?.Invoke();
        }
    }
}
