using System;
using System.Configuration;
using System.Net;

namespace ChromiumConcept.Util
{
    /// <summary>
    /// Reads the date from the time server, so the licence check does not trust this machine's
    /// clock.
    /// </summary>
    public static class SSHUtilities
    {
        private const int TimeoutMilliseconds = 5000;

        /// <summary>
        /// The Date header of the response from the URL in the TimeServerUrl setting, in local
        /// time; throws when it cannot be had.
        /// </summary>
        public static DateTime GetDate()
        {
            var request = WebRequest.Create(ConfigurationManager.AppSettings["TimeServerUrl"]);
            request.Method = "HEAD";
            request.Timeout = TimeoutMilliseconds;
            using (var response = request.GetResponse())
            {
                return DateTime.Parse(response.Headers[HttpResponseHeader.Date]);
            }
        }
    }
}
