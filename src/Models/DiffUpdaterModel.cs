using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using Installer.DataModels;
using Installer.Helpers;
using Installer.Localizer;
using Newtonsoft.Json;

namespace Installer.Models
{
    internal class DiffUpdaterModel
    {
        #region Private fields

        private string _luminarPath;
        private string _updateFilesPath;
        private List<FileConfig> _remoteFileConfigs;
        private List<FileConfig> _localFileConfigs;
        private IEnumerable<FileConfig> _downloadConfigs;

        #endregion Private fields

        #region Delegates

        public event Action<int> ConfigsGenerationProgressChanged;

        #endregion Delegates

        #region Public methods

        /// <summary>
        /// Constructor for <see cref="DiffUpdaterModel"/>
        /// </summary>
        /// <param name="luminarPath">Local Luminar path</param>
        /// <param name="jsonData">Remote file configs in JSON string</param>
        public DiffUpdaterModel(string luminarPath, string jsonData, string updateFilesPath)
        {
            _luminarPath = luminarPath;
            _updateFilesPath = updateFilesPath;
            _remoteFileConfigs = JsonConvert.DeserializeObject<List<FileConfig>>(jsonData);
        }

        /// <summary>
        /// Initializes the properties of <see cref="DiffUpdaterModel"/>
        /// </summary>
        public void Init()
        {
            _localFileConfigs = GenerateLocalFileConfigs();

            _downloadConfigs = _remoteFileConfigs
                            .Where(x => !_localFileConfigs.Any(
                                y => y.MD5Hash == x.MD5Hash && y.RelativePath.Contains(x.RelativePath)));

            _downloadConfigs = GetFileConfigsToDownload(_luminarPath);
        }

        /// <summary>
        /// Retrives files to download from remote config file.
        /// </summary>
        /// <param name="luminarPath">Local path of Luminar</param>
        /// <returns>Collection of files to download</returns>
        private IEnumerable<FileConfig> GetFileConfigsToDownload(string luminarPath)
        {
            IEnumerable<FileConfig> filesToDownload = null;
            try
            {
                if (_remoteFileConfigs != null &&
                    _localFileConfigs != null)
                {
                    filesToDownload = _remoteFileConfigs
                        .Where(x => !_localFileConfigs.Any(
                            y => y.MD5Hash == x.MD5Hash && y.RelativePath.Contains(x.RelativePath)));
                }
            }
            catch (Exception e)
            {
                LogHelper.Error(e.Message);
            }

            if (filesToDownload == null)
            {
                return new List<FileConfig>();
            }

            return filesToDownload;
        }

        /// <summary>
        /// Generates a file configs list for all local files.
        /// </summary>
        /// <returns>List of file configs for local directory.</returns>
        private List<FileConfig> GenerateLocalFileConfigs()
        {
            var processedCount = 0;
            var localFileConfigs = new List<FileConfig>();

            if (Directory.Exists(_luminarPath))
            {
                var allFilesCount = Directory.EnumerateFiles(_luminarPath, "*", SearchOption.AllDirectories).Count();

                foreach (var filePath in Directory.EnumerateFiles(_luminarPath, "*", SearchOption.AllDirectories))
                {
                    var fileConfig = new FileConfig
                    {
                        MD5Hash = FileSystemHelper.GetMD5FromFile(filePath),
                        RelativePath = filePath,
                    };

                    localFileConfigs.Add(fileConfig);
                    processedCount++;
                    var progress = (int)((double)processedCount / allFilesCount * 100);
                    ConfigsGenerationProgressChanged(progress);
                }
            }

            return localFileConfigs;
        }

