/*
 * InstallerInfo.xml: the newest installer's version and where to download it. AppInstallInfo builds
 * on it, so both read their version and (fast) data URL the same way.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Installer.Helpers;
using Installer.Interfaces;

namespace Installer.DataModels
{
    [XmlRoot("InstallerInfo")]
    public class InstallerInfo : IVersionedDataUrl
    {
        public string Version { get; set; }

        public string DataUrl { get; set; }

        /// <summary>
        /// CDN copy of DataUrl, used when the caller asks for the fast source.
        /// </summary>
        public string FastDataUrl { get; set; }

        public Version GetVersion()
        {
            return ApplicationHelper.GetVersion(Version);
        }

        public string GetDataUrl(bool isFast)
        {
            return isFast && !string.IsNullOrEmpty(FastDataUrl) ? FastDataUrl : DataUrl;
        }

        public virtual bool IsValid()
        {
            return GetVersion() != null && !string.IsNullOrEmpty(DataUrl);
        }

        /// <summary>
        /// In an embedded build the URLs are file names in the folder the resources were exported to.
        /// </summary>
        public virtual void AppendFolderPathToAllUrls(string folderPath)
        {
            DataUrl = AppendFolderPath(folderPath, DataUrl);
            FastDataUrl = AppendFolderPath(folderPath, FastDataUrl);
        }

        protected static string AppendFolderPath(string folderPath, string url)
        {
            return string.IsNullOrEmpty(url) ? url : Path.Combine(folderPath, url);
        }
    }
}
