/*
 * A versioned data source with its version, a URL chosen by isFast, and a validity check.
 */
using System;

namespace Installer.Interfaces
{
    public interface IVersionedDataUrl
    {
        Version GetVersion();
        string GetDataUrl(bool isFast);
        bool IsValid();
    }
}
