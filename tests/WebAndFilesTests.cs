/*
 * Runs downloads, zip extraction and redistributable installs against the shared stub server and a
 * temp folder for each test. Each helper reports its end through events, so Outcome turns that
 * into a blocking call: the start delegate wires completion to null and error to the exception,
 * and the test asserts on what came back. Dispose deletes the temp folder after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Installer.DataModels;
using Installer.Helpers;
using Xunit;

namespace Installer.Tests
{
    [Collection("Server")]
    public class WebAndFilesTests : IDisposable
    {
        /// <summary>
        /// xUnit makes one instance for each test, so the GUID keeps tests from sharing files.
        /// </summary>
        private readonly string _temp = Path.Combine(Path.GetTempPath(), "WebAndFilesTests-" + Guid.NewGuid().ToString("N"));
        private readonly ServerFixture _server;

        public WebAndFilesTests(ServerFixture server)
        {
            _server = server;
            Directory.CreateDirectory(_temp);
        }

        public void Dispose()
        {
            Directory.Delete(_temp, true);
        }

        /// <summary>
        /// Starts a job and waits for its end event: null on success, else the reported error.
        /// </summary>
        private static Exception Outcome(Action<Action<Exception>> start)
        {
            var done = new TaskCompletionSource<Exception>();
            // TrySetResult keeps the first outcome, so a second end event does not throw.
            start(ex => done.TrySetResult(ex));
            // Waits at most 30 seconds; a helper that never raises an end event fails the test
            // instead of hanging it.
            Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "no end event");
            return done.Task.Result;
        }

        private static Exception Extract(ZipHelper extractor)
        {
            return Outcome(done =>
            {
                // The handlers are attached before StartExtract, so an end raised at once is still
                // caught.
                extractor.ExtractCompleted += () => done(null);
                extractor.ExtractError += done;
                extractor.StartExtract(true);
            });
        }

        private static Exception Download(DownloadHelper downloader)
        {
            return Outcome(done =>
            {
                downloader.DownloadCompleted += () => done(null);
                downloader.DownloadError += done;
                downloader.StartDownload();
            });
        }

        [Fact]
        public void DataZip_IsDownloadedAndExtractedIntoInstallFolder()
        {
            var zipPath = Path.Combine(_temp, "Data.zip");
            // The stub server serves Data.zip; null here means the error event was not raised.
            Assert.Null(Download(new DownloadHelper($"{_server.BaseUrl}/Data.zip", zipPath)));

            var folder = Path.Combine(_temp, "Install");
            var progress = new ConcurrentQueue<int>();
            var extractor = new ZipHelper(zipPath, folder);
            extractor.ProgressChanged += progress.Enqueue;

            Assert.Null(Extract(extractor));
            // The last progress value reported must be 100.
            Assert.Equal(100, progress.Last());
            var www = Path.Combine(_server.StubsPath, "www", "Data");
            Assert.Equal(File.ReadAllText(Path.Combine(www, "readme.txt")), File.ReadAllText(Path.Combine(folder, "readme.txt")));
            // A nested folder and a file name with a space must come through extraction intact.
            Assert.True(File.Exists(Path.Combine(folder, "Resources", "app settings.txt")));
        }

        [Fact]
        public void MissingFile_IsReportedAsProtocolError()
        {
            var error = Download(new DownloadHelper($"{_server.BaseUrl}/Missing.zip", Path.Combine(_temp, "Missing.zip")));

            // A file the server does not have comes back as a WebException with ProtocolError
            // status instead of a completed download.
            Assert.Equal(WebExceptionStatus.ProtocolError, Assert.IsType<WebException>(error).Status);
        }

        [Fact]
        public void BrokenZip_IsReportedAsExtractError()
        {
            var zipPath = Path.Combine(_temp, "Broken.zip");
            File.WriteAllText(zipPath, "not a zip archive");

            // Any error counts: the test checks only that a file that is not a zip raises
            // ExtractError instead of completing.
            Assert.NotNull(Extract(new ZipHelper(zipPath, Path.Combine(_temp, "Out"))));
        }

        [Fact]
        public void MissingLocalInfoFile_GivesNull()
        {
            // A local path that does not exist gives null rather than an exception.
            Assert.Null(WebHelper.GetXmlData<AppInstallInfo>(Path.Combine(_temp, "AppInstallInfo.xml")));
        }

        // A script stands in for a redistributable installer. Exit codes are 8-bit on Linux, so the
        // Windows reboot codes (3010, 1641) can't come from a process here.
        private Exception Install(int exitCode, out DependencyHelper installer)
        {
            var path = Path.Combine(_temp, $"redist{exitCode}.sh");
            File.WriteAllText(path, $"#!/bin/sh\nexit {exitCode}\n");
            // The script is made executable so that it can be started as a process.
            Process.Start("chmod", $"+x \"{path}\"").WaitForExit();

            // The helper is also kept in a local because an out parameter cannot be used inside
            // the lambda.
            var helper = installer = new DependencyHelper(path, true);
            return Outcome(done =>
            {
                helper.InstallCompleted += () => done(null);
                helper.InstallError += done;
                helper.Install();
            });
        }

        [Fact]
        public void Installer_SucceedsOnZeroAndFailsOnErrorCode()
        {
            Assert.Null(Install(0, out var succeeded));
            // Exit code 0 completes with no forced reboot; exit code 2 raises InstallError, and
            // its message contains the code.
            Assert.False(succeeded.IsRebootForced);

            Assert.Contains("2", Install(2, out _).Message);
        }
    }
}
