/*
 * Handles purchase requests for signed-in users: Index renders the view named after the action,
 * and the POST look-ups for one purchase, filtered pages, counts, pending items and pending
 * suppliers answer JSON read through the store's data layer (ICompra).
 */
using System;
using System.Web;
using System.Web.Mvc;
using jalriren.biz.Interfaces;
using jalriren.entities;
using jalriren.services.core.Security;
using Newtonsoft.Json;

namespace jalriren.app.Controllers
{
    /// <summary>
    /// Applies to every action below; none opts out with AllowAnonymous, so unauthenticated calls
    /// are refused.
    /// </summary>
    [Authorize]
    public class CompraController : Controller
    {
        // GET: /Compra/
        public ActionResult Index()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Get(string numero)
        {
            var result = jalriren.biz.Interface.CreateCompra().Get(numero);

            return Json(result);
        }

        [HttpPost]
        public ActionResult GetAll(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte,decimal? valorTotalDe,decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            var result = jalriren.biz.Interface.CreateCompra().GetAll(chaves, numero, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);

            return Json(result);
        }

        /// <summary>
        /// Takes the same filters as GetAll, without the sort expression and the skip and take
        /// paging values.
        /// </summary>
        [HttpPost]
        public ActionResult Count(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            var result = jalriren.biz.Interface.CreateCompra().Count(chaves, numero, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);

            return Json(result);
        }


        [HttpPost]
        public ActionResult GetAllPendente(string codigoTerceiro, string numero)
        {
            var result = jalriren.biz.Interface.CreateCompra().GetAllPendente(codigoTerceiro, numero);

            return Json(result);
        }


        [HttpPost]
        public ActionResult GetAllFornecedorPendente()
        {
            var result = jalriren.biz.Interface.CreateCompra().GetAllFornecedorPendente();

            return Json(result);
        }


    }
}
