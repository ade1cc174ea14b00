/*
 * Serves the authenticated transit screen. Index returns its view, and each POST action passes its
 * parameters straight to TransitoService.Default and returns the result as JSON. Get loads a
 * single read-only record by codigo, and GetTransferencias returns the transfers for a codigo.
 * GetAll and Count share the same filter parameters, and GetAll adds sortExpression, skip and
 * take, so the two can be paired to page through results with a total. GetAllPendente takes no
 * input.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.app.Extensions;

namespace jalriren.app.Controllers
{
    [Authorize()]
    public class TransitoController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
        [HttpPost]
        public ActionResult Get(string codigo)
        {
            var result = TransitoService.Default.GetReadOnlyByCodigo(codigo);
                

            return Json(result);
        }

        [HttpPost]
        public ActionResult GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var result = TransitoService.Default.GetAll(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);

            return Json(result);
        }

        [HttpPost]
        public ActionResult GetTransferencias(string codigo)
        {
            var result = TransitoService.Default.GetTransferencias(codigo);

            return Json(result);
        }

        [HttpPost]
        public ActionResult Count(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var result = TransitoService.Default.Count(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            return Json(result);
        }

        [HttpPost]
        public ActionResult GetAllPendente()
        {
            var result = TransitoService.Default.GetAllPendente();

            return Json(result);
        }




    }
}
