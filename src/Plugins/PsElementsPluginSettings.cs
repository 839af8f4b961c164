/*
 * Settings for the Photoshop Elements host: passes its fixed target name and app key to the shared
 * settings base.
 */
namespace Installer.Plugins
{
    public class PsElementsPluginSettings : PsPluginSettingsBase
    {
        private const string _targetAppName = "Photoshop Elements";
        private const string _appKey = "Elements";

        public PsElementsPluginSettings(string appName) : base(appName, _targetAppName, _appKey)
        {
        }
    }
}
