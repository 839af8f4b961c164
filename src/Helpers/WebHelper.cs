using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Text.RegularExpressions;

namespace Installer.Helpers
{
    public static class WebHelper
    {
        private static readonly Regex EmailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        /// <summary>
        /// Reads the XML from a local file when it exists, else downloads it; null for a missing local file.
        /// A WebException from a URL is passed on to the caller.
        /// </summary>
        public static T GetXmlData<T>(string pathOrUrl) where T : class
        {
            string data;

            if (File.Exists(pathOrUrl))
            {
                data = File.ReadAllText(pathOrUrl);
            }
            else if (UrlHelper.IsValidUrl(pathOrUrl))
            {
                data = GetStringData(pathOrUrl);
            }
            else
            {
                return null;
            }

            return SerializeHelper.DeserializeXml<T>(data);
        }

        public static string GetStringData(string url)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url);
            }
        }

        public static bool TryGetContentLengthFromUrl(string url, out long length, out Exception ex)
        {
            length = -1;
            ex = null;

            try
            {
                if (File.Exists(url))
                {
                    length = new FileInfo(url).Length;
                    return true;
                }

                var request = WebRequest.Create(url);
                request.Method = "HEAD";

                using (var response = request.GetResponse())
                {
                    length = response.ContentLength;
                }

                return length >= 0;
            }
            catch (Exception e)
            {
                ex = e;
                return false;
            }
        }

        public static bool IsEmailValid(string email)
        {
            return !string.IsNullOrEmpty(email) && EmailRegex.IsMatch(email.Trim());
        }

        public static bool IsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
