/*
 * One file of the install sequence (Redistributables.zip, then Data.zip) or the new installer:
 * where it comes from, where it is downloaded and extracted, and how far it has got.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Installer.Enums;
using Installer.Helpers;
using Installer.Interfaces;

namespace Installer.DataModels
{
    public class ExternalFileInfo
    {
        private static readonly string[] InstallerExtensions = { ".exe", ".msi" };

        public ExternalFilesEnum Id { get; }

        public string SourceUrl { get; }

        public string DownloadFilePath { get; }

        public string ExtractFolderPath { get; }

        /// <summary>
        /// Only Redistributables and Data get an extract folder, so the Installer file stays a
        /// plain download and a None object has no paths at all.
        /// </summary>
        public bool IsExtractable => ExtractFolderPath != null;

        public bool IsDownloaded { get; set; }

        public bool IsExtracted { get; set; }

        public List<string> FilesToInstall { get; } = new List<string>();

        public ExternalFileInfo(ExternalFilesEnum id, IAppInstallInfo appInstallInfo, IVersionedDataUrl installerInfo,
            string tempFolderPath, string installFolderPath, string uninstallerFolderPath, bool isRepair)
        {
            Id = id;

            // None is where GetNextFileId starts and ends the sequence; its object keeps only the
            // id, with SourceUrl, DownloadFilePath and ExtractFolderPath left null.
            if (id == ExternalFilesEnum.None)
            {
                return;
            }

            SourceUrl = GetSourceUrl(id, appInstallInfo, installerInfo, uninstallerFolderPath, isRepair);
            DownloadFilePath = GetFilePath(tempFolderPath, id);

            switch (id)
            {
                case ExternalFilesEnum.Redistributables:
                    // Redistributables unpack into a temp subfolder that InitFilesToInstall later
                    // scans, while Data unpacks straight into the install folder.
                    ExtractFolderPath = Path.Combine(tempFolderPath, "Redistributables");
                    break;
                case ExternalFilesEnum.Data:
                    ExtractFolderPath = installFolderPath;
                    break;
            }
        }

        /// <summary>
        /// Collects the redistributable installers that the extraction left, in name order.
        /// </summary>
        public void InitFilesToInstall()
        {
            // Cleared first, so calling it again after a fresh extraction gives no duplicates.
            FilesToInstall.Clear();

            // Any id other than Redistributables, or a folder that extraction has not created yet,
            // leaves the list empty.
            if (Id != ExternalFilesEnum.Redistributables || !Directory.Exists(ExtractFolderPath))
            {
                return;
            }

            // Subfolders are searched too, and the extension is lower-cased before the check, so
            // vc.EXE and setup.Msi both count; the result is sorted by full path.
            FilesToInstall.AddRange(Directory.GetFiles(ExtractFolderPath, "*", SearchOption.AllDirectories)
                .Where(x => InstallerExtensions.Contains(Path.GetExtension(x).ToLowerInvariant()))
                .OrderBy(x => x));
        }

        /// <summary>
        /// The sequence is None → Redistributables → Data → None; Installer also maps to None, so
        /// it never joins the sequence.
        /// </summary>
        public static ExternalFilesEnum GetNextFileId(ExternalFilesEnum currentFileId)
        {
            switch (currentFileId)
            {
                case ExternalFilesEnum.None:
                    return ExternalFilesEnum.Redistributables;
                case ExternalFilesEnum.Redistributables:
                    return ExternalFilesEnum.Data;
                default:
                    return ExternalFilesEnum.None;
            }
        }

        /// <summary>
        /// The temp download and the uninstaller-folder copy get the same fixed name, which lets
        /// GetSourceUrl find the kept copy by this method alone.
        /// </summary>
        public static string GetFilePath(string folderPath, ExternalFilesEnum fileId)
        {
            switch (fileId)
            {
                case ExternalFilesEnum.Installer:
                    return Path.Combine(folderPath, "Installer.exe");
                case ExternalFilesEnum.Redistributables:
                    return Path.Combine(folderPath, "Redistributables.zip");
                case ExternalFilesEnum.Data:
                    return Path.Combine(folderPath, "Data.zip");
                default:
                    return null;
            }
        }

        /// <summary>
        /// On repair a copy kept in the uninstaller folder is used instead of the server's.
        /// </summary>
        public static string GetSourceUrl(ExternalFilesEnum fileId, IAppInstallInfo appInstallInfo, IVersionedDataUrl installerInfo,
            string uninstallerFolderPath, bool isRepair)
        {
            // For None the path is null and File.Exists(null) is false, so the switch returns
            // null. For the other ids a null uninstallerFolderPath makes Path.Combine throw.
            var localCopyPath = GetFilePath(uninstallerFolderPath, fileId);

            if (isRepair && File.Exists(localCopyPath))
            {
                return localCopyPath;
            }

            switch (fileId)
            {
                case ExternalFilesEnum.Installer:
                    // The installer always takes the regular URL, while Data follows
                    // UrlHelper.IsFast.
                    return installerInfo?.GetDataUrl(false);
                case ExternalFilesEnum.Redistributables:
                    return appInstallInfo?.RedistributablesUrl;
                case ExternalFilesEnum.Data:
                    return appInstallInfo?.GetDataUrl(UrlHelper.IsFast);
                default:
                    return null;
            }
        }
    }
}
