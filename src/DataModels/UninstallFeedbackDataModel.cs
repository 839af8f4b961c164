namespace Installer.DataModels
{
    /// <summary>
    /// What the select page sends to the API before uninstalling.
    /// </summary>
    public class UninstallFeedbackDataModel
    {
        public string ApplicationName { get; set; }

        public string Version { get; set; }

        public string Feedback { get; set; }
    }
}
