/*
 * Exposes order, stock, customer and fiscal-note operations as MVC actions. Each action apart from
 * Index takes a body object, loads biz.Config.Get(true), calls the matching biz service and
 * answers with a JsonResponse serialized as application/json. Each action runs its work in one try
 * block and turns any exception into Status Falha with the exception message. Callers therefore
 * have to read Status and Message, because these actions never set an HTTP status. CloseOrder,
 * CancelOrder and SearchOrder share the requestCloseOrder body and look the order up with
 * GetPedidoOMNI; CancelOrder and SearchOrder report their outcome through a RetornoCancelamentoAPI
 * placed in Data.
 */
using jalriren.entities;
using jalriren.webapi.Helper;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Linq;
using System.Web.Http;
using System.Web.Mvc;


namespace jalriren.webapi.Controllers
{
    public class OmniController : Controller
    {
        // GET: Omni
        public ActionResult Index()
        {
            return View();
        }

        //pega os dados do estoque
        public ActionResult GetEstoque([FromBody] FiltroEstoque filtroestoque)
        {
            // Returns the stock rows that biz.Estoque.GetAll finds for the body's Produto and
            // DataMovimentacao; the body's Filial is not passed on.
            var jsonResponse = new JsonResponse();
            try
            {
                var config = biz.Config.Get(true);

                var produto = filtroestoque.Produto;
                var datamov = filtroestoque.DataMovimentacao;

                var listEstoque = biz.Estoque.GetAll(produto, datamov);

                // An empty result is not a failure: Status stays Êxito, Data is the empty list,
                // and only Message says that nothing matched.
                if (!listEstoque.Any())
                    jsonResponse.Message = "Nenhum item encontrado para esta pesquisa!";

                jsonResponse.Data = listEstoque;
                jsonResponse.Status = JsonResponseStatus.Êxito;
            }
            catch (Exception e)
            {
                // Any exception from loading the config or from the stock query ends here, so Data
                // stays unset and the caller gets only the exception text.
                jsonResponse.Message = e.Message;
                jsonResponse.Status = JsonResponseStatus.Falha;
            }

            // Because the ContentResult is built by hand, the output follows
            // Helper.Json.SerializerSettings, and the HTTP status stays at its default even when
            // Status is Falha.
            var json = JsonConvert.SerializeObject(jsonResponse, Helper.Json.SerializerSettings);
            return new ContentResult
            {
                Content = json,
                ContentType = "application/json"
            };
        }

        /// <summary>
        /// Hands the posted order to biz.Pedido.OpenOrderExternaEcon and answers only with Status
        /// and the Message "OK"; nothing from the saved order goes into Data.
        /// </summary>
        public ActionResult SavePedido([FromBody] Pedido pedido)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var config = biz.Config.Get(true);

                biz.Pedido.OpenOrderExternaEcon(pedido);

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
        ///     Método que fecha um pedido alterando o status dele para faturado.
        /// </summary>
        /// <param name="pedido">Número do pedido gerado na tela de pesquisa ao bipar ou digitar o código do produto.</param>
        /// <returns></returns>
        public ActionResult CloseOrder([FromBody] requestCloseOrder request)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var config = biz.Config.Get(true);
                // request.pedido is the order number. A missing order and a cancelled order are
                // both raised as exceptions, so they come back as Falha with these messages.
                var pedido = biz.Pedido.GetPedidoOMNI(request.pedido);

                if (pedido == null)
                    throw new Exception("Pedido não encontrado!");

                if (pedido.Status == StatusPedido.Cancelado)
                    throw new Exception("Pedido esta cancelado e não pode mais ser faturado!");

                // After FaturarPedido the order is fetched again, and the note is read through
                // that fresh copy's Venda.NotaFiscal number and series code. If the reloaded order
                // has no Venda or NotaFiscal, the resulting exception is reported as Falha even
                // though FaturarPedido has already run.
                biz.Pedido.FaturarPedido(pedido);
                pedido = biz.Pedido.GetPedidoOMNI(request.pedido);
                var notafiscal = biz.NotaFiscal.Get(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo);
                
