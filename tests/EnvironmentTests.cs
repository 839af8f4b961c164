using System;
using System.IO;
using Installer.Helpers;
using Installer.Plugins;
using Xunit;

namespace Installer.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void EmbeddedDataUrlsAndLicense_Load()
        {
            var data = ApplicationHelper.Data;

            Assert.Equal("Evderia", data.Custom.ManufacturerName);
            Assert.Equal("PhotoStudio", data.Custom.ApplicationName);
            Assert.Equal(PluginEnum.Photoshop | PluginEnum.Lightroom | PluginEnum.PsElements, data.Custom.Plugins);
            Assert.Contains(".pstudio", data.Custom.Extensions);
            Assert.True(data.Settings.IsPlugin);
            Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "PhotoStudio"), data.AppDataFolderPath);
            Assert.False(data.IsEmbeddedInstaller);

            var urls = UrlHelper.Urls;
            Assert.Equal("localhost", new Uri(urls.Installer.AppInstallInfoLocal).Host);
            Assert.All(new[] { urls.Installer.AppInstallInfo, urls.Registry.HelpLink, urls.Registry.InfoAbout, urls.Registry.UpdateInfo,
                urls.Analytics.EventsUrl, urls.Api.UninstallFeedbackUrl }, url => Assert.True(UrlHelper.IsValidUrl(url), url));

            Assert.Contains("LICENSE AGREEMENT", ResourceHelper.GetLicenseText());
        }

        [Fact]
        public void InstallConfig_KeepsConsentAndClientId_AndSurvivesABrokenFile()
        {
            var folder = Path.Combine(Path.GetTempPath(), "EnvironmentTests_" + Guid.NewGuid().ToString("N"));
            var path = Path.Combine(folder, "InstallConfig.xml");

            try
            {
                var config = InstallConfig.Load(path);
                Assert.False(config.AnalyticsDisabled);
                Assert.False(string.IsNullOrEmpty(config.ClientId));

                // What InstallerModel.SetAnalyticsAllowed(false) does for the complete page.
                config.AnalyticsDisabled = true;
                config.ServerAnalyticsSettingsNotified = false;
                config.Save();

                var read = InstallConfig.Load(path);
                Assert.True(read.AnalyticsDisabled);
                Assert.False(read.ServerAnalyticsSettingsNotified);
                Assert.Equal(config.ClientId, read.ClientId);

                File.WriteAllText(path, "not xml");
                var fresh = InstallConfig.Load(path);
                Assert.False(fresh.AnalyticsDisabled);
                Assert.NotEqual(config.ClientId, fresh.ClientId);
                Assert.Equal(fresh.ClientId, InstallConfig.Load(path).ClientId);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void StartupArgs_ReadSwitchesInAnyCase()
        {
            var startup = new StartupArgs(new[] { "Installer.exe", "/UPDATE", "/LocalUrls" });

            Assert.True(startup.IsUpdate);
            Assert.True(startup.IsLocalUrls);
            Assert.False(startup.IsRepair || startup.IsUninstall || startup.IsModify || startup.IsSelfUpdated);
        }

        [Fact]
        public void IsValidUrl_RefusesEmptyRelativeAndNonHttpUrls()
        {
            Assert.False(UrlHelper.IsValidUrl(string.Empty));
            Assert.False(UrlHelper.IsValidUrl("AppInstallInfo.xml"));
            Assert.False(UrlHelper.IsValidUrl("ftp://evderia.example/AppInstallInfo.xml"));
        }
    }
}
