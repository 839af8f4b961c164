using System;
using System.Collections.Generic;
using System.Linq;

namespace Installer.Helpers
{
    /// <summary>
    /// The installer's command-line switches, in any letter case.
    /// </summary>
    public class StartupArgs
    {
        private readonly HashSet<string> _args;

        public StartupArgs(IEnumerable<string> args)
        {
            _args = new HashSet<string>(args, StringComparer.OrdinalIgnoreCase);
        }

        public bool IsUpdate => _args.Contains("/update");

        public bool IsRepair => _args.Contains("/repair");

        public bool IsUninstall => _args.Contains("/uninstall");

        public bool IsModify => _args.Contains("/modify");

        public bool IsSelfUpdated => _args.Contains("/selfupdated");

        public bool IsLocalUrls => _args.Contains("/localurls");
    }
}
