/*
 * Starts, restarts and stops processes for the installer, and asks the two yes-or-no questions
 * that can end it. Both restart paths rebuild the current command line with GetCurrentArgsString
 * and pass it to RunProcessExitCurrent, which starts the new process and then shuts this WPF
 * application down through its dispatcher. Failures to start or kill a process are logged, not
 * thrown, so callers see them only as a false result or a process still running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using Installer.DataModels;
using Installer.Localizer;

namespace Installer.Helpers
{
    public static class ProcessHelper
    {
        public static bool IsRunFromTemp(string tempFolder)
        {
            // Full paths are compared with trailing separators trimmed and case ignored, so
            // C:\Temp\App_Installer\ and c:\temp\app_installer count as the same folder.
            var runFolder = Path.GetDirectoryName(GetCurrentProcessPath());

            return string.Equals(Path.GetFullPath(runFolder).TrimEnd(Path.DirectorySeparatorChar),
                Path.GetFullPath(tempFolder).TrimEnd(Path.DirectorySeparatorChar), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Copies the running installer into the temp folder and restarts it from there with the same arguments.
        /// </summary>
        public static bool RunCopyFromTemp(string tempFolder, string exeName)
        {
            try
            {
                var path = Path.Combine(tempFolder, exeName);

                // File.Copy does not create folders, so the folder is made first; a copy left by
                // an earlier run is overwritten.
                Directory.CreateDirectory(tempFolder);
                File.Copy(GetCurrentProcessPath(), path, true);
                RunProcessExitCurrent(path, false, GetCurrentArgsString());

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not run the installer from the temp folder", ex);
                return false;
            }
        }

        public static string GetArgsString(IEnumerable<string> args)
        {
            // An argument holding a space is quoted so it stays one argument after the restart:
            // /update and C:\My Files give /update "C:\My Files".
            return string.Join(" ", args.Select(x => x.Contains(" ") ? $"\"{x}\"" : x));
        }

        public static void RunProcessExitCurrent(string path, bool asAdmin, string args)
        {
            // The runas verb, which asks for elevation, needs UseShellExecute; if the start
            // throws, for example when elevation is declined, Shutdown is not reached and this
            // instance keeps running.
            Process.Start(new ProcessStartInfo(path, args) { UseShellExecute = true, Verb = asAdmin ? "runas" : string.Empty });

            Shutdown();
        }

        public static string GetCurrentProcessPath()
        {
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        /// <summary>
        /// The name of the installed application (or its legacy name) when it is running, else "".
        /// </summary>
        public static string GetRunnedAppName(InstallerCustomDataModel custom)
        {
            // The current name is checked before the legacy one, and an empty legacy name is
            // skipped.
            return new[] { custom.ApplicationName, custom.LegacyCustomApplicationName }
                .FirstOrDefault(x => !string.IsNullOrEmpty(x) && Process.GetProcessesByName(x).Length > 0) ?? string.Empty;
        }

        public static void TryFinishProcessByAppName(string name)
        {
            foreach (var process in Process.GetProcessesByName(name))
            {
                try
                {
                    process.Kill();
                    // Each process is awaited after the kill, so the caller goes on only once it
                    // has ended; a failure is logged and the loop moves to the next process.
                    process.WaitForExit();
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"Can not finish {name}", ex);
                }
            }
        }

        public static void AskTryAgainConfirmation()
        {
            var result = MessageBox.Show("Please check your internet connection and try again.".Translate(), "We're having trouble connecting.".Translate(),
                MessageBoxButton.OKCancel, "Try again".Translate(), "Cancel".Translate(), MessageBoxImage.None);

            // Any answer but OK ends the installer; on OK the method returns and the caller
            // retries.
            if (result != MessageBoxResult.OK)
            {
                Shutdown();
            }
        }

        public static bool AskExitConfirmation()
        {
            var result = MessageBox.Show("Are you sure you want to cancel the installation?".Translate(), "Warning!".Translate(),
                MessageBoxButton.OKCancel, "Yes".Translate(), "No".Translate(), MessageBoxImage.None);

            return result == MessageBoxResult.OK;
        }

        public static void RunAsAdministrator()
        {
            try
            {
                RunProcessExitCurrent(GetCurrentProcessPath(), true, GetCurrentArgsString());
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not restart the installer as administrator", ex);
            }
        }

        /// <summary>
        /// Starts the installed application through the shell, so it runs without the installer's administrator rights.
        /// </summary>
        public static void RunProcessNoAdmin(string path)
        {
            Process.Start("explorer.exe", $"\"{path}\"");
        }

        private static string GetCurrentArgsString()
        {
            // The first command-line item is this executable's path, which the new process gets as
            // its file name instead.
            return GetArgsString(Environment.GetCommandLineArgs().Skip(1));
        }

        private static void Shutdown()
        {
            // Going through the dispatcher lets worker threads call this as well as the UI thread.
            Application.Current.Dispatcher.Invoke(() => Application.Current.Shutdown());
        }
    }
}
