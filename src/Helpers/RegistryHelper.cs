/*
 * Reads and writes the registry entries an installed application relies on: its Add/Remove
 * Programs entry under the 64-bit uninstall key, file-type associations under HKCR, a per-user URL
 * protocol under HKCU\SOFTWARE\Classes, and values such as ApplicationPath under
 * HKLM\SOFTWARE\{manufacturer}\{app}. GetRegistryDataModel inspects existing uninstall entries and
 * builds a RegistryDataModel, splitting matches into the current entry and legacy ones to be
 * deleted later. Write and Remove then act on that model, and both delete the recorded legacy
 * entries as their last step. The low-level helpers open and close a key on each call through
 * GetRegKey's 64-bit view. Reads and deletes treat a missing key as nothing to do, while SetValue
 * and Write create keys as needed.
 */
using Microsoft.Win32;
using System;
using System.Linq;
using Installer.Enums;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Installer.DataModels;

namespace Installer.Helpers
{
    public static class RegistryHelper
    {
        /// <summary>
        /// Shell notification import, called after associations are written or removed so the shell
        /// reloads file-type handlers and icons without a restart.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Uninstall entries from the 32-bit registry view; only searched for a legacy entry to
        /// delete, never written.
        /// </summary>
        private const string Uninstall32KeyName = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Write creates the application's entry here as a subkey named exactly ApplicationName,
        /// which is how GetRegistryDataModel later tells the current entry from legacy ones.
        /// </summary>
        private const string Uninstall64KeyName = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Each value under this key holds a string array; GetUfhArpValueName searches these arrays
        /// and RemoveLegacy deletes the matching values.
        /// </summary>
        private const string UfhArpKeyName      = @"SOFTWARE\Microsoft\Windows\CurrentVersion\UFH\ARP";
        
        #region Low Level

        /// <summary>
        /// Spaces are removed from both parts, so "Foo Bar" and "Baz App" give "FooBar.BazApp".
        /// </summary>
        private static string GetProgId(string manufacturerName, string appName)
        {
            return $"{manufacturerName}.{appName}".Replace(" ", "");
        }

        /// <summary>
        /// Only the base ProgId loses its spaces; customName is appended as given, e.g.
        /// "FooBar.BazApp.My Type".
        /// </summary>
        private static string GetCustomProgId(string manufacturerName, string appName, string customName)
        {
            return $"{GetProgId(manufacturerName, appName)}.{customName}";
        }

        /// <summary>
        /// Opens with create, so the whole subkey path is made if missing; with no values, as for
        /// the bare ProgId key, the call only ensures the key exists. An empty name writes the
        /// key's default value.
        /// </summary>
        private static void SetValue(RegistryRootEnum root, string subKey, params KeyValuePair<string, string>[] values)
        {
            var registryKey = GetRegKey(root, subKey, true); //creates if not exists.
            foreach (var pair in values)
            {
                registryKey.SetValue(pair.Key, pair.Value);
            }        
            registryKey?.Close();
        }

        /// <summary>
        /// Only string-typed data is returned; a missing key, a missing value or a non-string value
        /// such as a DWORD all give string.Empty, so callers cannot tell absent from empty.
        /// </summary>
        private static string GetValue(RegistryRootEnum root, string subKey, string name)
        {
            var registryKey = GetRegKey(root, subKey);                       
            var result = registryKey?.GetValue(name);
            registryKey?.Close();

            return result is string stringValue
                ? stringValue
                : string.Empty;
        }

        /// <summary>
        /// Unlike SetValue this opens without creating, so when the subkey does not exist nothing
        /// is written and no error is raised.
        /// </summary>
        private static void UpdateValue(RegistryRootEnum root, string subKey, params KeyValuePair<string, string>[] values)
        {
            var registryKey = GetRegKey(root, subKey);
            foreach (var pair in values)
            {
                registryKey?.SetValue(pair.Key, pair.Value);
            }
            registryKey?.Close();
        }

