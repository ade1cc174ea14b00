/*
 * Stands in for the InvoiCy hosts fixed in jalriren.biz.NFeMigrate (https://homolog.invoicy.com.br/,
 * https://consultahomolog.invoicy.com.br/): named for those prefixes in a .config's
 * system.net/webRequestModules, it sends each request to the stand-in server at appSettings
 * "InvoiCy.Endereco" (http://127.0.0.1:8093/ when absent), same path.
 */
using System;
using System.Configuration;
using System.Net;

namespace jalriren.stubs.invoicy
{
    public class InvoiCyWebRequestCreate : IWebRequestCreate
    {
        /// <summary>Where the requests go; from the .config unless set (an in-process server on a free port).</summary>
        public static string Endereco { get; set; } = ConfigurationManager.AppSettings["InvoiCy.Endereco"] ?? "http://127.0.0.1:8093/";

        public WebRequest Create(Uri uri)
        {
            return WebRequest.CreateHttp(new Uri(new Uri(Endereco), uri.PathAndQuery));
        }
    }
}
