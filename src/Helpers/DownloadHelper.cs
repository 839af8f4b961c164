/*
 * Wraps a WebClient download. StartDownload builds a fresh client on each call, forwards
 * percentage progress and routes completion to one handler. StopDownload sets IsCanceled before
 * cancelling, so the handler reports the cancel as DownloadCompleted; callers check IsCanceled to
 * tell a cancel from a finished download.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace Installer.Helpers
{
    /// <summary>
    /// Downloads one file (a URL or a local path) in the background; a canceled download also ends with DownloadCompleted.
    /// </summary>
    public class DownloadHelper
    {
        private readonly string _filePath;
        private WebClient _client;

        public event Action<int> ProgressChanged;
        public event Action DownloadCompleted;
        public event Action<Exception> DownloadError;

        public string SourceUrl { get; }

        public bool IsCanceled { get; private set; }

        public DownloadHelper(string url, string filePath)
        {
            SourceUrl = url;
            _filePath = filePath;
        }

        public void StartDownload()
        {
            IsCanceled = false;

            // The previous client is disposed, so StartDownload can be called again to retry
            // without leaking it.
            _client?.Dispose();
            _client = new WebClient();
            _client.DownloadProgressChanged += (sender, e) => ProgressChanged?.Invoke(e.ProgressPercentage);
            _client.DownloadFileCompleted += OnDownloadFileCompleted;
            // An absolute local path becomes a file URI, so a repair copy in the uninstaller
            // folder downloads the same way. A relative path throws UriFormatException right here,
            // not through DownloadError.
            _client.DownloadFileAsync(new Uri(SourceUrl), _filePath);
        }

        public void StopDownload()
        {
            IsCanceled = true;
            _client?.CancelAsync();
        }

        private void OnDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Error != null && !IsCanceled)
            {
                DownloadError?.Invoke(e.Error);
            }
            else
            {
                DownloadCompleted?.Invoke();
            }
        }
    }
}
