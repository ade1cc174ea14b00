/*
 * Drives the order-entry screens through OMNIService. PrepareNew starts an empty order and
 * calculates its discounts. GetProductItens and GetProductItensFilial each add one product (the
 * second from a given branch) and then recalculate discounts on the order the service returns.
 * GetFrete quotes shipping through FreteService, and two actions read or extend a customer's
 * address list. Each call builds a fresh service for SistemaCore.Instance.ContaAtual, and the
 * order is posted in full and returned in full.
 */
using jalriren.app.Helper;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core;
using jalriren.services.core.OMNI;
using Pedido = jalriren.entities.Pedido;
using Cliente = jalriren.entities.Cliente;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Web;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    public class OMNIController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        // GET: detalhe listagem 
        public ActionResult Detail()
        {
            return View();
        }
        /// <summary>
        /// Lets the service prepare a brand-new Pedido; the response carries the order that
        /// PreparePedido returned.
        /// </summary>
        public ActionResult PrepareNew()
        {
            OMNIService service = new OMNIService(SistemaCore.Instance.ContaAtual);
            JsonResponse response = new JsonResponse();

            try
            {
                Pedido pedido = service.PreparePedido(new Pedido());
                var calcDesconto = service.CalcularDescontos(pedido);




                response.Itens.Add(pedido);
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
        /// <summary>
        /// Fetches the customer by contato.CodigoContato, appends the posted address to its
        /// Enderecos, and hands the whole customer to AdicionarEnderecoCliente; the updated
        /// customer is returned.
        /// </summary>
        public ActionResult SaveEnderecoCliente(ContatoEndereco contato)
        {
            OMNIService service = new OMNIService(SistemaCore.Instance.ContaAtual);
            JsonResponse response = new JsonResponse();

            try
            {
                var cliente = service.ObterCliente(contato.CodigoContato);
                cliente.Enderecos.Add(contato);
                service.AdicionarEnderecoCliente(cliente);

                response.Itens.Add(cliente);
                response.DataType = "Model";
                response.Success = true;

                return Json(response);
            }
            catch
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
                return Json(response);
            }

        }

        /// <summary>
        /// Reads only cliente.Codigo from the posted customer. Itens becomes a one-element list
        /// holding the whole address collection, so the client reads Itens[0] as the list; AllowGet
        /// permits GET.
        /// </summary>
        public ActionResult GetEnderecosCliente(Cliente cliente)
        {
            OMNIService service = new OMNIService(SistemaCore.Instance.ContaAtual);
            JsonResponse response = new JsonResponse();

            try
            {
                var enderecos = service.getEnderecosCliente(cliente.Codigo);
                response.Itens = new List<object>() { enderecos };
                response.DataType = "Model";
                response.Success = true;
            }
            catch
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response, JsonRequestBehavior.AllowGet);
        }

		public ActionResult GetProductItens(Pedido pedido, string ProductID)
		{
			OMNIService service = new OMNIService(SistemaCore.Instance.ContaAtual);
			JsonResponse response = new JsonResponse();

			try
			{
				if (pedido.Itens != null && pedido.Itens.Count() > 0)
				{
					// ItemPedido não tem lista Itens: o model binder já descarta a que a tela envia em cada item.
				}


				// Discounts are recalculated after the product is added, on the order AddProduto
				// returns, so the new item takes part in them; the reply is the order after both
				// steps.
				Pedido novoPedido = service.AddProduto(pedido, ProductID);
				novoPedido = service.CalcularDescontos(novoPedido);

				response.Itens.Add(novoPedido);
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

		/// <summary>
		/// The posted order is echoed back with the shipping result. A failure here puts the
		/// exception's own message in response.Message.
		/// </summary>
		public ActionResult GetFrete(Pedido Pedido, string Cep)
		{
			JsonResponse response = new JsonResponse();
			try
			{
				var freteService = new FreteService(SistemaCore.Instance.ContaAtual);

				var retornoFrete = freteService.CalcularFrete(Pedido, Cep);

				response.Itens.Add(new
				{
					Produtos = retornoFrete.RetornoFrete,
					DetalhesFrete = retornoFrete.DetalhesFrete,
					Pedido = Pedido
				});
				response.DataType = "Model";
				response.Success = true;
			}
			catch (Exception e)
			{
				response.Message = e.Message;
				response.Success = false;
			}

			return Json(response);
		}

		//Carrega produtos ItensFilial
		public ActionResult GetProductItensFilial(Pedido pedido, string produto, string filial)
		{
			OMNIService service = new OMNIService(SistemaCore.Instance.ContaAtual);
			JsonResponse response = new JsonResponse();

			try
			{
				if (pedido.Itens != null && pedido.Itens.Count() > 0)
				{
					// ItemPedido não tem lista Itens: o model binder já descarta a que a tela envia em cada item.
				}


				// Same flow as GetProductItens, except that AddProdutoFilial takes the product
				// from the given branch before discounts are recalculated.
				Pedido novoPedido = service.AddProdutoFilial(pedido, produto, filial);
				novoPedido = service.CalcularDescontos(novoPedido);

				response.Itens.Add(novoPedido);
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
	}
}
