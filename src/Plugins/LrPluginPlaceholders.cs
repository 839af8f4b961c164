/*
 * Internal angle-bracket tokens marking where an app name, plugin path, space-free app name or
 * GUID belongs.
 */
namespace Installer.Plugins
{
    public static class LrPluginPlaceholders
    {
        internal const string AppName = "<appName>";
        internal const string PluginPath = "<pluginPath>";
        internal const string SpacelessAppName = "<spacelessAppName>";
        internal const string Guid = "<GUID>";
    }
}
