/*
 * Runs PluginService end to end against the real registry and temp folders. The first test
 * installs filters for two hosts, one found through a registry entry and one given by the user as
 * a custom path. It then checks that a second service instance selects the custom host again and
 * uninstalls both. The second test writes a template-based plugin under the application-data
 * folder and removes it. The constructor records whether the vendor key existed beforehand, so
 * Dispose deletes only what the tests created, together with the manufacturer key and the temp
 * root.
 */
using System;
using System.IO;
using System.Linq;
using Installer.Helpers;
using Installer.Plugins;
using Microsoft.Win32;
using Xunit;

namespace Installer.Tests
{
    public class PluginServiceTests : IDisposable
    {
        // Mono lower-cases registry key names.
        private const string Manufacturer = "pluginservicetests";
        private const string AppName = "testapp";
        private const string AdobeKey = @"software\adobe";
        /// <summary>
        /// When the parent vendor key already existed before the test, Dispose removes only this
        /// version subkey.
        /// </summary>
        private const string PhotoshopKey = @"software\adobe\photoshop\99.0";

        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root folder.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "PluginServiceTests-" + Guid.NewGuid().ToString("N"));
        private readonly RegistryKey _localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
        private readonly bool _isAdobeKeyNew;

        public PluginServiceTests()
        {
            // Checked before any test writes, so Dispose can tell a key it must delete whole from
            // one that was already on the machine.
            _isAdobeKeyNew = _localMachine.OpenSubKey(AdobeKey) == null;
        }

        public void Dispose()
        {
            // When the vendor key was new, deleting it whole also removes the intermediate keys
            // that CreateSubKey made; otherwise only the planted version key is removed.
            _localMachine.DeleteSubKeyTree(_isAdobeKeyNew ? AdobeKey : PhotoshopKey, false);
            _localMachine.DeleteSubKeyTree($@"software\{Manufacturer}", false);
            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        [Fact]
        public void PhotoshopPlugins_InstallIntoFiltersFolders_RememberCustomHost_AndUninstall()
        {
            // Creates App\Plug-ins and takes its parent, so appFolder is the App folder that would
            // hold App.exe, with the plug-in source under its Plug-ins folder.
            var appFolder = Directory.CreateDirectory(Path.Combine(_root, "App", "Plug-ins")).Parent.FullName;
            var exePath = Path.Combine(appFolder, "App.exe");
            File.WriteAllText(Path.Combine(appFolder, "Plug-ins", "Filter.8bf"), "filter");

            // Photoshop found in the registry, with the newer Required folder.
            var photoshopHost = Path.Combine(_root, "Photoshop");
            // The expected target renames the filter after AppName (testapp.8bf) instead of
            // keeping Filter.8bf, and puts it below the Required folder.
            var photoshopFilter = Path.Combine(photoshopHost, "Required", "Plug-ins", "Filters", AppName + ".8bf");
            Directory.CreateDirectory(Path.GetDirectoryName(photoshopFilter));
            using (var key = _localMachine.CreateSubKey(PhotoshopKey))
            {
                key.SetValue("ApplicationPath", photoshopHost);
            }

            // Photoshop Elements not in the registry: the user's own folder, without the Required folder.
            var elementsHost = Directory.CreateDirectory(Path.Combine(_root, "Elements")).FullName;
            var elementsFilter = Path.Combine(elementsHost, "Plug-ins", "Filters", AppName + ".8bf");

            // The flags combine two hosts; the Single calls below require exactly one collection
            // entry for each.
            var service = new PluginService(Manufacturer, AppName, PluginEnum.Photoshop | PluginEnum.PsElements);
            var photoshop = service.GetPluginCollection().Single(plugin => plugin.Id == PluginEnum.Photoshop);
            var elements = service.GetPluginCollection().Single(plugin => plugin.Id == PluginEnum.PsElements);
            // The host found in the registry is preselected; the other is not detected and cannot
            // install until a path is supplied.
            Assert.True(photoshop.SelectedForInstall);
            Assert.False(elements.IsAppDetected);
            Assert.False(elements.CanInstall());

            // Giving a custom path and selecting the entry makes the undetected host installable;
            // its filter goes to Plug-ins\Filters directly under that path.
            elements.CustomAppPath = elementsHost;
            elements.SelectedForInstall = true;
            service.InstallPlugins(exePath);

            Assert.Equal("filter", File.ReadAllText(photoshopFilter));
            Assert.True(File.Exists(elementsFilter));
            // The registry-detected host has no custom path stored, so this lookup comes back
            // empty.
            Assert.Empty(RegistryHelper.GetCustomPluginPath(Manufacturer, AppName, "Photoshop"));

            // The next run (update, uninstall) finds the host the user gave and selects its plugin.
            Directory.Delete(appFolder, true);
            // A new service instance reads the stored custom path again; the plug-in sources were
            // deleted above, so the uninstall below runs without them.
            var nextService = new PluginService(Manufacturer, AppName, PluginEnum.Photoshop | PluginEnum.PsElements);
            Assert.True(nextService.GetPluginCollection().Single(plugin => plugin.Id == PluginEnum.PsElements).SelectedForInstall);
            nextService.UninstallPlugins(exePath);

            Assert.False(File.Exists(photoshopFilter));
            Assert.False(File.Exists(elementsFilter));
            // After uninstall, the custom path stored for the user-given host is cleared as well.
            Assert.Empty(RegistryHelper.GetCustomPluginPath(Manufacturer, AppName, "Photoshop Elements"));
        }

        [Fact]
        public void LightroomPlugin_IsWrittenFromTemplates_AndRemoved()
        {
            // Under Mono %AppData% is ~/.config: remove the first folder this test makes there.
            var lightroom = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Adobe", "Lightroom");
            var pluginFolder = Path.Combine(lightroom, "Modules", "TestApp.lrplugin");
            // Takes the outermost folder on this chain that does not exist yet. For example, if
            // the vendor folder exists but the folder below it does not, it is that lower folder.
            // Deleting it in finally removes everything the test created and nothing that was
            // there before.
            var newFolder = new[] { Path.GetDirectoryName(lightroom), lightroom, Path.GetDirectoryName(pluginFolder), pluginFolder }
                .First(folder => !Directory.Exists(folder));
            // Only the host folder is made here; the Modules and plugin folders below it are
            // created by InstallPlugins.
            Directory.CreateDirectory(lightroom);
            try
            {
                var exePath = Path.Combine(_root, "Test App", "Test App.exe");
                // An app name with a space, so the spaceless placeholder and the TestApp folder
                // name differ from the plain name.
                var service = new PluginService(Manufacturer, "Test App", PluginEnum.Lightroom);
                service.InstallPlugins(exePath);

                var texts = Directory.GetFiles(pluginFolder, "*.lua").Select(File.ReadAllText).ToList();
                Assert.True(File.Exists(Path.Combine(pluginFolder, "Info.lua")));
                // No placeholder may remain in any .lua file, and at least one file must contain
                // the full exe path.
                Assert.All(texts, text => Assert.DoesNotMatch("<(appName|pluginPath|spacelessAppName|GUID)>", text));
                Assert.Contains(texts, text => text.Contains(exePath));

                service.UninstallPlugins(exePath);
                // Uninstall removes the whole plugin folder, not only the files in it.
                Assert.False(Directory.Exists(pluginFolder));
            }
            finally
            {
                if (Directory.Exists(newFolder))
                {
                    Directory.Delete(newFolder, true);
                }
            }
        }
    }
}
