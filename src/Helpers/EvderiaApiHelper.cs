/*
 * Calls of the company's API, and the JSON POST that the analytics events share.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Installer.DataModels;
using Newtonsoft.Json;

namespace Installer.Helpers
{
    public static class EvderiaApiHelper
    {
        private static readonly HttpClient _httpClient = new HttpClient();

        public static Task SubmitUninstallFeedbackAsync(UninstallFeedbackDataModel model)
        {
            return PostJsonAsync(UrlHelper.Urls.Api.UninstallFeedbackUrl, model);
        }

        /// <summary>
        /// Posts the data as JSON; true when the server answers with success, false (logged) on any failure.
        /// </summary>
        internal static async Task<bool> PostJsonAsync(string url, object data)
        {
            try
            {
                using (var content = new StringContent(JsonConvert.SerializeObject(data), Encoding.UTF8, "application/json"))
                using (var response = await _httpClient.PostAsync(url, content).ConfigureAwait(false))
                {
                    response.EnsureSuccessStatusCode();
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error($"POST to {url} failed.", ex);
                return false;
            }
        }
    }
}
