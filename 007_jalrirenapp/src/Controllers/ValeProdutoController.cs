/*
 * Exposes the product-voucher card integration to the screens through ValeProdutoService, created
 * for SistemaCore.Instance.ContaAtual on each request. GetToken and the two card queries wrap the
 * service results in JsonResponse, and the card queries add the date window that applies.
 * VerificarComunicacao only reads the account setup flag that switches the integration on.
 */
using jalriren.app.Helper;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core;
using jalriren.services.core.ValeProduto;
using System;
using System.Web;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class ValeProdutoController : Controller
    {
        [HttpPost]
        public ActionResult GetToken()
        {
            JsonResponse response = new JsonResponse();

            ValeProdutoService service = new ValeProdutoService(SistemaCore.Instance.ContaAtual);

            try
            {
                var retorno = service.GetToken();

                response.Itens.Add(retorno);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        [HttpPost]
        public ActionResult ConsultarCartao(string codigoCartao)
        {
            JsonResponse response = new JsonResponse();

            ValeProdutoService service = new ValeProdutoService(SistemaCore.Instance.ContaAtual);

            try
            {
                // The window shown with a single card runs from the setup's DataInicioValeProduto
                // to the current server time. It is returned as Datas and is not passed to
                // ConsultarCartao.
                var datas = new DateTimePeriod()
                {
                    De = SistemaCore.Instance.ContaAtual.Setup.DataInicioValeProduto,
                    Ate = DateTime.Now
                };

                // The service returns a tuple: Item1 is the card and Item2 is its branch.
                var retorno = service.ConsultarCartao(codigoCartao);
                response.Itens.Add(new { Cartao = retorno.Item1, FilialCartao = retorno.Item2, Datas = datas });
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                // A failure here returns the exception's own message, not the generic error.
                response.AddMessage(e.Message, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        [HttpPost]
        public ActionResult ConsultarCartoes(DateTime? inicio, DateTime? fim, string codigoCartao, string chaveCartao, string numeroCliente, string nomeCliente, string codigoFilial, bool? aberto)
        {
            JsonResponse response = new JsonResponse();

            ValeProdutoService service = new ValeProdutoService(SistemaCore.Instance.ContaAtual);

            try
            {
                var d = new DateTimePeriod()
                {
                    De = inicio,
                    Ate = fim
                };
                // A missing customer number or name reaches the service as an empty string instead
                // of null; codigoCartao, chaveCartao and codigoFilial are passed as posted.
                if (nomeCliente == null) nomeCliente = "";
                if (numeroCliente == null) numeroCliente = "";


                // The period goes to the service as posted, with either end possibly null, and is
                // echoed back as Datas.
                var datas = new DateTimePeriod()
                {
                    De = d.De,
                    Ate = d.Ate
                };

                var retorno = service.ConsultarCartoes(datas, codigoCartao, chaveCartao, numeroCliente, nomeCliente, codigoFilial, aberto);
                // Item1 holds the cards, Item2 the branches and Item3 the total.
                response.Itens.Add(new { itens = retorno.Item1, Filiais = retorno.Item2, Datas = datas, Total = retorno.Item3 });
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }
            return Json(response);
        }

        [HttpPost]
        public ActionResult VerificarComunicacao()
        {
            JsonResponse response = new JsonResponse();
            // Starts as false and becomes true only when HabilitaIntegracaoValeProduto is true; no
            // call reaches the voucher service.
            response.Success = false;

            if (SistemaCore.Instance.ContaAtual.Setup.HabilitaIntegracaoValeProduto == true)
            { response.Success = true; }
            return Json(response);
        }
    }


}
