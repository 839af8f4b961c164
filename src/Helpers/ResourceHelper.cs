/*
 * Resources embedded in the installer. An embedded (offline) build is this project with
 * Redistributables.zip, Data.zip, AppInstallInfo.xml and InstallerInfo.xml dropped into
 * src/Resources/Embedded/, which the csproj embeds with the rest of src/Resources.
 */
using System;
using System.IO;
using System.Reflection;
using Installer.DataModels;
using Installer.Enums;

namespace Installer.Helpers
{
    public static class ResourceHelper
    {
        private const string EmbeddedPrefix = "Installer.Resources.Embedded.";

        public const string RedistributablesZipResourceName = EmbeddedPrefix + "Redistributables.zip";

        /// <summary>
        /// InstallerData.IsEmbeddedInstaller tests for this resource, so its presence alone marks a
        /// build as embedded.
        /// </summary>
        public const string DataZipResourceName = EmbeddedPrefix + "Data.zip";

        private static readonly string[] TextResourceFileNames = { "AppInstallInfo.xml", "InstallerInfo.xml" };

        private static Assembly Assembly => typeof(ResourceHelper).Assembly;

        public static string GetEmbeddedText(string resourceName)
        {
            // A missing resource gives a null stream, and the StreamReader constructor then throws
            // ArgumentNullException, so callers get an exception rather than empty text.
            using (var stream = Assembly.GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static bool TryGetEmbeddedResourceLength(string resourceName, out long length)
        {
            using (var stream = Assembly.GetManifestResourceStream(resourceName))
            {
                // A missing resource gives false with length 0, so callers can tell it from an
                // empty one.
                length = stream?.Length ?? 0;
                return stream != null;
            }
        }

        /// <summary>
        /// Writes the embedded zip where a download of it would go.
        /// </summary>
        public static bool ExportEmbeddedResource(ExternalFilesEnum fileId, string folderPath)
        {
            switch (fileId)
            {
                case ExternalFilesEnum.Redistributables:
                    return ExportResource(RedistributablesZipResourceName, ExternalFileInfo.GetFilePath(folderPath, fileId));
                case ExternalFilesEnum.Data:
                    return ExportResource(DataZipResourceName, ExternalFileInfo.GetFilePath(folderPath, fileId));
                // Only the two zips are embedded; any other file id returns false without logging.
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes the embedded AppInstallInfo.xml and InstallerInfo.xml into the folder.
        /// </summary>
        public static void ExportEmbeddedTextResources(string folderPath)
        {
            foreach (var fileName in TextResourceFileNames)
            {
                // Each file is written on its own: a missing one is logged and skipped while the
                // other is still written, and the result is not checked.
                ExportResource(EmbeddedPrefix + fileName, Path.Combine(folderPath, fileName));
            }
        }

        public static string GetLicenseText()
        {
            // Beta-test builds show the NDA text in place of the license.
            return ApplicationHelper.Data.Settings.IsBetaTest ? Properties.Resources.NdaText : Properties.Resources.LicenseText;
        }

        private static bool ExportResource(string resourceName, string filePath)
        {
            try
            {
                using (var stream = Assembly.GetManifestResourceStream(resourceName))
                {
                    if (stream == null)
                    {
                        LogHelper.Error("Resource not embedded: " + resourceName);
                        return false;
                    }

                    // File.Create neither creates folders nor keeps an existing file: the folder
                    // is made first, and an older file of the same name is overwritten.
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));

                    using (var file = File.Create(filePath))
                    {
                        stream.CopyTo(file);
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any I/O failure, such as a locked target file, is logged and reported as false.
                LogHelper.Error("Can not export " + resourceName, ex);
                return false;
            }
        }
    }
}
