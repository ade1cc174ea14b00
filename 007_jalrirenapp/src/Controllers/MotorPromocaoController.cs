/*
 * Connects the order screen to an external promotion engine, reached through the
 * Galgo.WebService.Cliente wrapper with the URL and token held in Sys. ConsultarMotorPedido
 * serializes the posted order, waits synchronously for the engine's answer, and copies discount
 * and promotion fields back onto the matching items. Sync asks the same service to resynchronize
 * promotions and returns its boolean outcome as Success.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Helper;
using jalriren.entities;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class MotorPromocaoController : Controller
    {
        [HttpPost]
        public ActionResult ConsultarMotorPedido(Pedido pedido)
        {
            JsonResponse response = new JsonResponse();

            Galgo.WebService.RetornoMotor retornoMotor = default(Galgo.WebService.RetornoMotor);

            try
            {


                // Clears each item's back-reference to its order before Newtonsoft serializes it.
                // With the default settings, an item pointing back to the order that lists it
                // would make serialization fail with a reference-loop error.
                pedido.Itens.ForEach(a => { a.Pedido = null; });

                using (var ws = new Galgo.WebService.Cliente(false, Sys.Medias.Core.GalgoUrl))
                {
                    // .Result blocks the request thread until the engine answers; a failure
                    // arrives wrapped in an AggregateException and ends in the general catch.
                    retornoMotor = ws.ConsultarMotorPedido(Newtonsoft.Json.JsonConvert.SerializeObject(pedido), Sys.TokenKey).Result;

                    if(retornoMotor.Pedido.Itens != null)
                    {

                    pedido.Itens.ForEach(itemPedido =>
                    {
                     // Items are matched by ID; an item the engine did not return keeps its
                     // original discounts.
                     var item = retornoMotor.Pedido.Itens.Where(a => a.ID == itemPedido.ID).FirstOrDefault();

                        if(item != null)
                        {
                            itemPedido.Desconto = item.Desconto;
                            itemPedido.DescontoAutorizado = item.DescontoAutorizado;
                            itemPedido.DescontoCodigoRegraVenda = item.DescontoCodigoRegraVenda;
                            itemPedido.DescontoPromocional = item.DescontoPromocional;
                            itemPedido.DescontoPromocionalAutorizado = item.DescontoPromocionalAutorizado;
                            itemPedido.DescontoPromocionalCodigoRegraVenda = item.DescontoPromocionalCodigoRegraVenda;
                            itemPedido.PromocoesAlertas = item.PromocoesAlertas;
                            itemPedido.PromocoesConsiderada = item.PromocoesConsiderada;
                            itemPedido.PromocoesElegiveis = item.PromocoesElegiveis;
                            itemPedido.PromocoesAlertasPromocao = item.PromocoesAlertasPromocao;

                                itemPedido.Item = item.Item;

                        };
                     });
                     
                    }

                    // Drops the items flagged IsRemove, then clears the flag and ItensWarning on
                    // the ones that remain.
                    pedido.Itens = pedido.Itens.Where(row => row.IsRemove == false).ToList();
                   
                    pedido.Itens.ForEach(a =>
                    {
                        a.IsRemove = false;
                        a.ItensWarning = null;
                    });
                   
                }

              }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            // The reply is the anonymous { retornoMotor } object; after an exception raised before
            // the engine answered, it holds default(RetornoMotor).
            return Json(new { retornoMotor },JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Success carries the boolean the engine returns. Any exception, including one wrapped by
        /// .Result, sets it false with the generic message.
        /// </summary>
        [HttpPost]
        public ActionResult Sync()
        {
            JsonResponse response = new JsonResponse();

            try
            {
                using (var ws = new Galgo.WebService.Cliente(true, Sys.Medias.Core.GalgoUrl))
                {
                    response.Success = ws.SincronizarPromocoes(Sys.TokenKey).Result;
                }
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
