/*
 * Checks how SettingsHelper picks the hardware-id generator from encrypted per-user files in the
 * app-data folder. Each test writes these files itself with WriteEncrypted, then clears the
 * helper's cached singleton through reflection and reads UserHwIdGenerationMethod. The constructor
 * moves any existing files aside and Dispose moves them back, so the user's own files are
 * restored.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using Installer.DataModels;
using Installer.Helpers;
using Installer.Helpers.HardwareID;
using Xunit;

namespace Installer.Tests
{
    public class SettingsHelperTests : IDisposable
    {
        private readonly string _userSettingsPath = Path.Combine(ApplicationHelper.Data.AppDataFolderPath, "User.dat");
        private readonly string _userDataPath = Path.Combine(ApplicationHelper.Data.AppDataFolderPath, "User.bin");

        /// <summary>
        /// The user's own files, if any, are moved aside for the test and put back after it.
        /// </summary>
        public SettingsHelperTests()
        {
            foreach (var path in new[] { _userSettingsPath, _userDataPath }.Where(File.Exists))
            {
                File.Move(path, path + ".aside");
            }
        }

        [Fact]
        public void ExtendedUserSettings_ChooseGeneratorV2()
        {
            // An extended settings file that decrypts with the settings key selects the V2
            // generator.
            WriteEncrypted(_userSettingsPath, new UserSettings { Email = "user@example.com", IsExtended = true }, "<user-settings-key>");

            var generator = LoadSettings().UserHwIdGenerationMethod;

            Assert.IsType<HardwareIDGeneratorV2>(generator);
        }

        [Fact]
        public void UnreadableUserSettings_FallBackToUserDataMethod()
        {
            // Encrypted with a different key, the settings file cannot be read, so the choice
            // falls to the data file, whose method 0 gives V1.
            WriteEncrypted(_userSettingsPath, new UserSettings { IsExtended = true }, "<another-key>");
            WriteEncrypted(_userDataPath, new UserData { Email = "user@example.com", HwIdGenerationMethod = 0 }, "<user-data-key>");

            Assert.IsType<HardwareIDGeneratorV1>(LoadSettings().UserHwIdGenerationMethod);
        }

        public void Dispose()
        {
            foreach (var path in new[] { _userSettingsPath, _userDataPath })
            {
                // File.Delete does not throw on a missing file, so this works whichever of the two
                // files the test wrote.
                File.Delete(path);
                if (File.Exists(path + ".aside"))
                {
                    File.Move(path + ".aside", path);
                }
            }
        }

        /// <summary>
        /// SettingsHelper reads the files once per process, so each test starts a fresh instance.
        /// </summary>
        private static SettingsHelper LoadSettings()
        {
            // Setting the private static field back to null makes Instance build a new helper that
            // reads the files just written.
            typeof(SettingsHelper).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            return SettingsHelper.Instance;
        }

        /// <summary>
        /// Serializes item to XML, encrypts its UTF-8 bytes with AES using a key and IV derived
        /// from the passphrase, and writes the ciphertext as Base64 text.
        /// </summary>
        private static void WriteEncrypted<T>(string path, T item, string key)
        {
            var xml = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(xml, item);

            var keyBytes = Encoding.UTF8.GetBytes(key);
            var data = Encoding.UTF8.GetBytes(xml.ToString());
            using (var aes = Aes.Create())
            {
                // The key is the SHA-256 of the passphrase (32 bytes, so AES-256) and the IV is
                // its MD5 (16 bytes, one AES block), so the same passphrase always gives the same
                // key and IV.
                aes.Key = SHA256.Create().ComputeHash(keyBytes);
                aes.IV = MD5.Create().ComputeHash(keyBytes);
                var encrypted = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);

                // Creates the app-data folder in case it does not exist yet.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, Convert.ToBase64String(encrypted));
            }
        }
    }
}
