/*
 * Exercises the registry and redistributable helpers against real HKLM keys and temp folders.
 * RegistryHelperTests plants an uninstall entry under the WOW6432Node path, writes a full install
 * through RegistryHelper, reads it back, checks that the planted entry is gone, then removes the
 * install. Its Dispose deletes every key the test may have made, so a failed assertion leaves
 * nothing behind. ExternalFileInfoTests check which extracted files become installers to run, and
 * where a repair takes its data archive from.
 */
using System;
using System.IO;
using Installer.DataModels;
using Installer.Enums;
using Installer.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class RegistryHelperTests : IDisposable
    {
        // Mono lower-cases key names, and RegistryHelper compares them with EndsWith.
        private const string Manufacturer = "evderiatests";
        private const string AppName = "registrytestapp";
        /// <summary>
        /// An uninstall entry with matching Publisher and DisplayName values; GetRegistryDataModel
        /// reports it through data.Legacy rather than as the current install.
        /// </summary>
        private const string LegacyKey = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall\{registrytestapp-legacy}";

        private readonly InstallerCustomDataModel _custom = new InstallerCustomDataModel
        {
            ManufacturerName = Manufacturer,
            ApplicationName = AppName,
            Extensions = new[] { ".registrytestext" }
        };

        /// <summary>
        /// Opens the 64-bit view, so the WOW6432Node path is used exactly as written; every use of
        /// the property opens a new base key.
        /// </summary>
        private static RegistryKey Hklm => RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);

        [Fact]
        public void WriteReadRemove_RoundTripsInstallAndDropsLegacyKey()
        {
            using (var legacy = Hklm.CreateSubKey(LegacyKey))
            {
                legacy.SetValue("Publisher", Manufacturer);
                legacy.SetValue("DisplayName", AppName);
            }

            var data = RegistryHelper.GetRegistryDataModel(_custom);
            Assert.False(data.IsInstalled);
            Assert.True(data.Legacy.IsInstalled);

            var installFolder = Path.Combine(Path.GetTempPath(), AppName);
            data.InstallFolderPath = installFolder;
            data.InstalledVersion = new Version(2, 5, 1);
            data.InstallerVersion = new Version(1, 0);
            data.FrameworkVersion = new Version(4, 8);
            data.UninstallerFolderPath = Path.Combine(installFolder, "Uninstaller");
            data.IconsFolderPath = installFolder;
            data.Extensions = _custom.Extensions;
            data.HelpLink = data.URLInfoAbout = data.URLUpdateInfo = string.Empty;
            // Write stores the filled model and also drops the legacy entry, which the reads below
            // check.
            RegistryHelper.Write(data);

            var written = RegistryHelper.GetRegistryDataModel(_custom);
            Assert.True(written.IsInstalled);
            Assert.Equal(new Version(2, 5, 1), written.InstalledVersion);
            Assert.Equal(installFolder, written.InstallFolderPath);
            // The legacy key must be gone from the registry itself, not only from the model that
            // was read back.
            Assert.False(written.Legacy.IsInstalled);
            Assert.Null(Hklm.OpenSubKey(LegacyKey));

            RegistryHelper.Remove(written);

            var removed = RegistryHelper.GetRegistryDataModel(_custom);
            Assert.False(removed.IsInstalled);
            // Once the install is removed, the application path lookup gives an empty string
            // rather than null.
            Assert.Equal(string.Empty, RegistryHelper.GetApplicationPath(Manufacturer, AppName));
        }

        /// <summary>
        /// Runs after the test whether it passed or not; the false argument makes DeleteSubKeyTree
        /// skip keys that are already gone instead of throwing, which covers the keys that Write
        /// and Remove already deleted.
        /// </summary>
        public void Dispose()
        {
            Hklm.DeleteSubKeyTree(LegacyKey, false);
            Hklm.DeleteSubKeyTree($@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{AppName}", false);
            Hklm.DeleteSubKeyTree($@"SOFTWARE\{Manufacturer}", false);
        }
    }

    public class ExternalFileInfoTests
    {
        /// <summary>
        /// Both tests use this fixed folder and delete it before they assert, so a failing
        /// assertion leaves no files behind.
        /// </summary>
        private static readonly string Temp = Path.Combine(Path.GetTempPath(), "ExternalFileInfoTests");

        private readonly AppInstallInfo _appInstallInfo = new AppInstallInfo
        {
            Version = "2.0.0",
            DataUrl = "http://localhost/Data.zip",
            RedistributablesUrl = "http://localhost/Redistributables.zip"
        };

        [Fact]
        public void ExtractedRedistributables_GiveTheInstallersToRun()
        {
            // Only ExtractFolderPath is used here: the test plants files where the object expects
            // its archive to be unpacked.
            var redist = new ExternalFileInfo(ExternalFilesEnum.Redistributables, _appInstallInfo, null, Temp, "install", "uninstall", false);

            Directory.CreateDirectory(redist.ExtractFolderPath);
            File.WriteAllText(Path.Combine(redist.ExtractFolderPath, "b.msi"), string.Empty);
            File.WriteAllText(Path.Combine(redist.ExtractFolderPath, "a.exe"), string.Empty);
            File.WriteAllText(Path.Combine(redist.ExtractFolderPath, "readme.txt"), string.Empty);
            // The expected result skips readme.txt and orders the files by name: a.exe comes
            // before b.msi even though b.msi was written first.
            redist.InitFilesToInstall();
            // FilesToInstall is already filled at this point, so the assertion below needs no
            // files on disk.
            Directory.Delete(Temp, true);

            Assert.Equal(new[] { "a.exe", "b.msi" }, redist.FilesToInstall.ConvertAll(Path.GetFileName));
        }

        [Fact]
        public void Repair_UsesCopyInUninstallerFolder()
        {
            var uninstaller = Path.Combine(Temp, "Uninstaller");
            Directory.CreateDirectory(uninstaller);
            // GetFilePath gives the place of the Data archive inside a folder; an empty file there
            // is enough for GetSourceUrl to find it.
            var copy = ExternalFileInfo.GetFilePath(uninstaller, ExternalFilesEnum.Data);
            File.WriteAllText(copy, string.Empty);

            // With the last argument true (repair), the source is the local copy; with false, it
            // is DataUrl from the install info, even though the copy exists.
            var repairUrl = ExternalFileInfo.GetSourceUrl(ExternalFilesEnum.Data, _appInstallInfo, null, uninstaller, true);
            var installUrl = ExternalFileInfo.GetSourceUrl(ExternalFilesEnum.Data, _appInstallInfo, null, uninstaller, false);
            Directory.Delete(Temp, true);

            Assert.Equal(copy, repairUrl);
            Assert.Equal(_appInstallInfo.DataUrl, installUrl);
        }
    }
}
