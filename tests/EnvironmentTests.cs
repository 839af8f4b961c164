/*
 * Checks two environment pieces: that the embedded license text loads, and that InstallConfig
 * keeps the analytics opt-out, the server-notified flag and the client id through a save and
 * reload in a temp folder of its own.
 */
using System;
using System.IO;
using Installer.Helpers;
using Xunit;

namespace Installer.Tests
{
    public class EnvironmentTests
    {
        [Fact]
        public void LicenseText_Loads()
        {
            Assert.Contains("LICENSE AGREEMENT", ResourceHelper.GetLicenseText());
        }

        [Fact]
        public void InstallConfig_KeepsConsentAndClientId()
        {
            // The GUID suffix gives each run a new, empty folder, so the first Load reads no
            // earlier file yet must still produce a non-empty client id.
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
                // The id must come back equal, so saving does not produce a new one.
                Assert.Equal(config.ClientId, read.ClientId);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
