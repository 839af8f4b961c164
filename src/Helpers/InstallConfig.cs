using System;
using System.IO;
using System.Xml.Serialization;

namespace Installer.Helpers
{
    /// <summary>
    /// The installer's own settings (analytics consent and its client id), an XML file in the
    /// application's AppData folder.
    /// </summary>
    [XmlRoot("InstallConfig")]
    public class InstallConfig
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(InstallConfig));
        private static readonly object _sync = new object();

        private string _filePath;

        public bool AnalyticsDisabled { get; set; }

        public bool ServerAnalyticsSettingsNotified { get; set; }

        public string ClientId { get; set; }

        /// <summary>
        /// Reads the file, or starts a new config (with a new client id, saved at once) when it is
        /// missing or unreadable.
        /// </summary>
        public static InstallConfig Load(string filePath)
        {
            InstallConfig config = null;

            try
            {
                if (File.Exists(filePath))
                {
                    using (var stream = File.OpenRead(filePath))
                    {
                        config = (InstallConfig)Serializer.Deserialize(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not read " + filePath, ex);
            }

            config = config ?? new InstallConfig();
            config._filePath = filePath;

            if (string.IsNullOrEmpty(config.ClientId))
            {
                config.ClientId = Guid.NewGuid().ToString();
                config.Save();
            }

            return config;
        }

        public void Save()
        {
            try
            {
                lock (_sync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_filePath));

                    using (var stream = File.Create(_filePath))
                    {
                        Serializer.Serialize(stream, this);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not save " + _filePath, ex);
            }
        }
    }
}
