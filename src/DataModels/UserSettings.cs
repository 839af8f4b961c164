namespace Installer.DataModels
{
    /// <summary>
    /// The user's settings of the older data files (UserSettings.xml, User.dat).
    /// </summary>
    public class UserSettings
    {
        public string Email { get; set; }

        public string ActivationCode { get; set; }

        public string Hash { get; set; }

        public bool IsExtended { get; set; }
    }
}
