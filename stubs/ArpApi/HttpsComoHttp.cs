/*
 * Request module for the config's system.net/webRequestModules: an https:// request to a host named
 * there (the ArpApi stand-in on this machine) goes to the same host and path over plain HTTP.
 */
using System;
using System.Net;

namespace jalriren.stubs.arpapi
{
    public class HttpsComoHttp : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateDefault(new UriBuilder(uri) { Scheme = Uri.UriSchemeHttp, Port = uri.Port }.Uri);
        }
    }
}
