/*
 * Integration tests that run the analytics, feedback and diff-update helpers against the shared
 * server fixture. They check the results in the server's request log and on disk. Each test
 * instance gets its own temporary app folder. Dispose removes that folder together with the shared
 * update-files folder, so no test here can rely on downloads left by another. The Server
 * collection lets its classes share one fixture and keeps xUnit from running them in parallel.
 * This matters because WithUrlsAsync swaps process-wide URLs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Installer.DataModels;
using Installer.Enums;
using Installer.Helpers;
using Installer.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Installer.Tests
{
    /// <summary>
    /// Analytics and feedback POSTs, and the diff update against stubs/server.py.
    /// </summary>
    [Collection("Server")]
    public class AnalyticsAndUpdateTests : IDisposable
    {
        private readonly ServerFixture _server;
        /// <summary>
        /// xUnit creates a new class instance per test, so each test gets a fresh, uniquely named
        /// folder.
        /// </summary>
        private readonly string _appFolder = Path.Combine(Path.GetTempPath(), "UpdateTest-" + Guid.NewGuid().ToString("N"));

        public AnalyticsAndUpdateTests(ServerFixture server)
        {
            _server = server;
        }

        public void Dispose()
        {
            // The update-files folder is shared application state, so clearing it keeps each
            // test's downloads from reaching the next test.
            foreach (var folder in new[] { _appFolder, ApplicationHelper.Data.UpdateFilesFolderPath })
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public async Task EventAndFeedbackReachTheServer()
        {
            // A unique marker picks out this run's requests from a log that may hold lines from
            // earlier tests.
            var marker = Guid.NewGuid().ToString();

            await WithUrlsAsync(_server.BaseUrl, async () =>
            {
                Assert.True(await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.InstallStarted,
                    new Dictionary<string, string> { ["App_Version_to_Install"] = marker }));
                await EvderiaApiHelper.SubmitUninstallFeedbackAsync(
                    new UninstallFeedbackDataModel { ApplicationName = "App", Version = "1.0", Feedback = marker });
            });

            // The log is read as one JSON object per line. The event comes before the feedback
            // because the two calls are awaited in that order.
            var posts = File.ReadAllLines(_server.LogPath).Where(x => x.Contains(marker)).Select(JObject.Parse).ToList();
            Assert.Equal(2, posts.Count);
            Assert.Equal("InstallStarted", (string)posts[0]["Event"]);
            Assert.Equal(ApplicationHelper.Data.ClientId, (string)posts[0]["ClientId"]);
            Assert.Equal(ApplicationHelper.Data.Custom.ApplicationName, (string)posts[0]["ApplicationName"]);
            Assert.Equal(marker, (string)posts[0]["Data"]["App_Version_to_Install"]);
            Assert.Equal("1.0", (string)posts[1]["Version"]);
        }

        [Fact]
        public async Task SendEventAnswersFalseWhenNothingListens()
        {
            // Port 0 lets the OS choose a free port, and stopping the listener leaves nothing
            // accepting connections on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            await WithUrlsAsync($"http://localhost:{port}", async () =>
                Assert.False(await AnalyticsHelper.SendEvent(AnalyticsEventsEnum.FatalError)));
        }

        [Fact]
        public async Task DiffUpdateReplacesChangedDeletesRemovedAndKeepsUnchangedFiles()
        {
            var model = PrepareUpdate(out var files);
            // Only the changed file should be downloaded; the space in "app settings.txt" appears
            // as '+' in its URL.
            var download = Assert.Single(files);
            Assert.EndsWith("/app+settings.txt", download.Url);

            var downloader = new UpdateFilesDownloaderModel(files);
            var done = new TaskCompletionSource<bool>();
            downloader.DownloadingFilesCompleted += () => done.TrySetResult(true);
            downloader.DownloadingFilesProgressChanged += _ => { };
            // Any download error fails the awaited task, so the test reports the exception instead
            // of hanging.
            downloader.DownloadingFilesError += (url, ex, retry) => done.TrySetException(ex);
            await downloader.DownloadAsync();
            // Completion is signalled by the event, so the test waits for it and not only for
            // DownloadAsync.
            await done.Task;

            // An empty result from Update means every listed file was found and applied.
            Assert.Equal(string.Empty, model.Update());
            foreach (var name in new[] { "readme.txt", Path.Combine("Resources", "app settings.txt") })
            {
                Assert.Equal(File.ReadAllText(Path.Combine(_server.StubsPath, "www", "Data", name)),
                    File.ReadAllText(Path.Combine(_appFolder, name)));
            }
            // The Old folder held only a file the config no longer lists, so the update removes
            // it.
            Assert.False(Directory.Exists(Path.Combine(_appFolder, "Old")));
        }

        [Fact]
        public void UpdateNamesAFileThatWasNotDownloaded()
        {
            // Nothing is downloaded here, so Update has to report the missing changed file.
            var model = PrepareUpdate(out _);

            Assert.Contains("app settings.txt", model.Update());
            // The failed update leaves the file the config no longer lists in place.
            Assert.True(File.Exists(Path.Combine(_appFolder, "Old", "removed.txt")));
        }

        [Fact]
        public async Task FileThatFailsItsRecheckIsReportedAndNotCompleted()
        {
            Directory.CreateDirectory(_appFolder);
            var source = Path.Combine(_appFolder, "source.txt");
            File.WriteAllText(source, "data");
            var downloader = new UpdateFilesDownloaderModel(new List<DownloadFileConfig>
            {
                new DownloadFileConfig { Url = new Uri(source).AbsoluteUri, Size = 5,
                    DestinationPath = Path.Combine(ApplicationHelper.Data.UpdateFilesFolderPath, "md5", "source.txt") }
            });
            var events = new List<string>();
            downloader.DownloadingFilesCompleted += () => events.Add("completed");
            // The progress handler deletes the source during the download, so the later recheck
            // fails. Only an error event should follow, with no completion.
            downloader.DownloadingFilesProgressChanged += _ => File.Delete(source);
            downloader.DownloadingFilesError += (url, ex, retry) => events.Add("error");
            await downloader.DownloadAsync();

            Assert.Equal(new[] { "error" }, events);
        }

        [Fact]
        public void UpdateFindsADownloadedFileWhoseNameBeginsWithASpace()
        {
            Directory.CreateDirectory(_appFolder);
            // A relative path with a leading space checks that the name is used as given, not
            // trimmed.
            var model = new DiffUpdaterModel(_appFolder, "[{\"RelativePath\":\" notes.txt\",\"MD5Hash\":\"md5\",\"Size\":5}]",
                ApplicationHelper.Data.UpdateFilesFolderPath);
            model.ConfigsGenerationProgressChanged += _ => { };
            model.Init();
            var download = Assert.Single(model.GetFilesToDownload("http://localhost/files"));
            // Writing the file at its destination stands in for a real download.
            Directory.CreateDirectory(Path.GetDirectoryName(download.DestinationPath));
            File.WriteAllText(download.DestinationPath, "notes");

            Assert.Equal(string.Empty, model.Update());
            Assert.Equal("notes", File.ReadAllText(Path.Combine(_appFolder, " notes.txt")));
        }

        /// <summary>
        /// An installed copy with one unchanged file, one changed file and one the config no longer lists.
        /// </summary>
        private DiffUpdaterModel PrepareUpdate(out List<DownloadFileConfig> files)
        {
            Directory.CreateDirectory(Path.Combine(_appFolder, "Resources"));
            Directory.CreateDirectory(Path.Combine(_appFolder, "Old"));
            File.Copy(Path.Combine(_server.StubsPath, "www", "Data", "readme.txt"), Path.Combine(_appFolder, "readme.txt"));
            File.WriteAllText(Path.Combine(_appFolder, "Resources", "app settings.txt"), "old settings");
            File.WriteAllText(Path.Combine(_appFolder, "Old", "removed.txt"), "no longer shipped");

            // The fixture's install info supplies both the diff config URL and the base URL for
            // the files to download.
            var info = WebHelper.GetXmlData<AppInstallInfo>(_server.BaseUrl + "/AppInstallInfo.xml");
            var model = new DiffUpdaterModel(_appFolder, WebHelper.GetStringData(info.DiffUpdateConfigUrl),
                ApplicationHelper.Data.UpdateFilesFolderPath);
            model.ConfigsGenerationProgressChanged += _ => { };
            model.Init();
            files = model.GetFilesToDownload(info.DiffUpdateFilesUrl);

            return model;
        }

        private static async Task WithUrlsAsync(string baseUrl, Func<Task> action)
        {
            // The original URLs are saved and restored in finally, so later tests see them even
            // when the action throws.
            var (eventsUrl, feedbackUrl) = (UrlHelper.Urls.Analytics.EventsUrl, UrlHelper.Urls.Api.UninstallFeedbackUrl);
            UrlHelper.Urls.Analytics.EventsUrl = baseUrl + "/events";
            UrlHelper.Urls.Api.UninstallFeedbackUrl = baseUrl + "/feedback";
            try
            {
                await action();
            }
            finally
            {
                UrlHelper.Urls.Analytics.EventsUrl = eventsUrl;
                UrlHelper.Urls.Api.UninstallFeedbackUrl = feedbackUrl;
            }
        }
    }
}
