/*
 * Internal contract that supplies the available plugins, using the same method IPluginService
 * exposes.
 */
using System.Collections.Generic;

namespace Installer.Interfaces
{
	interface IPluginManager
	{
		IEnumerable<IPlugin> GetPluginCollection();
	}
}