        /// <summary>
        /// The key is opened first only to test that it exists, because DeleteSubKeyTree throws on
        /// a missing key; an absent tree is therefore a silent no-op.
        /// </summary>
        private static void DeleteSubkeyTree(RegistryRootEnum root, string subKey)
        {
            var registryKey = GetRegKey(root, subKey);
            if (registryKey == null)
            {
                return;
            }
            registryKey.Close();

            switch (root)
            {
                case RegistryRootEnum.HKLM:
                    Registry.LocalMachine.DeleteSubKeyTree(subKey);
                    break;
                case RegistryRootEnum.HKCU:
                    Registry.CurrentUser.DeleteSubKeyTree(subKey);
                    break;
                case RegistryRootEnum.HKCR:
                    Registry.ClassesRoot.DeleteSubKeyTree(subKey);
                    break;
                case RegistryRootEnum.HKCC:
                    Registry.CurrentConfig.DeleteSubKeyTree(subKey);
                    break;
                case RegistryRootEnum.HKU:
                    Registry.Users.DeleteSubKeyTree(subKey);
                    break;
            }
        }

        /// <summary>
        /// The name is checked first because DeleteValue throws when the value is absent; an empty
        /// valueName targets the key's default value.
        /// </summary>
        private static void RemoveValue(RegistryRootEnum root, string subKey, string valueName)
        {
            var registryKey = GetRegKey(root, subKey);

            if (registryKey != null && registryKey.GetValueNames().Contains(valueName))
            {
                registryKey.DeleteValue(valueName);
            }
            registryKey?.Close();
        }

        /// <summary>
        /// Base keys are opened in the 64-bit view so 64-bit locations are reached even from a
        /// 32-bit process, which is why the 32-bit uninstall path spells out WOW6432Node itself.
        /// Subkeys are opened writable; the result is null for an unknown root or, when not
        /// creating, a missing subkey.
        /// </summary>
        private static RegistryKey GetRegKey(RegistryRootEnum root, string subKey, bool forCreate = false)
        {
            RegistryKey key = null;
            switch (root)
            {
                case RegistryRootEnum.HKCR:
                    key = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
                    break;
                case RegistryRootEnum.HKCC:
                    key = RegistryKey.OpenBaseKey(RegistryHive.CurrentConfig, RegistryView.Registry64);
                    break;
                case RegistryRootEnum.HKCU:
                    key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64);
                    break;
                case RegistryRootEnum.HKLM:
                    key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                    break;
                case RegistryRootEnum.HKU:
                    key = RegistryKey.OpenBaseKey(RegistryHive.Users, RegistryView.Registry64);
                    break;
            }

            return !forCreate 
                ? key?.OpenSubKey(subKey, true) 
                : key?.CreateSubKey(subKey, true);
        }

        /// <summary>
        /// Turns a key's full name back into a path relative to its root so it can be passed to
        /// DeleteSubkeyTree later: "HKEY_LOCAL_MACHINE\SOFTWARE\X" with HKLM gives "SOFTWARE\X". A
        /// name without that prefix is returned whole.
        /// </summary>
        private static string GetSubKeyName(RegistryRootEnum root, RegistryKey registryKey)
        {
            RegistryKey registryRootKey = null;

            switch (root)
            {
                case RegistryRootEnum.HKCR:
                    registryRootKey = Registry.ClassesRoot;
                    break;
                case RegistryRootEnum.HKCC:
                    registryRootKey = Registry.CurrentConfig;
                    break;
                case RegistryRootEnum.HKCU:
                    registryRootKey = Registry.CurrentUser;
                    break;
                case RegistryRootEnum.HKLM:
                    registryRootKey = Registry.LocalMachine;
                    break;
                case RegistryRootEnum.HKU:
                    registryRootKey = Registry.Users;
                    break;
            }

            var registryRootSubKeyName = $@"{registryRootKey?.Name}\";
            return !registryKey.Name.StartsWith(registryRootSubKeyName)
                ? registryKey.Name
                : registryKey.Name.Substring(registryRootSubKeyName.Length);
        }

        /// <summary>
        /// Stops at the first match and returns it, or null when there is none.
        /// </summary>
        private static RegistryKey GetUninstallKey(string uninstallKeyName, string manufacturerName, string appName, bool isWritable = false)
        {
            return GetUninstallKeyList(uninstallKeyName, manufacturerName, appName, isWritable, true).FirstOrDefault();
        }

