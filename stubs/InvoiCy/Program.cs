/*
 * Stands in for the InvoiCy web services on this machine: listens on 127.0.0.1 at appSettings "Porta"
 * (8093) and keeps the notes it authorises under appSettings "Pasta" (next to the executable).
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace jalriren.stubs.invoicy
{
    class Program
    {
        static void Main()
        {
            var porta = int.Parse(ConfigurationManager.AppSettings["Porta"]);
            var pasta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["Pasta"]);
            new InvoiCyServer(porta, pasta, ConfigurationManager.AppSettings["QRCode.URL"]).Start();
            Console.WriteLine($"InvoiCy stand-in: http://127.0.0.1:{porta}/ (documents in {pasta})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
