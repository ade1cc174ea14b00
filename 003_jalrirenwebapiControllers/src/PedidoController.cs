/*
 * Web API endpoints under the Pedido route prefix that edit an order one item at a time through
 * the biz.AppData Produto and Pedido classes. Each POST answers 200 with a JsonResponse whose Data
 * is the order read again after the change. A BusinessException becomes 409 Conflict with its
 * message as the body. Any other exception becomes 409 with a fixed generic text, so its own
 * message is never sent to the client.
 */
using jalriren.biz.AppData;
using jalriren.webapi.Helper;
using jalriren.webapi.Models.Requests;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace jalriren.webapi.Controllers
{
    [RoutePrefix("Pedido")]
    public class PedidoController : ApiController
    {
        [HttpPost]
        [Route("AddItem")]
        public HttpResponseMessage AddItem([FromBody] AddItemRequest addItemRequest)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var codigoBarras = addItemRequest.Codigo;
                var pedidoID = addItemRequest.idPedido;
                var filial = addItemRequest.Filial;
                var terminal = addItemRequest.Terminal;
                var inclusao = addItemRequest.Inclusao;

                var appProduto = new Produto();
                var appPedido = new Pedido();

                // The scanned code is looked up first. An unknown code raises BusinessException,
                // so the caller gets 409 with that message before any order is opened.
                var produto = appProduto.GetProduto(codigoBarras);

                if (produto == null)
                    throw new BusinessException("Codigo bipado nao foi encontrado!");

                // Without idPedido, a new order is opened for the given branch and terminal, and
                // its id is used both for the item and for the returned order.
                if (pedidoID == null)
                    pedidoID = appPedido.OpenOrder(filial, terminal);

                // Inclusao is passed straight through to AddItem.
                appPedido.AddItem(pedidoID.Value, produto.ID, filial, terminal, inclusao);

                var pedido = appPedido.Get(pedidoID.Value);

                jsonResponse.Data = pedido;
                jsonResponse.Status = JsonResponseStatus.Êxito;
            }
            catch (BusinessException e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, e.Message);
            }
            catch (Exception e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, "Erro não esperado ao incluir item, verifique com o administrador do sistema!");
            }

            return Request.CreateResponse(HttpStatusCode.OK, jsonResponse);
        }

        [HttpPost]
        [Route("DeleteItem")]
        public HttpResponseMessage DeleteItem([FromBody] AddItemRequest addItemRequest)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var codigoBarras = addItemRequest.Codigo;
                var pedidoID = addItemRequest.idPedido;
                var itemID = addItemRequest.itemID;
                var filial = addItemRequest.Filial;
                var terminal = addItemRequest.Terminal;

                var appPedido = new Pedido();

                // idPedido and itemID are both required here: a null in either makes .Value throw,
                // which ends as the generic 409 answer.
                appPedido.DeleteItem(pedidoID.Value, itemID.Value);

                var pedido = appPedido.Get(pedidoID.Value);

                jsonResponse.Data = pedido;
                jsonResponse.Status = JsonResponseStatus.Êxito;
            }
            catch (BusinessException e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, e.Message);
            }
            catch (Exception e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, "Erro não esperado ao incluir item, verifique com o administrador do sistema!");
            }

            return Request.CreateResponse(HttpStatusCode.OK, jsonResponse);
        }

        [HttpPost]
        [Route("SetQtty")]
        public HttpResponseMessage SetQtty([FromBody] AddItemRequest addItemRequest)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var codigoBarras = addItemRequest.Codigo;
                var pedidoID = addItemRequest.idPedido;
                var itemID = addItemRequest.itemID;
                var filial = addItemRequest.Filial;
                var terminal = addItemRequest.Terminal;
                var qtty = addItemRequest.Qtty;

                var appPedido = new Pedido();

                // With Qtty 0 the item is deleted first, and SetQtty is still called afterwards
                // with 0 for the same item and order.
                if (qtty == 0)
                {
                    appPedido.DeleteItem(pedidoID.Value, itemID.Value);
                }

                appPedido.SetQtty(itemID.Value, pedidoID.Value, qtty);

                // The order is read again so the client receives its state after the change rather
                // than an echo of its own request values.
                var pedido = appPedido.Get(pedidoID.Value);

                jsonResponse.Data = pedido;
                jsonResponse.Status = JsonResponseStatus.Êxito;
            }
            catch (BusinessException e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, e.Message);
            }
            catch (Exception e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, "Erro não esperado ao incluir item, verifique com o administrador do sistema!");
            }

            return Request.CreateResponse(HttpStatusCode.OK, jsonResponse);
        }
    }
}
