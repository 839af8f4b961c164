using System.Drawing;
using System.Xml.Serialization;

namespace Installer.DataModels
{
    /// <summary>
    /// A file type that opens with the application under its own ProgID and icon.
    /// </summary>
    public class CustomFileAssotiationDataModel
    {
        public string CustomAssotiationName { get; set; }

        [XmlArrayItem("Extention")]
        public string[] Extentions { get; set; }

        /// <summary>
        /// File name of the .ico embedded under Resources/Icons.
        /// </summary>
        public string IconFileName { get; set; }

        [XmlIgnore]
        public Icon Icon => new Icon(typeof(CustomFileAssotiationDataModel).Assembly.GetManifestResourceStream($"Installer.Resources.Icons.{IconFileName}"));
    }
}