        /// <summary>
        /// Each uninstall subkey is first opened read-only to compare Publisher and DisplayName by
        /// exact, case-sensitive equality; matches are reopened with the requested access. The
        /// returned keys are left open and the caller must close them; a missing uninstall key
        /// gives an empty list.
        /// </summary>
        private static List<RegistryKey> GetUninstallKeyList(string uninstallKeyName, string manufacturerName, string appName, bool isWritable = false, bool onlyFirst = false)
        {
            var list = new List<RegistryKey>();
            using var uninstallView = GetRegKey(RegistryRootEnum.HKLM, uninstallKeyName);

            if (uninstallView == null)
            {
                return list;
            }

            foreach (var currentSubKeyName in uninstallView.GetSubKeyNames())
            {
                var uninstallInstance = uninstallView.OpenSubKey(currentSubKeyName);
                if (uninstallInstance == null)
                {
                    continue;
                }

                var publisher = uninstallInstance.GetValue("Publisher")?.ToString();
                var displayName = uninstallInstance.GetValue("DisplayName")?.ToString();
                uninstallInstance.Close();

                // Entries lacking either value are skipped even when the wanted names are
                // themselves empty.
                if (string.IsNullOrEmpty(publisher) || string.IsNullOrEmpty(displayName) ||
                    publisher != manufacturerName || displayName != appName)
                {
                    continue;
                }

                // Reopened because the handle used for matching was read-only and has already been
                // closed.
                uninstallInstance = uninstallView.OpenSubKey(currentSubKeyName, isWritable);

                list.Add(uninstallInstance);

                if (onlyFirst)
                {
                    break;
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the name of the first value whose string array contains a suffix of the given
        /// full key name, so an array holding "Uninstall\Foo" matches
        /// "HKEY_LOCAL_MACHINE\...\Uninstall\Foo". Values of other types are skipped, and null is
        /// returned when nothing matches or the key is missing.
        /// </summary>
        private static string GetUfhArpValueName(string uninstallKeyNodeName)
        {
            using var ufhArpKey = GetRegKey(RegistryRootEnum.HKLM, UfhArpKeyName);
            if (ufhArpKey == null)
            {
                return null;
            }

            foreach (var valueName in ufhArpKey.GetValueNames())
            {
                var uninstallStrings = ufhArpKey.GetValue(valueName) as string[];
                if (uninstallStrings != null && uninstallStrings.Any(uninstallKeyNodeName.EndsWith))
                {
                    return valueName;
                }
            }

            return null;
        }

        #endregion
        #region Serializing Data

        /// <summary>
        /// Each custom association's icon is saved into IconsFolderPath under the association's
        /// name, overwriting any earlier file; its extensions are registered under the custom
        /// ProgId only when the file exists afterwards.
        /// </summary>
        private static void SetCustomFileAssotiations(RegistryDataModel data, string exeAppPath)
        {
            foreach (var customFileAssotiationInfo in data.CustomFileAssotiations)
            {
                var icon = customFileAssotiationInfo.Icon;
                var fileFullName = System.IO.Path.Combine(data.IconsFolderPath, customFileAssotiationInfo.CustomAssotiationName);

                using (var iconStream = new System.IO.FileStream(fileFullName, System.IO.FileMode.Create))
                {
                    icon.Save(iconStream);
                }

                if (System.IO.File.Exists(fileFullName))
                {
                    SetCustomAssociations(data.ManufacturerName, data.ApplicationName,
                        customFileAssotiationInfo.CustomAssotiationName, exeAppPath, fileFullName,
                        customFileAssotiationInfo.Extentions);
                }
            }
        }

        private static void SetCustomAssociations(string manufacturerName, string appName, string customName, string appExePath, string icoPath, params string[] extensions)
        {
            var customProgIdKey = GetCustomProgId(manufacturerName, appName, customName);
            SetAssociations(appExePath, extensions, customProgIdKey, icoPath);
        }

        /// <summary>
        /// The main ProgId uses the first icon in the executable ("path, 0"); custom associations
        /// are registered afterwards with their own icon files.
        /// </summary>
        private static void SetAssociations(RegistryDataModel data, string appExePath)
        {
            var progIdKey = GetProgId(data.ManufacturerName, data.ApplicationName);
            var defaultIcoPath = $"{appExePath}, 0";

            SetAssociations(appExePath, data.Extensions, progIdKey, defaultIcoPath);
            SetCustomFileAssotiations(data, appExePath);
        }

        /// <summary>
        /// Builds the ProgId with a DefaultIcon and an open command of "exe" "%1", so the opened
        /// file's path reaches the program as its first quoted argument. Each extension is used
        /// verbatim as an HKCR key name, so ".abc" gets default value "FooBar.BazApp".
        /// </summary>
        private static void SetAssociations(string appExePath, string[] extensions, string progIdKey, string icoPath)
        {
            SetValue(RegistryRootEnum.HKCR, progIdKey);
            SetValue(RegistryRootEnum.HKCR, $@"{progIdKey}\DefaultIcon",
                new KeyValuePair<string, string>(string.Empty, icoPath));
            SetValue(RegistryRootEnum.HKCR, $@"{progIdKey}\shell\open\command",
                new KeyValuePair<string, string>(string.Empty, $"\"{appExePath}\" \"%1\""));
            foreach (var extension in extensions)
            {
                SetValue(RegistryRootEnum.HKCR, $@"{extension}", new KeyValuePair<string, string>(string.Empty, progIdKey));
            }
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero); //SHCNE_ASSOCCHANGED, SHCNF_IDLIST
        }

        /// <summary>
        /// Deletes the main ProgId tree and clears only the default value of each extension key,
        /// leaving the keys themselves; custom ProgIds are removed next, and the shell is notified
        /// once at the end.
        /// </summary>
        private static void RemoveAssociations(RegistryDataModel data)
        {
            var progIdKey = GetProgId(data.ManufacturerName, data.ApplicationName);
            DeleteSubkeyTree(RegistryRootEnum.HKCR, progIdKey);
            foreach (var extension in data.Extensions)
            {
                RemoveValue(RegistryRootEnum.HKCR, $@"{extension}", string.Empty);
            }

            RemoveCustomFilesAssotiations(data);
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero); //SHCNE_ASSOCCHANGED, SHCNF_IDLIST
        }

        /// <summary>
        /// Each custom ProgId name is rebuilt with GetCustomProgId, so it must match what
        /// SetCustomAssociations produced for the same association name.
        /// </summary>
        private static void RemoveCustomFilesAssotiations(RegistryDataModel data)
        {
            foreach (var customFileAssotiationInfo in data.CustomFileAssotiations)
            {
                var customProgIdKey = GetCustomProgId(data.ManufacturerName, data.ApplicationName,
                    customFileAssotiationInfo.CustomAssotiationName);
                DeleteSubkeyTree(RegistryRootEnum.HKCR, customProgIdKey);

                foreach (var extension in customFileAssotiationInfo.Extentions)
                {
                    RemoveValue(RegistryRootEnum.HKCR, $@"{extension}", string.Empty);
                }
            }
        }

        /// <summary>
        /// HKLM\SOFTWARE\{manufacturer}\{app} is shared by ApplicationPath, DataLink and the plugin
        /// path values; unlike the ProgId, spaces in the names are kept here.
        /// </summary>
        private static void SetApplicationPath(string manufacturerName, string appName, string pathToExe)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";

            SetValue(RegistryRootEnum.HKLM, subKey, new KeyValuePair<string, string>("ApplicationPath", pathToExe));
        }

