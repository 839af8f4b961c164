/*
 * AppInstallInfo.xml: the application version to install and the URLs of its Data and
 * Redistributables zips, of InstallerInfo.xml and of the diff-update config and files.
 */
using System;
using System.Xml.Serialization;
using Installer.Helpers;
using Installer.Interfaces;

namespace Installer.DataModels
{
    [XmlRoot("AppInstallInfo")]
    public class AppInstallInfo : InstallerInfo, IAppInstallInfo
    {
        public string RedistributablesUrl { get; set; }

        public string FrameworkVersion { get; set; }

        public string InstallerInfoUrl { get; set; }

        public string DiffUpdateConfigUrl { get; set; }

        public string DiffUpdateFilesUrl { get; set; }

        public Version GetFrameworkVersion()
        {
            return ApplicationHelper.GetVersion(FrameworkVersion);
        }

        public override bool IsValid()
        {
            return base.IsValid() && !string.IsNullOrEmpty(RedistributablesUrl);
        }

        public override void AppendFolderPathToAllUrls(string folderPath)
        {
            base.AppendFolderPathToAllUrls(folderPath);
            RedistributablesUrl = AppendFolderPath(folderPath, RedistributablesUrl);
            InstallerInfoUrl = AppendFolderPath(folderPath, InstallerInfoUrl);
        }
    }
}
