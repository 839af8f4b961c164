/*
 * Downloads a list of update files one at a time over HTTP, reporting cumulative progress and then
 * either completion or an error that carries a retry callback. The constructor clears the update
 * files folder and keeps two lists: a working list that shrinks as each file finishes, and a full
 * copy used at the end to re-fetch files that are missing or whose size differs from the expected
 * one. Each download is guarded by a 30-second inactivity timer that cancels the transfer if no
 * progress arrives.
 */
using Installer.DataModels;
using Installer.Helpers;
using Installer.Localizer;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using Timer = System.Timers.Timer;

namespace Installer.Models
{
    public class UpdateFilesDownloaderModel
    {
        /// <summary>
        /// Inactivity timeout for one download, in milliseconds, restarted on every progress
        /// notification.
        /// </summary>
        private const int _timeoutMs = 30000;

        private long _totalLengthDownloaded;
        /// <summary>
        /// URL of the last download that failed, handed to DownloadingFilesError.
        /// </summary>
        private string _fileUrl;
        /// <summary>
        /// Pending files; entries are removed as they complete, so a retry resumes with only what
        /// remains.
        /// </summary>
        private readonly List<DownloadFileConfig> _downloadFileConfigs;
        /// <summary>
        /// Full list kept for the final existence and size check.
        /// </summary>
        private readonly List<DownloadFileConfig> _originalDownloadFileConfigs;

        public event Action DownloadingFilesCompleted;
        public event Action<long> DownloadingFilesProgressChanged;
        /// <summary>
        /// Raised with the failing URL, the exception, and DownloadAsync itself as a callback that
        /// restarts on the remaining files.
        /// </summary>
        public event Action<string, Exception, Func<Task>> DownloadingFilesError;

        #region Public methods

        /// <summary>
        /// Constructor of <see cref="UpdateFilesDownloaderModel"/> class.
        /// </summary>
        /// <param name="downloadFileConfigs">
        /// List of the configs of the files to be downloaded from server</param>.
        public UpdateFilesDownloaderModel(List<DownloadFileConfig> downloadFileConfigs)
        {
            // Stored by reference, so the removals in DownloadAsync also shrink the list the
            // caller passed in.
            _downloadFileConfigs = downloadFileConfigs;
            _originalDownloadFileConfigs = new List<DownloadFileConfig>(downloadFileConfigs);
            Init();
        }

        /// <summary>
        /// Downloads the specified list of the files from server to the device.
        /// </summary>
        public async Task DownloadAsync()
        {
            // Iterates over a snapshot because the loop removes items from _downloadFileConfigs.
            var downloadFileConfigs = new List<DownloadFileConfig>(_downloadFileConfigs);

            try
            {
                foreach (var config in downloadFileConfigs)
                {
                    await DownloadFileAsync(config);
                    _downloadFileConfigs.Remove(config);
                }

                await EnsureFilesDownloadedAsync();
                DownloadingFilesCompleted();
            }
            catch (Exception ex)
            {
                DownloadingFilesError(_fileUrl, ex, DownloadAsync);
            }
        }

        #endregion Public methods

        #region Private methods

        private async Task EnsureFilesDownloadedAsync()
        {
            // Rechecks every original file except paths ending in Installer.exe; a file is fetched
            // again when it does not exist or its length differs from Size, e.g. a config with
            // Size 1024 and a 900-byte file on disk.
            var notDownloadedConfigs = _originalDownloadFileConfigs.Where(file =>
                        !file.DestinationPath.EndsWith("Installer.exe") &&
                       (!File.Exists(file.DestinationPath) ||
                       (new FileInfo(file.DestinationPath)).Length != file.Size)).ToList();

            if (notDownloadedConfigs.Any())
            {
                foreach (var fileConfig in notDownloadedConfigs)
                {
                    // Progress is not updated here, so these sizes are not added to the total
                    // twice; a failure propagates to the catch in DownloadAsync, and there is only
                    // this one extra pass.
                    await DownloadFileAsync(fileConfig, false);
                }
            }
        }

        private async Task DownloadFileAsync(DownloadFileConfig config, bool updateProgress = true)
        {
            // Creates the target folder first, since the download writes straight to
            // DestinationPath.
            var directoryPath = Path.GetDirectoryName(config.DestinationPath);

            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }

            await DownloadFileAsync(config.Url, config.DestinationPath, config.Size, updateProgress);
        }

        private async Task DownloadFileAsync(string url, string destinationPath, long fileSize, bool updateProgress = true)
        {
            using (var client = new WebClient())
            {
                using (var timer = new Timer(_timeoutMs))
                {
                    // Fires once; if no progress arrives for 30 seconds, a busy client is
                    // cancelled, which makes the awaited download end with an exception.
                    timer.AutoReset = false;
                    timer.Elapsed += (sender, e) =>
                    {
                        if (client.IsBusy)
                        {
                            client.CancelAsync();
                        }
                    };

                    try
                    {
                        client.DownloadProgressChanged += (sender, e) =>
                        {
                            // Any progress restarts the countdown, so only a stalled transfer
                            // times out, not a long one.
                            timer.Stop();
                            timer.Start();
                        };

                        timer.Start();
                        await client.DownloadFileTaskAsync(url, destinationPath);

                        if (updateProgress)
                        {
                            // Adds the expected size from the config, not the bytes received, so
                            // the reported value is a running sum of completed file sizes.
                            _totalLengthDownloaded += fileSize;
                            DownloadingFilesProgressChanged(_totalLengthDownloaded);
                        }
                    }
                    catch (Exception e)
                    {
                        // Rethrown after recording so the handler in DownloadAsync can report this
                        // URL.
                        _fileUrl = url;
                        LogHelper.Error($"Error occurred while downloading file {url}." + e.Message);
                        throw;
                    }
                }
            }
        }

        private void Init()
        {
            _totalLengthDownloaded = 0;

            // Recursively deletes anything left in the update files folder before downloading
            // starts.
            if (Directory.Exists(ApplicationHelper.Data.UpdateFilesFolderPath))
            {
                Directory.Delete(ApplicationHelper.Data.UpdateFilesFolderPath, true);
            }
        }

        #endregion Private methods
    }
}
