using System;
using System.Net;
using System.Text;

namespace Utilities
{
    /// <summary>
    /// Requests to the platform carry the user and password as Basic authorization and the pass
    /// key, once there is one, in the PassKey header; the platform hands out a pass key in the
    /// same header of its response.
    /// </summary>
    public static class ProgressionUtils
    {
        public const string PASSKEY_HEADER = "PassKey";

        public static void AuthenticateRequest(HttpWebRequest request, string user, string password, string passKey)
        {
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            if (!string.IsNullOrEmpty(passKey))
                request.Headers[PASSKEY_HEADER] = passKey;
        }

        public static string GetPassKey(WebResponse response)
        {
            return response.Headers[PASSKEY_HEADER];
        }
    }
}
