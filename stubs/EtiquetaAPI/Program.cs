/*
 * Runs the label print API stand-in (EtiquetaApiServer) at the port and folders of its App.config
 * until it is stopped.
 */
using System;
using System.Configuration;
using System.Threading;

namespace jalriren.stubs.etiquetaapi
{
    public static class Program
    {
        public static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            var server = new EtiquetaApiServer(int.Parse(settings["Porta"]), settings["Planos"], settings["Impressas"]);
            server.Start();
            Console.WriteLine($"label print API stand-in on http://127.0.0.1:{settings["Porta"]}/");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
