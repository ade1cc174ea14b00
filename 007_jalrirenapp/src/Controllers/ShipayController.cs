/*
 * Handles instant payments for an order through the Services wrapper in
 * jalriren.services.core.Shipay. Every action that uses the wrapper, except SendEmail, first calls
 * Execute with the order data and passes its result to the real operation (generate payment, check
 * status, cancel, resolve pending), so that call must come first. ExecuteOrder empties the session
 * key "StatusCallBackPix"; a non-empty value makes GetStatusShiPay answer with a fixed cancelled
 * status without contacting the service. Exceptions are logged with Log.WriteException to
 * "message.txt" and answered with the generic error.
 */
using jalriren.app.Helper;


using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.Shipay;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    public class ShipayController : Controller
    {
        [HttpPost]
        public async Task<ActionResult> ExecuteOrder(string codPedido, decimal valorapagar, string wallet, string cpf)
        {
            JsonResponse response = new JsonResponse();
            // Emptied before the payment call, so the cancellation check in GetStatusShiPay starts
            // clear for this payment.
            Session["StatusCallBackPix"] = "";
            try
            {
                // The wallet text loses dots, dashes and commas, so "a.b-c,d" is sent as "abcd"; a
                // null wallet throws and goes to the catch.
                string newWallet = wallet.Replace(".", "").Replace("-", "").Replace(",", "");
                var wss = new Services();

                // Execute receives the order code, amount, cleaned wallet and CPF; its result is
                // what GerarPagamento needs to create the charge.
                var apiResult = await wss.Execute(codPedido, valorapagar, newWallet, cpf);
                var retorno = await wss.GerarPagamento(apiResult);

                // Exposes the payment status on its own as statusPay, alongside the full service
                // reply.
                response.Itens = new List<object>() { new { statusPay = retorno.status, response = retorno } };
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Nothing here is awaited, so the action runs synchronously. EnviarEmail's return value
        /// goes back under the key "envivado", together with the link and address it was given.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> SendEmail(string email, string linkPagamento)
        {
            JsonResponse response = new JsonResponse();

            try
            {
                var ws = new Services();
                var envio = ws.EnviarEmail(email, linkPagamento);

                response.Itens = new List<object>() { new { envivado = envio, linkPagamento = linkPagamento, email = email } };
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }
            return Json(response);
        }

        [HttpPost]
        public async Task<ActionResult> GetStatusShiPay(string order_id, string codPedido, decimal valor, string wallet, string shipayId)
        {
            JsonResponse response = new JsonResponse();

            try
            {

                // Any non-empty value stored under "StatusCallBackPix" in this session counts as a
                // cancellation; the early reply has the same fields as CancelShiPay's reply.
                string dadoscancelamento = Session["StatusCallBackPix"] != null ? Session["StatusCallBackPix"] + "" : "";
                if (dadoscancelamento != null && dadoscancelamento != "" )
                {
                    return Json(new
                    {
                        status = "Cancelado",
                        descricaoStatus = "Cancelado pelo usuário.",
                        order_id = order_id,
                        codPedido = codPedido,
                        shipay_id = shipayId
                    });


                 }
               

                var wss = new Services();
                // Here Execute gets no CPF. The status then passes through three calls in order:
                // Execute, ConsultaStatus by the payment id, then GetStatus, whose object is
                // returned directly rather than inside a JsonResponse.
                var apiResult = await wss.Execute(codPedido, valor, wallet);

                var consultaStatus = await wss.ConsultaStatus(shipayId, apiResult);

                var retornoStatus = await wss.GetStatus(order_id, codPedido, valor, wallet, consultaStatus);

                return Json(retornoStatus);
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Answers with a fixed cancelled status built from the posted ids and codes; it calls no
        /// service and writes nothing to the session.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CancelShiPay(string order_id, string shipayId, string codPedido)
        {
            JsonResponse response = new JsonResponse();

            try
            {
                return Json(new
                {
                    status = "Cancelado",
                    descricaoStatus = "Cancelado pelo usuário.",
                    order_id = order_id,
                    codPedido = codPedido,
                    shipay_id = shipayId
                });
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Execute is called with a zero amount and an empty wallet only to obtain the value that
        /// CancelarIgnorarPagamento needs.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> CancelIgnoredOrder(string order_id, string codPedido)
        {
            JsonResponse response = new JsonResponse();
            try
            {

                var wss = new Services();
                var apiResult = await wss.Execute(codPedido, 0, "");

                await wss.CancelarIgnorarPagamento(codPedido, apiResult);
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Takes the number, total and customer CPF from the posted order; pedido.Cliente must be
        /// present, or reading its CPF throws into the catch. GetPendentesPay's result is returned
        /// as status.
        /// </summary>
        [HttpPost]
        public async Task<ActionResult> ResolvePayPendente(jalriren.entities.Pedido pedido)
        {
            JsonResponse response = new JsonResponse();
            try
            {
                var wss = new Services();
                var apiResult = await wss.Execute(pedido.Numero, pedido.Total, pedido.Cliente.CPF, "");

                var resolve = await wss.GetPendentesPay(pedido.Numero, apiResult);

                response.Itens = new List<object>() { new { status = resolve } };
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                Log.WriteException(e, "message.txt");
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

    }
}
