using System;
using System.IO;
using System.Net;
using jalriren.stubs.invoicy;

namespace jalriren.tests
{
    /// <summary>
    /// The InvoiCy stand-in (stubs/InvoiCy) for the tests: one server of this process on a free port, with
    /// its documents in a new folder, and its IWebRequestCreate for the fixed InvoiCy hosts.
    /// </summary>
    public static class InvoiCyStandIn
    {
        private static readonly Lazy<string> pasta = new Lazy<string>(Iniciar);

        /// <summary>Starts the stand-in once; returns the folder where it keeps what it received.</summary>
        public static string Start() => pasta.Value;

        private static string Iniciar()
        {
            // Mono's System.Web puts its web.config reader in place of the process's configuration on its first
            // use (a SOAP proxy is one); made to happen here, the test's App.config is put back.
            var configSystem = typeof(System.Configuration.ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            var propria = configSystem.GetValue(null);
            new jalriren.biz.InvoicyRecepcao.recepcao().Dispose();
            configSystem.SetValue(null, propria);

            var dir = Path.Combine(Path.GetTempPath(), "jalriren-tests", "invoicy-" + Guid.NewGuid().ToString("N"));
            for (var tentativa = 0; ; tentativa++)
            {
                var livre = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                livre.Start();
                var porta = ((System.Net.IPEndPoint)livre.LocalEndpoint).Port;
                livre.Stop();
                try
                {
                    new InvoiCyServer(porta, dir, "https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode").Start();
                    InvoiCyWebRequestCreate.Endereco = $"http://127.0.0.1:{porta}/";
                    // As the services host's App.config does (webRequestModules): the InvoiCy hosts fixed in
                    // NFeMigrate go to the stand-in. Registered in code here, since the configuration may be
                    // System.Web's (a store context being made) when WebRequest first reads it.
                    WebRequest.RegisterPrefix("https://homolog.invoicy.com.br/", new InvoiCyWebRequestCreate());
                    WebRequest.RegisterPrefix("https://consultahomolog.invoicy.com.br/", new InvoiCyWebRequestCreate());
                    return dir;
                }
                catch (System.Net.HttpListenerException) when (tentativa < 5)
                {
                }
            }
        }
    }
}
