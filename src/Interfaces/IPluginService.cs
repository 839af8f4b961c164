/*
 * Installs or uninstalls plugins for an installed executable path and exposes the plugin
 * collection.
 */
using System.Collections.Generic;

namespace Installer.Interfaces
{
	public interface IPluginService
	{
		void InstallPlugins(string installedAppExePath);
		void UninstallPlugins(string installedAppExePath);
		IEnumerable<IPlugin> GetPluginCollection();
	}
}
