/*
 * Frete starts a VtexServer that reads frete.txt beside its assembly on a free loopback port and
 * points the VtexWS.Service setting at its Service.svc address. It then builds an order from
 * barcode and quantity pairs and returns the JsonResponse of OMNIController.GetFrete. The server
 * is stopped in finally, even when the call throws, and each test starts its own server.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.app.Helper;
using jalriren.biz;
using jalriren.stubs.vtex;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// OMNI freight (OMNIController.GetFrete): FreteService asks the e-commerce admin web service
    /// (VtexWS.Service, FreightCalculateV3) for the order's items and CEP; here the e-commerce
    /// stand-in answers from its freight table on a free port.
    /// </summary>
    public class AppOmniFreteJobTests
    {
        static JsonResponse Frete(string cep, params (string codigoBarras, int quantidade)[] itens)
        {
            Interface.CreateManager(StoreContext.Open(false));
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var servidor = new VtexServer(Path.Combine(Path.GetDirectoryName(typeof(VtexServer).Assembly.Location), "frete.txt"));
            servidor.Start(port);
            try
            {
                StoreContext.SetAppSetting("VtexWS.Service", $"http://127.0.0.1:{port}/Service.svc");
                var pedido = new entities.Pedido
                {
                    Itens = itens.Select(i => new entities.ItemPedido { CodigoBarras = i.codigoBarras, Quantidade = i.quantidade }).ToList()
                };
                return (JsonResponse)((JsonResult)new OMNIController().GetFrete(pedido, cep)).Data;
            }
            finally
            {
                servidor.Stop();
            }
        }

        [Fact]
        public void OMNI_GetFreteAnswersTheFreightOfTheOrderFromTheECommerce()
        {
            // 4 items to a CEP of 01000000-19999999: Normal up to 10 items R$ 25 in 4 days, Expressa R$ 50 in 2.
            var resposta = Frete("01310-100", ("7890000000011", 3), ("7890000000028", 1));

            Assert.True(resposta.Success, resposta.Message);
            var item = resposta.Itens.Single();
            // The static type of the items does not expose Produtos or DetalhesFrete, so both are
            // read by reflection.
            var produtos = (List<entities.Frete>)item.GetType().GetProperty("Produtos").GetValue(item);
            var normal = produtos.Where(f => f.TipoFrete == "Normal").ToList();
            Assert.Equal(new[] { "7890000000011", "7890000000028" }, normal.Select(f => f.DadosAdicionais));
            // The Normal freight of R$ 25 is split over the 4 pieces by quantity: 3/4 of 25 is
            // 18.75 and 1/4 is 6.25. Each line carries its barcode in DadosAdicionais and 4 days
            // of delivery.
            Assert.Equal(new[] { 18.75m, 6.25m }, normal.Select(f => f.ValorFrete));
            Assert.All(normal, f => Assert.Equal(4, f.TempoEntrega));
            // The Expressa lines are summed, so only their total of 50 is checked, not how it is
            // split between them.
            Assert.Equal(50m, produtos.Where(f => f.TipoFrete == "Expressa").Sum(f => f.ValorFrete));
            Assert.Contains("Normal", (string)item.GetType().GetProperty("DetalhesFrete").GetValue(item));
        }

        [Fact]
        public void OMNI_GetFreteToACepTheECommerceDoesNotServeIsRefused()
        {
            // 90010-000 lies outside the served range, so Success is false and the message has to
            // quote the CEP.
            var resposta = Frete("90010-000", ("7890000000011", 1));

            Assert.False(resposta.Success);
            Assert.Contains("90010-000", resposta.Message);
        }
    }
}
