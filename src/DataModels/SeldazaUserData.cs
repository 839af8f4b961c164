namespace Installer.DataModels
{
    /// <summary>
    /// The user's data as the AirMagic bundle writes it.
    /// </summary>
    public class SeldazaUserData
    {
        public string Email { get; set; }

        public string Code { get; set; }

        public string Hash { get; set; }

        public int HwIdGenerationMethod { get; set; }
    }
}
