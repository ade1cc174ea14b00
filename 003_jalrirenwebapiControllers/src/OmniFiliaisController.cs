/*
 * Serves stock and order calls as MVC actions that wrap biz services. GetEstoque resolves a
 * barcode to a product, builds the product's item rows with colour and sizes on a throwaway order,
 * and fills each size's quantity from available stock. SavePedido and UpdateStatusPedido forward
 * the posted order and report Status and Message in a JsonResponse. Each action catches its own
 * exceptions and turns them into Status Falha.
 */
using jalriren.entities;
using jalriren.webapi.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;

namespace jalriren.webapi.Controllers
{
    public class OmniFiliaisController : Controller
    {
        // GET: OmniFiliais
        public ActionResult Index()
        {
            return View();
        }

        /// <summary>
        /// Retorna o estoque de um determinado produto.
        /// </summary>
        /// <param name="FiltroEstoque"></param>
        /// <returns></returns>
        public ActionResult GetEstoque([FromBody] FiltroEstoque filtroestoque)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var Config = biz.Config.Get(true);

                // GetCodigoBarra decides how codigoBarra is read. With no match, the same string
                // is used directly as a product code; with a match, the product comes from the
                // reference's Produto.Codigo.
                var codigoRef = biz.Produto.GetCodigoBarra(filtroestoque.codigoBarra);
                var produto = new Produto();

                if (codigoRef == null)
                {
                    // produto com cor
                    produto = biz.Produto.Get(filtroestoque.codigoBarra);
                }
                else
                {
                    // produto sem cor
                    produto = biz.Produto.Get(codigoRef.Produto.Codigo);
                }

                // Stays an empty list when no product is found, so the answer is then an empty
                // JSON array rather than a failure.
                var listaItemPedido = new List<ItemPedido>();

                if (produto != null)
                {
                    var pedido_dummy = new Pedido();
                    // PrepareNewItem runs on a throwaway Pedido only to obtain the product's item
                    // rows with colour and sizes; the order itself is then dropped.
                    listaItemPedido = biz.Pedido.PrepareNewItem(pedido_dummy, produto.Codigo).Itens;
                    var listEstoqueP = biz.Estoque.GetAllDisponivel(produto.Codigo);

                    // agrupa o estoque por cor
                    foreach (var item in listaItemPedido)
                    {
                        // Only the first available-stock entry that matches both product code and
                        // colour is used. A colour with no entry leaves its sizes' quantities as
                        // PrepareNewItem set them.
                        var estoqueProd = listEstoqueP.FirstOrDefault(a => a.Produto == item.Produto.Codigo && a.CorProduto == item.Cor);
                     
                        // preenche a qtd de cada tamanho pela cor
                        foreach (var tamanho in item.Tamanhos)
                        {
                            if (estoqueProd != null)
                            {
                                // Size names are compared after Trim, so a stock size "P " matches
                                // an item size "P". A size with no match keeps its earlier
                                // quantity.
                                var estoquetamanho = estoqueProd.EstoqueTamanhos.FirstOrDefault(a => a.Tamanho.Nome.Trim() == tamanho.Tamanho.Nome.Trim());
                                if (estoquetamanho != null)
                                    tamanho.Quantidade = estoquetamanho.Quantidade;
                            }
                        }
                    }
                }

                jsonResponse.Data = listaItemPedido;
                jsonResponse.Status = JsonResponseStatus.Êxito;

                // On success the bare item list is serialized instead of jsonResponse, so callers
                // receive an array here but a JsonResponse object on failure.
                var jsonproduto = JsonConvert.SerializeObject(listaItemPedido, Helper.Json.SerializerSettings);
                return new ContentResult
                {
                    Content = jsonproduto,
                    ContentType = "application/json"
                };
            }
            catch (Exception e)
            {
                // The exception message is not copied, so a failure answer has Status Falha and no
                // Message.
                jsonResponse.Status = JsonResponseStatus.Falha;
            }

            var json = JsonConvert.SerializeObject(jsonResponse, Helper.Json.SerializerSettings);
            return new ContentResult
            {
                Content = json,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// Recebe um pedido e realiza ou continua o pedido.
        /// </summary>
        /// <param name="pedido"></param>
        /// <returns></returns>
        public ActionResult SavePedido([FromBody] Pedido pedido)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var Config = biz.Config.Get(true);

                // Calls OpenOrderExterna, whereas OmniController.SavePedido calls
                // OpenOrderExternaEcon.
                biz.Pedido.OpenOrderExterna(pedido);

                jsonResponse.Status = JsonResponseStatus.Êxito;
                jsonResponse.Message = "OK";
            }
            catch (Exception e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;
                jsonResponse.Message = e.Message;
            }

            var json = JsonConvert.SerializeObject(jsonResponse, Helper.Json.SerializerSettings);
            return new ContentResult
            {
                Content = json,
                ContentType = "application/json"
            };
        }

        public ActionResult UpdateStatusPedido([FromBody] Pedido pedido)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var Config = biz.Config.Get(true);

                biz.Pedido.UpdateStatusPedidoItemOmni(pedido);

                jsonResponse.Status = JsonResponseStatus.Êxito;
                jsonResponse.Message = "OK";
            }
            catch (Exception e)
            {
                jsonResponse.Status = JsonResponseStatus.Falha;
                jsonResponse.Message = e.Message;
            }

            var json = JsonConvert.SerializeObject(jsonResponse, Helper.Json.SerializerSettings);
            return new ContentResult
            {
                Content = json,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// Parametro para pesquisa de filial, codigo de barra, status, motivo de cancelamento
        /// </summary>
        public class FiltroEstoque
        {           
            /// <summary>
            /// GetEstoque in this controller reads only codigoBarra from this body.
            /// </summary>
            public Pedido pedido { get; set; }

            
            /// <summary>
            /// Codigo da filial
            /// </summary>
            public string Filial { get; set; }
            /// <summary>
            /// Codigo de barra de busca
            /// </summary>
            public string codigoBarra { get; set; }
            /// <summary>
            /// Status que o pedido deve estar apos aplicar o metodo
            /// </summary>
            public StatusOMNI status { get; set; }
            /// <summary>
            /// Motivo do cancelamento ao enviar um status de cancelado
            /// </summary>
            public string motivoCancelamento { get; set; }
        }
    }
}
