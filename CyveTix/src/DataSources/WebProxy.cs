/*
 * Routes every destination through one fixed proxy URI and never bypasses any host. Credentials is
 * a plain property that the HTTP stack can read for proxy authentication.
 */
using System;
using System.Net;

namespace CyveTix.DataSources
{
    public class WebProxy : IWebProxy
    {
        private readonly Uri _proxyUri;
        public ICredentials Credentials { get; set; }

        public WebProxy(Uri proxyUri)
        {
            this._proxyUri = proxyUri;
        }

        public Uri GetProxy(Uri destination)
        {
            return this._proxyUri;
        }

        public bool IsBypassed(Uri host)
        {
            return false;
        }

    }
}
