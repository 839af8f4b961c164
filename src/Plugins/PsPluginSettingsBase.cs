/*
 * Holds names and relative paths for a plug-in installed into a host application: fixed constants
 * plus three per-instance values, the source name given by the caller and the target name and key
 * supplied by each subclass.
 */
namespace Installer.Plugins
{
    public abstract class PsPluginSettingsBase
    {
        protected string _appName;
        protected string _targetName;
        protected readonly string _ccAppKey;

        internal const string SourceNameSubKey = "ApplicationPath";
        internal const string TargetManufacter = "Adobe";
        internal const string TargetApplicationSubKey = "ApplicationPath";
        internal const string TargetPluginSubKey = "PluginPath";
        /// <summary>
        /// Relative paths use forward slashes; PluginInnerPathOld is the same path without the
        /// Required prefix.
        /// </summary>
        internal const string PluginInnerPath = "Required/Plug-ins/Filters/";
        internal const string PluginInnerPathOld = "Plug-ins/Filters/";
        internal const string PluginInstalledInnerPath = "Plug-ins";
        internal const string PluginInstalledInnerPathCc = "Common Files/Adobe/Plug-Ins/";
        internal const string ShortcutExtentionMask = "*.lnk";
        internal const string ExtentionMask = "*.8bf";
        public const string Extention = ".8bf";

        /// <summary>
        /// Unlike the constants above, this is an assignable instance field.
        /// </summary>
        internal string SourceManufacturer = "Evderia";

        protected PsPluginSettingsBase(string appName, string targetName, string ccAppKey)
        {
            _appName = appName;
            _targetName = targetName;
            _ccAppKey = ccAppKey;
        }

        internal string CCAppKey
        {
            get { return _ccAppKey; }
        }

        internal string TargetName
        {
            get { return _targetName; }
        }

        internal string SourceName
        {
            get { return _appName; }
        }

        /// <summary>
        /// Returns the same value as SourceName.
        /// </summary>
        internal string SourceTitle
        {
            get { return _appName; }
        }
    }
}
