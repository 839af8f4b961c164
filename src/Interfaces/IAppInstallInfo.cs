/*
 * Describes where an installer downloads its redistributables, installer info, diff-update config
 * and diff-update files, and which framework version it needs.
 */
using System;

namespace Installer.Interfaces
{
    public interface IAppInstallInfo : IVersionedDataUrl
    {
        string RedistributablesUrl { get; }
        string InstallerInfoUrl { get; }
        string DiffUpdateConfigUrl { get; }
        string DiffUpdateFilesUrl { get; }
        Version GetFrameworkVersion();
    }
}