        /// <summary>
        /// Surrounding quotes are trimmed, so a stored "\"C:\App\a.exe\"" comes back as
        /// C:\App\a.exe; a missing value gives an empty string.
        /// </summary>
        public static string GetApplicationPath(string manufacturerName, string appName)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";

            var result = GetValue(RegistryRootEnum.HKLM, subKey, "ApplicationPath");

            return !string.IsNullOrEmpty(result)
                ? result.Trim('"')
                : string.Empty;
        }

        public static void RemoveApplicationPath(string manufacturerName, string appName)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";
            RemoveValue(RegistryRootEnum.HKLM, subKey, "ApplicationPath");
        }

        /// <summary>
        /// Stored as DataLink in the same application key; Write calls this only when the
        /// distributor URL passes UrlHelper.IsValidUrl.
        /// </summary>
        private static void SetDistributorLink(string manufacturerName, string appName, string distributorLink)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";

            SetValue(RegistryRootEnum.HKLM, subKey, new KeyValuePair<string, string>("DataLink", distributorLink));
        }

        private static void RemoveDistributorLink(string manufacturerName, string appName)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";
            RemoveValue(RegistryRootEnum.HKLM, subKey, "DataLink");
        }

        /// <summary>
        /// The value name is the adobeAppName argument itself, so each name gets its own value
        /// beside ApplicationPath and DataLink.
        /// </summary>
        public static void SetCustomPluginPath(string manufacturerName, string appName, string adobeAppName, string pathToPlugin)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";

            SetValue(RegistryRootEnum.HKLM, subKey, new KeyValuePair<string, string>(adobeAppName, pathToPlugin));
        }

        /// <summary>
        /// A whitespace-only stored value is treated as absent and gives an empty string.
        /// </summary>
        public static string GetCustomPluginPath(string manufacturerName, string appName, string adobeAppName)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";

            var result = GetValue(RegistryRootEnum.HKLM, subKey, adobeAppName);
            if (!string.IsNullOrWhiteSpace(result))
            {
                return result;
            }

            return string.Empty;
        }

        public static void RemoveCustomPluginPath(string manufacturerName, string appName, string adobeAppName)
        {
            var subKey = $@"SOFTWARE\{manufacturerName}\{appName}";
            RemoveValue(RegistryRootEnum.HKLM, subKey, adobeAppName);
        }

        /// <summary>
        /// Builds the model that Write and Remove consume: the current 64-bit entry supplies the
        /// installed, framework and installer versions and the embedded flag, while other matching
        /// entries become legacy data to delete.
        /// </summary>
        public static RegistryDataModel GetRegistryDataModel(InstallerCustomDataModel installerCustomDataModel)
        {

            var isInstalled = false;
            Version installedVersion = null;

            RegistryKey uninstallKey = null;
            var legacyData = new RegistryLegacyDataModel();

            var applicationPath = GetApplicationPath(
                installerCustomDataModel.ManufacturerName,
                installerCustomDataModel.ApplicationName);
            // Uses the folder of the stored ApplicationPath when present; otherwise Program
            // Files\{manufacturer}\{app}, with spaces kept.
            var installFolderPath = string.IsNullOrEmpty(applicationPath)
                ? System.IO.Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles),
                    installerCustomDataModel.ManufacturerName, installerCustomDataModel.ApplicationName)
                : System.IO.Path.GetDirectoryName(applicationPath);
            // A non-empty LegacyCustomApplicationName replaces the display name, but only in the
            // 32-bit search below.
            var applicationName = string.IsNullOrEmpty(installerCustomDataModel.LegacyCustomApplicationName)
                ? installerCustomDataModel.ApplicationName
                : installerCustomDataModel.LegacyCustomApplicationName;

            #region LegacyX86

            // Only the first 32-bit match is taken; its relative subkey name and any UFH\ARP value
            // naming it are recorded for deletion, and the key is closed.
            var uninstallLegacyKey = GetUninstallKey(Uninstall32KeyName, installerCustomDataModel.ManufacturerName,
                applicationName);
            if (uninstallLegacyKey != null)
            {
                legacyData.UninstallSubKeyNameList.Add(GetSubKeyName(RegistryRootEnum.HKLM, uninstallLegacyKey));
                var ufhArpValueName = GetUfhArpValueName(uninstallLegacyKey.Name);
                uninstallLegacyKey.Close();
                if (!string.IsNullOrEmpty(ufhArpValueName))
                {
                    legacyData.UfhArpValueNameList.Add(ufhArpValueName);
                }
            }

            #endregion

            #region x64Version

            // All 64-bit matches are opened writable and each is sorted into either the current
            // entry or a legacy one.
            var uninstallX64KeyList = GetUninstallKeyList(Uninstall64KeyName,
                installerCustomDataModel.ManufacturerName, installerCustomDataModel.ApplicationName, true);
            foreach (var currentUninstallX64Key in uninstallX64KeyList)
            {
                // An entry whose key name does not end with ApplicationName, such as one under a
                // differently named subkey, is legacy; the entry Write creates ends with it. If
                // several end with it the last one wins, and the kept key stays open inside the
                // model.
                if (!currentUninstallX64Key.Name.EndsWith(installerCustomDataModel.ApplicationName))
                {
                    legacyData.UninstallSubKeyNameList.Add(GetSubKeyName(RegistryRootEnum.HKLM, currentUninstallX64Key));
                    var ufhArpValueName = GetUfhArpValueName(currentUninstallX64Key.Name);
                    currentUninstallX64Key.Close();
                    if (!string.IsNullOrEmpty(ufhArpValueName))
                    {
                        legacyData.UfhArpValueNameList.Add(ufhArpValueName);
                    }
                }
                else
                {
                    isInstalled = true;
                    installedVersion =
                        ApplicationHelper.GetVersion(currentUninstallX64Key.GetValue("DisplayVersion")?.ToString());
                    uninstallKey = currentUninstallX64Key;
                }
            }

            #endregion

            // With no current entry uninstallKey is null, so GetVersion receives null for both
            // versions.
            var frameworkVersion = ApplicationHelper.GetVersion(uninstallKey?.GetValue("FrameworkVersion")?.ToString());
            var installerVersion = ApplicationHelper.GetVersion(uninstallKey?.GetValue("InstallerVersion")?.ToString());
            // Write stores this flag as a DWORD of 1 or 0; any positive value counts as embedded.
            var isEmbeddedInstaller = uninstallKey?.GetValue("EmbeddedInstaller") != null
                                      && (int) uninstallKey.GetValue("EmbeddedInstaller") > 0;

            return new RegistryDataModel
            {
                ManufacturerName = installerCustomDataModel.ManufacturerName,
                ApplicationName = installerCustomDataModel.ApplicationName,
                IsInstalled = isInstalled,
                InstalledVersion = installedVersion,
                InstallerVersion = installerVersion,
                IsEmbeddedInstaller = isEmbeddedInstaller,
                FrameworkVersion = frameworkVersion,
                InstallFolderPath = installFolderPath,
                UninstallKey = uninstallKey,
                Legacy = legacyData,
                Extensions = installerCustomDataModel.Extensions,
                CustomFileAssotiations = installerCustomDataModel.CustomFileAssotiations
            };
        }

        /// <summary>
        /// Deletes every legacy uninstall subkey recorded by GetRegistryDataModel, then the
        /// recorded UFH\ARP values.
        /// </summary>
        private static void RemoveLegacy(RegistryLegacyDataModel data)
        {
            foreach (var subKeyName in data.UninstallSubKeyNameList)
            {
                DeleteSubkeyTree(RegistryRootEnum.HKLM, subKeyName);
            }

            using var ufhArpKey = GetRegKey(RegistryRootEnum.HKLM, UfhArpKeyName);
            if (ufhArpKey == null)
            {
                return;
            }

            foreach (var valueName in data.UfhArpValueNameList)
            {
                ufhArpKey.DeleteValue(valueName);
            }
        }

        /// <summary>
        /// Creates or overwrites the entry Uninstall\{ApplicationName}; its UninstallString runs
        /// Installer.exe from UninstallerFolderPath with /modify. Associations, ApplicationPath,
        /// the optional DataLink and the URL protocol are written next, and legacy entries are
        /// removed last.
        /// </summary>
        public static void Write(RegistryDataModel data)
        {
            // Fourteen digits in UTC, year first down to seconds.
            var installDate = DateTime.UtcNow.ToString("yyyyMMddHHmmss");

            var uninstallSubKey = $@"{Uninstall64KeyName}\{data.ApplicationName}";
            var embeddedInstaller = data.IsEmbeddedInstaller ? 1 : 0;
            var uninstallerFilePath = System.IO.Path.Combine(data.UninstallerFolderPath, "Installer.exe");
            var uninstallString = $"\"{uninstallerFilePath}\" /modify";
            var displayIcon = $"{uninstallerFilePath},0";

            var uninstallKey = GetRegKey(RegistryRootEnum.HKLM, uninstallSubKey, true);
            uninstallKey.SetValue("DisplayIcon", displayIcon);
            uninstallKey.SetValue("DisplayName", data.ApplicationName);
            uninstallKey.SetValue("Publisher", data.ManufacturerName);
            uninstallKey.SetValue("DisplayVersion", data.InstalledVersion.ToString());
            uninstallKey.SetValue("BundleVersion", data.InstalledVersion.ToString());
            uninstallKey.SetValue("InstallerVersion", data.InstallerVersion.ToString());
            uninstallKey.SetValue("EmbeddedInstaller", embeddedInstaller, RegistryValueKind.DWord);
            uninstallKey.SetValue("FrameworkVersion", data.FrameworkVersion.ToString());
            // Integer division truncates: 5,000,000 bytes gives 4882.
            uninstallKey.SetValue("EstimatedSize", data.EstimatedSize / 1024, RegistryValueKind.DWord); // In KB
            uninstallKey.SetValue("InstallLocation", data.InstallFolderPath);
            uninstallKey.SetValue("UninstallString", uninstallString);
            uninstallKey.SetValue("HelpLink", data.HelpLink);
            uninstallKey.SetValue("URLInfoAbout", data.URLInfoAbout);
            uninstallKey.SetValue("URLUpdateInfo", data.URLUpdateInfo);
            uninstallKey.SetValue("NoRepair", 0, RegistryValueKind.DWord);
            uninstallKey.SetValue("InstallDate", installDate);
            uninstallKey.Close();

            var exePath = data.GetInstalledExePath();

            SetAssociations(data, exePath);
            SetApplicationPath(data.ManufacturerName, data.ApplicationName, exePath);

            var url = UrlHelper.Urls.Installer.DistributorUrl;
            if (UrlHelper.IsValidUrl(url))
            {
                SetDistributorLink(data.ManufacturerName, data.ApplicationName, url);
            }

            SetLinkAssociation(exePath, data.ApplicationName);
            RemoveLegacy(data.Legacy);
        }

        /// <summary>
        /// The uninstall entry is deleted only when an installed entry was found; every other
        /// removal runs regardless and tolerates missing keys, and legacy entries are removed last.
        /// </summary>
        public static void Remove(RegistryDataModel data)
        {
            if (data.IsInstalled)
            {
                var uninstallSubKey = $@"{Uninstall64KeyName}\{data.ApplicationName}";
                DeleteSubkeyTree(RegistryRootEnum.HKLM, uninstallSubKey);
            }

            RemoveAssociations(data);
            RemoveDistributorLink(data.ManufacturerName, data.ApplicationName);
            RemoveApplicationPath(data.ManufacturerName, data.ApplicationName);
            RemoveLinkAssociation(data.ApplicationName);
            RemoveLegacy(data.Legacy);
        }

        #endregion
        #region Custom URI Protocol Methods

        /// <summary>
        /// Registers a per-user URL scheme named after the application, lowercased with spaces
        /// removed, so "Baz App" gives "bazapp" and a "bazapp:" link launches the executable with
        /// the whole URL as %1. The empty "URL Protocol" value marks the key as a protocol handler.
        /// </summary>
        private static void SetLinkAssociation(string exeAppPath, string applicationName)
        {
            var urlProtocolName = $"{applicationName} Protocol";
            var defaultIcoPath = $"{exeAppPath}, 0";
            var protocolKey = $@"SOFTWARE\Classes\{applicationName.Replace(" ", "").ToLower()}";

            var valueUrlProtocolName = new KeyValuePair<string, string>(string.Empty, $"URL:{urlProtocolName}");
            var valueUrlProtocolMarker = new KeyValuePair<string, string>("URL Protocol", string.Empty);
            var valueDefaultIcon = new KeyValuePair<string, string>(string.Empty, defaultIcoPath);
            var valueOpenCommand = new KeyValuePair<string, string>(string.Empty, $"\"{exeAppPath}\" \"%1\"");

            SetValue(RegistryRootEnum.HKCU, protocolKey, valueUrlProtocolName, valueUrlProtocolMarker);
            SetValue(RegistryRootEnum.HKCU, $@"{protocolKey}\DefaultIcon", valueDefaultIcon);
            SetValue(RegistryRootEnum.HKCU, $@"{protocolKey}\shell\open\command", valueOpenCommand);
        }

        /// <summary>
        /// The scheme name is derived exactly as in SetLinkAssociation, so both must change
        /// together.
        /// </summary>
        private static void RemoveLinkAssociation(string applicationName)
        {
            var protocolKey = $@"SOFTWARE\Classes\{applicationName.Replace(" ", "").ToLower()}";
            DeleteSubkeyTree(RegistryRootEnum.HKCU, protocolKey);
        }

        #endregion
    }
}
