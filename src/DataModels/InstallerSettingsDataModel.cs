namespace Installer.DataModels
{
    /// <summary>
    /// Switches of this installer build, from the embedded data file.
    /// </summary>
    public class InstallerSettingsDataModel
    {
        public bool IsPlugin { get; set; }

        public bool IsEmail { get; set; }

        public bool IsBetaTest { get; set; }
    }
}
