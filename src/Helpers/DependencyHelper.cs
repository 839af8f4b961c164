/*
 * Installs one dependency on a pool thread. Install starts the process and waits for it, then maps
 * the exit code to InstallCompleted or InstallError. Both events are raised on that background
 * thread, so handlers that touch UI must marshal to it. IsRebootForced is set before either event
 * fires, so handlers can read it.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Installer.Helpers
{
    /// <summary>
    /// Runs one dependency installer (.msi through msiexec, else the file itself) silently in the background.
    /// </summary>
    public class DependencyHelper
    {
        /// <summary>
        /// 3010 and 1641 are the Windows Installer codes for success with a reboot required or
        /// started; both count as success.
        /// </summary>
        private static readonly int[] RebootExitCodes = { 3010, 1641 };

        // ERROR_PRODUCT_VERSION: a redistributable of this or a newer version is already installed.
        private const int AlreadyInstalledExitCode = 1638;

        private readonly bool _isRedist;

        public event Action InstallCompleted;
        public event Action<Exception> InstallError;

        public string Path { get; }

        public bool IsRebootForced { get; private set; }

        public DependencyHelper(string path, bool isRedist)
        {
            Path = path;
            _isRedist = isRedist;
        }

        public void Install()
        {
            Task.Run(() =>
            {
                int exitCode;

                try
                {
                    exitCode = Run();
                }
                catch (Exception ex)
                {
                    InstallError?.Invoke(ex);
                    return;
                }

                IsRebootForced = RebootExitCodes.Contains(exitCode);

                // Example: a redistributable that returns 1638 completes, while a
                // non-redistributable that returns 1638 raises InstallError with that code.
                if (exitCode == 0 || IsRebootForced || (_isRedist && exitCode == AlreadyInstalledExitCode))
                {
                    InstallCompleted?.Invoke();
                }
                else
                {
                    InstallError?.Invoke(new Exception($"The installer exited with code {exitCode}"));
                }
            });
        }

        private int Run()
        {
            // The extension is compared case-insensitively, so setup.MSI also goes through msiexec
            // /i.
            var startInfo = string.Equals(System.IO.Path.GetExtension(Path), ".msi", StringComparison.OrdinalIgnoreCase)
                ? new ProcessStartInfo("msiexec", $"/i \"{Path}\" /quiet /norestart")
                : new ProcessStartInfo(Path, "/quiet /norestart");

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;

            // A missing or unstartable file throws here, and the catch in Install turns that into
            // InstallError.
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