                // Data carries the note returned by biz.NotaFiscal.Get, not the order.
                jsonResponse.Data = notafiscal;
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
        ///    Método que cancela um pedido ou uma nota fiscal.
        ///    de todos estes existem 4 possiveis status que serão retornados:
        ///     1 - Pedido cancelado com sucesso.
        ///     2 - Nota enviada para inutilização na sefaz.
        ///     3 - Pedido não encontrado no Sistema.
        ///     4 - Pedido foi encontrado no sistema e será enviado uma solicitação de cancelamente da nota.
        ///     
        /// </summary>
        /// <param name="pedido">Número do pedido gerado na tela de pesquisa ao bipar ou digitar o código do produto.</param>
        /// <returns></returns>

        public ActionResult CancelOrder([FromBody] requestCloseOrder request)
        {
            var jsonResponse = new JsonResponse();
            // Created up front because the branches below either fill it in or, in the
            // queued-cancellation path, replace it with the object that CancelamentoAPI returns.
            var retornoCancelamento = new RetornoCancelamentoAPI();
            try
            {
                var config = biz.Config.Get(true);
                var pedido = biz.Pedido.GetPedidoOMNI(request.pedido);

                if (pedido == null)
                    throw new Exception("Pedido não encontrado!");

                // An order with no Venda or with an empty Ticket is treated as having no fiscal
                // note, so only the order itself is cancelled.
                if (pedido.Venda == null || string.IsNullOrEmpty(pedido.Venda.Ticket))
                {
                    // Cancel is skipped for an order already in Cancelado, so a repeated request
                    // answers Sucesso without calling Cancel again.
                    if (pedido.Status != StatusPedido.Cancelado)
                        biz.Pedido.Cancel(pedido.Numero);

                    retornoCancelamento.Message = "Pedido Cancelado";
                    retornoCancelamento.Status = StatusRetornoCancelamento.Sucesso;
                }
                else
                {
                    // Otherwise the note is loaded through the order's Venda.NotaFiscal number and
                    // series code.
                    var _NotaFiscalCancelar = biz.NotaFiscal.Get(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo);

                    // When NFE.Status is "59" or "49", no cancellation entry is built: the note is
                    // returned unchanged with status InSefaz.
                    if (_NotaFiscalCancelar.NFE.Status == "59" || _NotaFiscalCancelar.NFE.Status == "49")
                    {
                        retornoCancelamento.NotaFiscal = _NotaFiscalCancelar;
                        retornoCancelamento.Status = StatusRetornoCancelamento.InSefaz;
                    }
                    else
                    {
                        // The cancellation entry copies the note's key, branch, number, series,
                        // terminal and authorization protocol, adds a fixed justification, and
                        // uses local time for DataInclusao.
                        var cancel = new FilaNotasCancelamento();
                        cancel.ChaveNFE = _NotaFiscalCancelar.NFE.Chave;
                        cancel.Filial = _NotaFiscalCancelar.Filial.Codigo;
                        cancel.Justificativa = "Cancelamento efetuado no Ecommerce";
                        cancel.NFNumero = _NotaFiscalCancelar.Numero;
                        cancel.SerieNF = _NotaFiscalCancelar.Serie.Codigo;
                        cancel.DataInclusao = DateTime.Now;
                        cancel.Terminal = _NotaFiscalCancelar.Terminal.Codigo;
                        cancel.ProtocoloAutorizacao = _NotaFiscalCancelar.NFE.ProtocoloAutorizacao;

                        // A blank authorization protocol is replaced by the literal "Ok", so the
                        // entry never carries an empty value there.
                        if (String.IsNullOrWhiteSpace(cancel.ProtocoloAutorizacao))
                            cancel.ProtocoloAutorizacao = "Ok";

                        cancel.Terminal = _NotaFiscalCancelar.Terminal.Codigo;

                        // The configuration loaded above is assigned to CancelNFCe.Config before
                        // CancelamentoAPI runs, so that call works with the settings this request
                        // loaded.
                        services.core.Controllers.CancelNFCe.Config = config;
                        // The result of CancelamentoAPI replaces the local object entirely, so its
                        // Status and Message are whatever that call reports.
                        retornoCancelamento = services.core.Controllers.CancelNFCe.CancelamentoAPI(cancel, _NotaFiscalCancelar);

                        // The order and the note are read again after the cancellation call, so
                        // the returned NotaFiscal is the note as stored after CancelamentoAPI
                        // rather than the copy loaded before it.
                        pedido = biz.Pedido.GetPedidoOMNI(request.pedido);
                        _NotaFiscalCancelar = biz.NotaFiscal.Get(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo);
                        retornoCancelamento.NotaFiscal = _NotaFiscalCancelar;
                    }
                }

                // The outer Status is Êxito whenever no exception escaped; the actual cancellation
                // outcome is in Data.Status.
                jsonResponse.Data = retornoCancelamento;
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
        /// Reports the cancellation state of an order without changing anything. It loads the order
        /// and, when the order has a Venda with a Ticket, its fiscal note, then picks one of four
        /// RetornoCancelamentoAPI statuses.
        /// </summary>
        public ActionResult SearchOrder([FromBody] requestCloseOrder request)
        {
            var jsonResponse = new JsonResponse();
            var retornoCancelamento = new RetornoCancelamentoAPI();
            try
            {
                var config = biz.Config.Get(true);
                // Starting from a new NotaFiscal instead of null keeps the null checks below true
                // even when no note was loaded, so the non-blank Numero test decides whether a
                // note counts.
                var _NotaFiscalCancelar = new NotaFiscal();

                var pedido = biz.Pedido.GetPedidoOMNI(request.pedido);

                if (pedido == null)
                    throw new Exception("Pedido não encontrado!");

                if (pedido.Venda != null && !String.IsNullOrEmpty(pedido.Venda.Ticket))
                {
                    _NotaFiscalCancelar = biz.NotaFiscal.Get(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo);

                    retornoCancelamento.NotaFiscal = _NotaFiscalCancelar;
                }

                retornoCancelamento.Pedido = pedido;

                // Mapping: a cancelled order with a numbered note in status "49" or "59" gives
                // InSefaz, and a cancelled order otherwise gives Sucesso. An open order with a
                // numbered note gives NotaEncontradaCancelamentoSolicitado, and an open order
                // without one gives PedidoEncontadoAcaoRealizada.
                if (pedido.Status == StatusPedido.Cancelado)
                {
                    if (_NotaFiscalCancelar != null && !String.IsNullOrWhiteSpace(_NotaFiscalCancelar.Numero) && (_NotaFiscalCancelar.NFE.Status == "49" || _NotaFiscalCancelar.NFE.Status == "59"))
                        retornoCancelamento.Status = StatusRetornoCancelamento.InSefaz;
                    else
                        retornoCancelamento.Status = StatusRetornoCancelamento.Sucesso;
                }
                else
                {
                    if (_NotaFiscalCancelar != null && !String.IsNullOrWhiteSpace(_NotaFiscalCancelar.Numero))
                    {
                        retornoCancelamento.Status = StatusRetornoCancelamento.NotaEncontradaCancelamentoSolicitado;
                    }
                    else
                        retornoCancelamento.Status = StatusRetornoCancelamento.PedidoEncontadoAcaoRealizada;
                }

                jsonResponse.Data = retornoCancelamento;
                jsonResponse.Status = JsonResponseStatus.Êxito;
                jsonResponse.Message = "OK";
            }
            catch (Exception e)
            {
                // Unlike the other actions, the failure answer still carries retornoCancelamento,
                // so any Pedido or NotaFiscal set before the exception is returned as well.
                jsonResponse.Data = retornoCancelamento;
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
        /// Passes the posted customer to biz.Cliente.SaveExterno; like SavePedido, it returns only
        /// Status and Message.
        /// </summary>
        public ActionResult SaveCliente([FromBody] Cliente cliente)
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var config = biz.Config.Get(true);

                biz.Cliente.SaveExterno(cliente);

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
        /// Forwards the posted order to biz.Pedido.UpdateStatusPedidoItemOmni, the same call that
        /// OmniFiliaisController.UpdateStatusPedido makes.
        /// </summary>
        public ActionResult UpdateStatusPedido([FromBody] Pedido pedido )
        {
            var jsonResponse = new JsonResponse();
            try
            {
                var config = biz.Config.Get(true);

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
            /// Codigo da filial
            /// </summary>
            public string Filial { get; set; }
            /// <summary>
            /// Codigo de produto
            /// </summary>
            public string Produto { get; set; }
            /// <summary>
            /// Data  da movimentação 
            /// </summary>
            public DateTime DataMovimentacao { get; set; }
        }
        /// <summary>
        /// Body for CloseOrder, CancelOrder and SearchOrder; those actions read only pedido, the
        /// order number handed to GetPedidoOMNI.
        /// </summary>
        public class requestCloseOrder
        {
            public string Filial { get; set; }
            public string pedido { get; set; }
        }


    }
}
