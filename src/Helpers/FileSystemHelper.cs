/*
 * Handles the install's file-system chores: deleting folders, measuring sizes and free space,
 * reading file versions and MD5 hashes, unblocking downloads, and making or removing the all-users
 * desktop and Start-menu shortcuts. RemoveDirectory, UnblockFile, CreateShortcuts and
 * RemoveShortcuts log their failures instead of throwing. GetDirectorySize, GetDriveFreeSpace,
 * GetFileVersion and GetMD5FromFile let exceptions reach the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Installer.Interfaces;

namespace Installer.Helpers
{
    public static class FileSystemHelper
    {
        /// <summary>
        /// Called directly with a path:stream name to delete an alternate data stream. Its return
        /// value is not checked, so a file without the stream passes silently.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool DeleteFile(string path);

        public static void RemoveDirectory(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    // A recursive delete; a locked file makes it throw, and the failure is only
                    // logged.
                    Directory.Delete(path, true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"Can not remove {path}", ex);
            }
        }

        public static long GetDirectorySize(string path)
        {
            // Adds up the file lengths in all subfolders; a missing folder counts as 0 bytes.
            return Directory.Exists(path)
                ? new DirectoryInfo(path).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length)
                : 0;
        }

        public static long GetDriveFreeSpace(string path)
        {
            // The path is reduced to its root first, so a folder that does not exist yet still
            // gives its drive's free space; for example, C:\Apps\New gives C:\.
            return new DriveInfo(Path.GetPathRoot(Path.GetFullPath(path))).AvailableFreeSpace;
        }

        public static Version GetFileVersion(string path)
        {
            var info = File.Exists(path) ? FileVersionInfo.GetVersionInfo(path) : null;

            // The version is built from the four numeric parts, not by parsing the FileVersion
            // text. A missing file, or one with no version resource, gives null.
            return info?.FileVersion == null ? null : new Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart, info.FilePrivatePart);
        }

        /// <summary>
        /// Removes the "downloaded from the internet" mark (the Zone.Identifier stream) so the file starts without a warning.
        /// </summary>
        public static void UnblockFile(string path)
        {
            try
            {
                DeleteFile(path + ":Zone.Identifier");
            }
            catch (Exception ex)
            {
                LogHelper.Debug($"Can not unblock {path}: {ex.Message}");
            }
        }

        /// <summary>
        /// Lower-case hex MD5 of the file, as the diff-update config gives it.
        /// </summary>
        public static string GetMD5FromFile(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                // The hash bytes are written as hex with the separating hyphens removed and then
                // lower-cased, to match the config's form.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
            }
        }

        public static void CreateShortcuts(string appName, string exePath, string shortcutGuid)
        {
            IShortcutManager shortcutManager = new ShortcutManager();

            try
            {
                // An exception ends the loop, so a failed desktop shortcut also skips the
                // Start-menu one.
                foreach (var shortcutPath in GetShortcutPaths(appName))
                {
                    // The app name goes in with its spaces removed, so My App becomes MyApp.
                    shortcutManager.CreateShortcut(shortcutPath, exePath, appName.Replace(" ", string.Empty), shortcutGuid);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not create shortcuts", ex);
            }
        }

        public static void RemoveShortcuts(string appName)
        {
            // Only existing shortcuts are deleted, and each delete has its own try, so one failure
            // does not stop the other.
            foreach (var shortcutPath in GetShortcutPaths(appName).Where(File.Exists))
            {
                try
                {
                    File.Delete(shortcutPath);
                }
                catch (Exception ex)
                {
                    LogHelper.Error($"Can not remove {shortcutPath}", ex);
                }
            }
        }

        private static string[] GetShortcutPaths(string appName)
        {
            // Both CreateShortcuts and RemoveShortcuts use this one list, which keeps them working
            // on the same two .lnk files.
            return new[]
            {
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory), appName + ".lnk"),
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), appName + ".lnk")
            };
        }
    }
}