        /// <summary>
        /// Generates list of the files to download from remote server
        /// </summary>
        /// <param name="updateFilesUrl">The url to the folder with updating files</param>
        /// <returns>The list of the configs of files to download</returns>
        public List<DownloadFileConfig> GetFilesToDownload(string updateFilesUrl)
        {
            var filesToDownload = new List<DownloadFileConfig>();

            foreach (var item in _downloadConfigs)
            {
                var fileName = Path.GetFileName(item.RelativePath);

                if (fileName[0] == ' ')
                {
                    fileName = fileName.Remove(0, 1);
                }

                var itemDestinationPath = Path.Combine(_updateFilesPath, item.MD5Hash, fileName);
                if (!IsInsideFolder(_updateFilesPath, itemDestinationPath))
                {
                    LogHelper.Error("Skipping file outside of the update folder: " + itemDestinationPath);
                    continue;
                }

                var downloadItem = new DownloadFileConfig
                {
                    Url = Path.Combine(updateFilesUrl, item.MD5Hash, HttpUtility.UrlEncode(fileName)).Replace("\\", "/"),
                    Size = item.Size,
                    DestinationPath = itemDestinationPath
                };

                filesToDownload.Add(downloadItem);
            }

            return filesToDownload.Distinct().ToList();
        }

        /// <summary>
        /// Applies the update.
        /// </summary>
        /// <returns>An empty string if the update has been successfully applied, 
        /// descriprion of the error otherwise.</returns>
        public string Update()
        {
            string message;
            if (!CheckDownloadedFiles(out message))
            {
                return message;
            }

            foreach (var file in _localFileConfigs.Where(x => !_remoteFileConfigs.Any(y => x.RelativePath.EndsWith(y.RelativePath))))
            {
                try
                {
                    if (File.Exists(file.RelativePath))
                        File.Delete(file.RelativePath);
                }
                catch (Exception ex)
                {
                    LogHelper.Error(ex.Message);
                }
            }

            foreach (var update in _downloadConfigs)
            {
                var sourcePath = GetSourcePath(update);
                var destinationPath = Path.Combine(_luminarPath, update.RelativePath.TrimStart('\\'));
                if (!IsInsideFolder(_luminarPath, destinationPath) || !IsInsideFolder(_updateFilesPath, sourcePath))
                {
                    LogHelper.Error("Skipping file outside of the application folder: " + update.RelativePath);
                    continue;
                }

                var directoryName = Path.GetDirectoryName(destinationPath);
                if (!Directory.Exists(directoryName))
                {
                    Directory.CreateDirectory(directoryName);
                }

                try
                {
                    File.Copy(sourcePath, destinationPath, true);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, TranslatorExtension.Translate("Error"));
                    return (e.Message);
                }
            }

            RemoveEmptyDirectories(_luminarPath);

            return String.Empty;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Checks whether all files has been downloaded correctly
        /// </summary>
        /// <param name="message">A message to be shown if check has been failed</param>
        /// <returns>True if check has been successful, false otherwise</returns>
        private bool CheckDownloadedFiles(out string message)
        {
            var result = true;
            message = String.Empty;

            foreach (var config in _downloadConfigs)
            {
                var sourcePath = GetSourcePath(config);
                if (!File.Exists(sourcePath))
                {
                    message = "File not found: " + sourcePath;
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the full path of the source file form the file config.
        /// </summary>
        /// <param name="config">The file config</param>
        /// <returns>The full path of the source file form the file config.</returns>
        private string GetSourcePath(FileConfig config)
        {
            var fileName = Path.GetFileName(config.RelativePath);
            return Path.Combine(_updateFilesPath, config.MD5Hash, fileName[0] == ' ' ? fileName.Remove(0, 1) : fileName);
        }

        /// <summary>
        /// Checks whether the path lies inside the specified base folder.
        /// </summary>
        private static bool IsInsideFolder(string basePath, string path)
        {
            var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Deletes all empty dirs in specified directory and it's subdirectories
        /// </summary>
        /// <param name="directoryPath">The path to directory from which empty subdirectories should be deleted</param>
        private void RemoveEmptyDirectories(string directoryPath)
        {
            foreach (var directory in Directory.GetDirectories(directoryPath))
            {
                RemoveEmptyDirectories(directory);

                if (!Directory.EnumerateFileSystemEntries(directory).Any())
                {
                    try
                    {
                        Directory.Delete(directory);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Error(ex.Message);
                    }
                }
            }
        }

        #endregion Private methods
    }
}
