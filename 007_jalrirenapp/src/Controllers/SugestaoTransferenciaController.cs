/*
 * Serves transfer-suggestion (sugestão de transferência) listing, counting and pending grouping as
 * JSON through SugestaoTransferenciaBiz. Filters are put into a ContextItem, turned into SQL by
 * GetSql_GetAll or GetSql_Count, and then run by GetAll or Count with a sort column and direction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.biz;
using jalriren.biz.support;
using jalriren.entities.support;
using jalriren.app.Misc;
using jalriren.biz.Library;
using static jalriren.app.Misc.AutoComplete;
using jalriren.services.core;

namespace jalriren.app.Controllers
{
    public class SugestaoTransferenciaController : Controller
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ActionResult Index()
        {
            return View();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Get(string codigo)
        {
            var biz = new SugestaoTransferenciaBiz();
            return Json(biz.Get(codigo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetAll(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte, int skip, int take)
        {
            var biz = new SugestaoTransferenciaBiz();

            ContextItem context = new ContextItem();
            context.Values.Add("Chaves", chaves);
            // Status is fixed to "T" in both GetAll and Count, so the count matches the listed
            // rows; only GetAll adds Skip and Take.
            context.Values.Add("Status", "T");
            context.Values.Add("Codigo", codigo);
            context.Values.Add("FilialDestino", filialDestino);
            context.Values.Add("EmissaoDe", emissaoDe);
            context.Values.Add("EmissaoAte", emissaoAte);
            context.Values.Add("Skip", skip);
            context.Values.Add("Take", take);

            return Json(biz.GetAll(new SugestaoTransferenciaBiz().GetSql_GetAll(context), "emissao", "desc"));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Count(string chaves, string codigo, string filialDestino, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var biz = new SugestaoTransferenciaBiz();

            ContextItem context = new ContextItem();
            context.Values.Add("Chaves", chaves);
            context.Values.Add("Status", "T");
            context.Values.Add("Codigo", codigo);
            context.Values.Add("FilialDestino", filialDestino);
            context.Values.Add("EmissaoDe", emissaoDe);
            context.Values.Add("EmissaoAte", emissaoAte);

            return Json(new { iFilteredRecords = biz.Count(new SugestaoTransferenciaBiz().GetSql_Count(context)) });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetAllPendente()
        {
            var biz = new SugestaoTransferenciaBiz();
            // An empty context applies no filters, and results are sorted by "pri.codigo"
            // descending.
            var lista = biz.GetAll(new SugestaoTransferenciaBiz().GetSql_GetAll(new ContextItem()), "pri.codigo", "desc");

            List<ItemSugestaoTransferencia> listaSugestaoTransferencia = new List<ItemSugestaoTransferencia>();
            foreach (var l in lista)
            {
                foreach (var f in l.Itens)
                {
                    // Only items with a positive quantity count as pending.
                    if (f.Quantidade > 0)
                    {
                        listaSugestaoTransferencia.Add(f);
                    }
                }
            }

            // Groups by suggestion code and destination filial code. Two items of suggestion A for
            // filial X and one for filial Y give two groups, each with the first item's suggestion
            // and filial and its items under ids.
            var retorno = listaSugestaoTransferencia.GroupBy(l => new { sugestao = l.SugestaoTransferencia.Codigo, vendedor = l.FilialDestino.Codigo }).Select(l => new
            {
                sugestao = l.FirstOrDefault().SugestaoTransferencia,
                vendedor = l.FirstOrDefault().FilialDestino,
                ids = l.ToList()
            });

            return Json(retorno);
        }
    }
}
