/*
 * Stand-ins for the store's outside web APIs, as jalriren.biz calls them (Fidelidade.cs,
 * ValeProduto.cs, Shipay.cs): the loyalty API (balances per CPF), the gift voucher API (cards in a
 * data file) and the Shipay proxy (digital wallet / PIX orders); and the mail server the app sends
 * its mail to (written into a folder, delivered nowhere). Each listens on 127.0.0.1 at its port
 * of App.config and keeps its state in its file there; the store's settings (Fidelidade.EndPointAPI,
 * ValeProduto.EndPointAPI, Shipay.EndPointAPI) point at them.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;
using jalriren.stubs.webapis.Fidelidade;
using jalriren.stubs.webapis.Shipay;
using jalriren.stubs.webapis.Smtp;
using jalriren.stubs.webapis.ValeProduto;

namespace jalriren.stubs.webapis
{
    public static class Program
    {
        static string Arquivo(string chave) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings[chave]);
        static int Porta(string chave) => int.Parse(ConfigurationManager.AppSettings[chave]);

        public static void Main(string[] args)
        {
            new FidelidadeServer(Arquivo("Fidelidade.Arquivo")).Start(Porta("Fidelidade.Port"));
            new ValeProdutoServer(Arquivo("ValeProduto.Arquivo"), int.Parse(ConfigurationManager.AppSettings["ValeProduto.ValidadeDias"])).Start(Porta("ValeProduto.Port"));
            new ShipayServer(Arquivo("Shipay.Arquivo"), ConfigurationManager.AppSettings["Shipay.Carteiras"].Split(',')).Start(Porta("Shipay.Port"));
            new SmtpServer(Arquivo("Smtp.Pasta")).Start(Porta("Smtp.Port"));
            Console.WriteLine("web API stand-ins: loyalty on {0}, vouchers on {1}, Shipay on {2}, mail on {3} into {4}",
                Porta("Fidelidade.Port"), Porta("ValeProduto.Port"), Porta("Shipay.Port"), Porta("Smtp.Port"), Arquivo("Smtp.Pasta"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
