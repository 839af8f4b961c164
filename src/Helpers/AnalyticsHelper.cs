/*
 * Sends the installer's analytics events to the analytics server. Events are not filtered here:
 * the user's consent choice reaches the server as an event of its own (AnalyticsOn/AnalyticsOff).
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Installer.Enums;

namespace Installer.Helpers
{
    public static class AnalyticsHelper
    {
        /// <summary>
        /// Posts the event with the client id, application name, installer version and the data.
        /// </summary>
        /// <returns>True when the server took the event, false on any failure.</returns>
        public static Task<bool> SendEvent(AnalyticsEventsEnum analyticsEvent, Dictionary<string, string> data = null)
        {
            var analyticsData = new
            {
                Event = analyticsEvent.ToString(),
                ApplicationHelper.Data.ClientId,
                ApplicationHelper.Data.Custom.ApplicationName,
                InstallerVersion = ApplicationHelper.Data.InstallerVersion?.ToString(),
                Data = data ?? new Dictionary<string, string>()
            };

            return EvderiaApiHelper.PostJsonAsync(UrlHelper.Urls.Analytics.EventsUrl, analyticsData);
        }

        public static Task SendEmailEnteredEvent(string email)
        {
            return SendEvent(AnalyticsEventsEnum.EmailEntered, new Dictionary<string, string> { ["Email"] = email });
        }
    }
}
