/*
 * Plug-in settings that fix the target application to Photoshop with key CC.
 */
namespace Installer.Plugins
{
    public class PsPluginSettings : PsPluginSettingsBase
    {
        private const string _targetAppName = "Photoshop";
        private const string _appKey = "CC";

        public PsPluginSettings(string appName) : base(appName, _targetAppName, _appKey)
        {
        }
    }
}
