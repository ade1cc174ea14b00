/*
 * Stand-in for the e-commerce platform's admin web service (VTEX AdminWcfService, SOAP 1.1,
 * document/literal, as the client jalriren.biz.VtexWS.Service sends it). It answers the one
 * operation a job calls, FreightCalculateV3 (OMNI freight, FreteService): the freight of each
 * SKU sent, for each freight type its table (frete.txt) holds for the CEP and the order's item
 * count. Other operations get a SOAP fault. Port and table file come from App.config.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace jalriren.stubs.vtex
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["Port"] ?? "8098");
            string tabela = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["TabelaFrete"] ?? "frete.txt");
            var servidor = new VtexServer(tabela);
            servidor.Start(port);
            Console.WriteLine("e-commerce stand-in (FreightCalculateV3) on http://127.0.0.1:{0}/, table {1}", port, tabela);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
