/*
 * Creates shortcuts, either with an app user model ID and toast activator ID, or as a named
 * startup shortcut.
 */
namespace Installer.Interfaces
{
	public interface IShortcutManager
	{
		void CreateShortcut(string shortcutPath, string executablePath, string appUserModelId, string toastActivatorId);
		void CreateShortcutStartup(string shortcutPath, string executablePath, string shortcutName);
	}
}
