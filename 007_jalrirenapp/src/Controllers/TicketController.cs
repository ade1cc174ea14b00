/*
 * Exposes sales as authenticated POST endpoints that return JSON. Each action forwards its bound
 * parameters to VendaService.Default, or to Cancelar.CancelarPedido for TEF cancel confirmation,
 * and serializes the result unchanged. GetAll and Count take the same filters, and GetAll adds
 * sort, skip and take, so a client can fetch one page and the matching total. GetChartItensbyGroup
 * alone has its own logic: it reloads each posted sale and builds chart data from its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.app.Extensions;

namespace jalriren.app.Controllers
{    
    [Authorize()]
    public class TicketController : Controller
    {
        public ActionResult Detail()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Get(string id, DateTime emissao)
        {
            var result = VendaService.Default.Single(id, emissao);

            return Json(result);
        }

        [HttpPost]
        public ActionResult GetChartItensbyGroup(List<Venda> vendas)
        {
            // Stays empty when vendas is null or empty, so the chart then has no groups and a
            // total of 0.
            var itens = new List<ItemVenda>();
            if(vendas != null && vendas.Count > 0)
            {
                vendas.
                ForEach(x =>
                {
                    // Only Ticket and Emissao of each posted sale are used. The sale is reloaded
                    // and its items sorted by Total descending, so the list is a chain of per-sale
                    // sorted runs rather than one global order.
                    var aux = VendaService.Default.Single(x.Ticket, x.Emissao)
                     .Itens.OrderByDescending(n => n.Total)
                     .ToList();
                    itens.AddRange(aux);
                });

                
            }
                      
            // Take(15) applies to that chained list before grouping. With two sales of 10 items
            // each, all 10 items of the first sale and the top 5 of the second are kept. Each
            // group counts items per product name, not their Quantidade.
            var results = itens.Take(15)
                     .GroupBy(v => v.Produto.Nome, item => item, (codigo, _itens) => new { label = codigo, data = _itens.Count() });

            if (results == null)
                return Json(null, JsonRequestBehavior.AllowGet);

            // The where clause rebuilds the label list for every item. It keeps the items whose
            // product name is not among the charted labels and sums Quantidade per remaining
            // product.
            var myqueryAux = from item in itens
                        where
                            !results.Select(i => i.label).ToList().Contains(item.Produto.Nome)
                        group item by item.Produto.Nome into g
                        select new { desc = g.Key, result = g.Sum(t => t.Quantidade) };

            // total adds up those per-product quantities, or is 0 when no item falls outside the
            // charted products.
            var result = new
            {
                results = results,
                total = myqueryAux.Count() > 0 ? myqueryAux.Sum(n => n.result) : 0
            };

            return Json(result);

        }


        [HttpPost]
        public ActionResult GetAll(string chaves, string cpf, StatusVenda? status, DateTime? emissaoDe,DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string periodo, string terminal,string codigoVendedor, string sortexpression, int skip, int take, decimal? acrescimo)
        {

            var result = VendaService.Default.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, periodo, terminal,codigoVendedor, sortexpression, skip, take, acrescimo);

            return Json(result);
        }

        [HttpPost]
        public ActionResult Count(string chaves, string cpf, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string periodo, string terminal, string codigoVendedor)
        {
            var result = VendaService.Default.Count(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, periodo, terminal, codigoVendedor);

            return Json(result);
        }
        [HttpPost]
        public ActionResult SaveVendors(Venda venda)
        {
            var result = VendaService.Default.SaveVendors(venda);
            
            return Json(result);
            
        }
        [HttpPost]
        public ActionResult InsertTEFCancel(string id, string idTef)
        {
           var result = VendaService.Default.InsertTEFCancel(id, idTef);

            return Json(result);
            
        }
        [HttpPost]
        public ActionResult GetStatusTEFCancel(string id)
        {
            var result = VendaService.Default.GetStatusTEFCancel(id);

            return Json(result);

        }
        [HttpPost]
        public ActionResult ConfirmaCancelamentoTEF(string id, string pedido, string emissao)
        {
            var result = Cancelar.CancelarPedido(id, pedido, emissao);
            return Json(result);

        }
        [HttpPost]
        public ActionResult CancelarTicket(string ticket,DateTime emissao, string motivo)
        {
            var result = VendaService.Default.CancelarTicket(ticket, emissao, motivo);
            return Json(result);

        }
        
        
    }
}
