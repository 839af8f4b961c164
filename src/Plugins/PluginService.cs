/*
 * Builds the plugin list from the flags set in a PluginEnum value and runs installation across it.
 * Photoshop, Photoshop Elements and Lightroom are added in that order, each at most once, when its
 * flag is set. Install handles only plugins that are selected and installable at that moment.
 * Uninstall calls every plugin in the list.
 */
using System.Collections.Generic;
using System.Linq;
using Installer.Interfaces;

namespace Installer.Plugins
{
    public class PluginService : IPluginService, IPluginManager
    {
        private readonly List<IPlugin> _plugins = new List<IPlugin>();

        public PluginService(string manufacturerName, string appName, PluginEnum plugins)
        {
            if (plugins.HasFlag(PluginEnum.Photoshop))
            {
                _plugins.Add(new PsPlugin(PluginEnum.Photoshop, new PsPluginSettings(appName) { SourceManufacturer = manufacturerName }));
            }

            if (plugins.HasFlag(PluginEnum.PsElements))
            {
                _plugins.Add(new PsPlugin(PluginEnum.PsElements, new PsElementsPluginSettings(appName) { SourceManufacturer = manufacturerName }));
            }

            if (plugins.HasFlag(PluginEnum.Lightroom))
            {
                _plugins.Add(new LrPlugin(appName));
            }
        }

        public IEnumerable<IPlugin> GetPluginCollection()
        {
            // Returns the live list, so selection and custom paths changed on these objects are
            // what InstallPlugins later sees.
            return _plugins;
        }

        public void InstallPlugins(string installedAppExePath)
        {
            // Selection and CanInstall are read at call time. An exception from one plugin ends
            // the loop, so the plugins after it are not installed.
            foreach (var plugin in _plugins.Where(plugin => plugin.SelectedForInstall && plugin.CanInstall()))
            {
                plugin.Install(installedAppExePath);
            }
        }

        public void UninstallPlugins(string installedAppExePath)
        {
            // Every plugin in the list is uninstalled, whether or not it was selected or detected.
            foreach (var plugin in _plugins)
            {
                plugin.Uninstall(installedAppExePath);
            }
        }
    }
}
