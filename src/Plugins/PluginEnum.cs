/*
 * Plugin kinds as bit flags, so they combine; for example, Photoshop | PsElements gives 5.
 */
using System;

namespace Installer.Plugins
{
    [Flags]
    public enum PluginEnum
    {
        None = 0,
        Photoshop = 1,
        Lightroom = 2,
        PsElements = 4,
    }
}
