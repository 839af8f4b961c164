using System.Collections.Generic;
using System.Xml.Serialization;
using Installer.Enums;
using Installer.Plugins;

namespace Installer.DataModels
{
    /// <summary>
    /// The application this installer installs, as the embedded data file describes it.
    /// </summary>
    public class InstallerCustomDataModel
    {
        public string ManufacturerName { get; set; }

        public string ApplicationName { get; set; }

        /// <summary>
        /// Name under which an older version was installed; empty when there is none.
        /// </summary>
        public string LegacyCustomApplicationName { get; set; }

        public BundleIdEnum BundleId { get; set; }

        [XmlArrayItem("Extension")]
        public string[] Extensions { get; set; }

        public PluginEnum Plugins { get; set; }

        public string ShortcutGuid { get; set; }

        [XmlArrayItem("CustomFileAssotiation")]
        public List<CustomFileAssotiationDataModel> CustomFileAssotiations { get; set; } = new List<CustomFileAssotiationDataModel>();
    }
}
