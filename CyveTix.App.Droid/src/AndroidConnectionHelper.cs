using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using CyveTix.DataSources.DataModels;
using CyveTix.DataSources.Interfaces;
using WebProxy = CyveTix.DataSources.WebProxy;

namespace CyveTix.App.Droid
{
    /// <summary>
    /// The Android side of the server ping: what a failed ping means, the web view's cookies for the
    /// server, and the phone's proxy.
    /// </summary>
    public class AndroidConnectionHelper : IConnectionHelper
    {
        private readonly ISynergyConnection _connection;

        public AndroidConnectionHelper(ISynergyConnection connection)
        {
            _connection = connection;
        }

        /// <summary>
        /// A request that got no answer (refused, unknown host, timed out) means the server was not
        /// reached; anything else is unknown.
        /// </summary>
        public PingResult HandlePingException(Exception ex)
        {
            var reached = !(ex is HttpRequestException || ex is WebException || ex is System.Threading.Tasks.TaskCanceledException
                || ex.GetBaseException() is SocketException);
            return new PingResult { Status = reached ? PingStatus.ErrorUnknown : PingStatus.ServerNotReached };
        }

        /// <summary>
        /// Expires the cookies that the web view keeps for the server (a FID sign-in leaves its
        /// session there).
        /// </summary>
        public void RemoveCookies()
        {
            if (string.IsNullOrEmpty(_connection?.Url))
            {
                return;
            }

            var cookieManager = Android.Webkit.CookieManager.Instance;
            var cookies = cookieManager.GetCookie(_connection.Url);
            if (string.IsNullOrEmpty(cookies))
            {
                return;
            }

            foreach (var cookie in cookies.Split(';'))
            {
                cookieManager.SetCookie(_connection.Url, cookie.Split('=')[0].Trim() + "=; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
            }

            cookieManager.Flush();
        }

        /// <summary>
        /// The proxy that the system names for the server, or null when it is reached directly.
        /// </summary>
        public WebProxy GetProxySettings()
        {
            if (string.IsNullOrEmpty(_connection?.Url))
            {
                return null;
            }

            var server = new Uri(_connection.Url);
            var proxy = HttpClient.DefaultProxy.GetProxy(server);
            return proxy == null || proxy == server ? null : new WebProxy(proxy);
        }
    }
}
