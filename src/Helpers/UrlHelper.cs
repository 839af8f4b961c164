/*
 * The server URLs of this installer, from the embedded Urls.xml, and how URLs are checked and opened.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Installer.Helpers
{
    public static class UrlHelper
    {
        private const string UrlsResourceName = "Installer.Resources.Urls.xml";

        private static readonly Lazy<UrlsData> _urls = new Lazy<UrlsData>(() =>
            SerializeHelper.DeserializeXml<UrlsData>(ResourceHelper.GetEmbeddedText(UrlsResourceName)));

        public static UrlsData Urls => _urls.Value;

        /// <summary>
        /// Whether the Data zip comes from the fast (CDN) URL.
        /// </summary>
        public static bool IsFast { get; private set; }

        public static void Init(bool isFast)
        {
            IsFast = isFast;
        }

        /// <summary>
        /// True for an absolute http or https URL.
        /// </summary>
        public static bool IsValidUrl(string url)
        {
            return Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Opens the URL in the default browser.
        /// </summary>
        public static void OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.Error("Can not open " + url, ex);
            }
        }

        [XmlRoot("Urls")]
        public class UrlsData
        {
            public InstallerUrls Installer { get; set; }

            public RegistryUrls Registry { get; set; }

            public AnalyticsUrls Analytics { get; set; }

            public ApiUrls Api { get; set; }
        }

        public class InstallerUrls
        {
            public string AppInstallInfo { get; set; }

            /// <summary>
            /// The AppInstallInfo.xml URL used with /localurls.
            /// </summary>
            public string AppInstallInfoLocal { get; set; }

            /// <summary>
            /// Opened after an install and linked in the registry when it is a valid URL.
            /// </summary>
            public string DistributorUrl { get; set; }
        }

        public class RegistryUrls
        {
            public string HelpLink { get; set; }

            public string InfoAbout { get; set; }

            public string UpdateInfo { get; set; }
        }

        public class AnalyticsUrls
        {
            public string EventsUrl { get; set; }
        }

        public class ApiUrls
        {
            public string UninstallFeedbackUrl { get; set; }
        }
    }
}
