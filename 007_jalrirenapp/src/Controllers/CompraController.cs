/*
 * Handles purchase requests for signed-in users: Index renders the view named after the action,
 * while the POST look-ups for one purchase, filtered pages, counts, pending items and pending
 * suppliers all return null, which MVC turns into an empty response.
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
            return null;
        }

        [HttpPost]
        public ActionResult GetAll(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte,decimal? valorTotalDe,decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            return null;
        }

        /// <summary>
        /// Takes the same filters as GetAll, without the sort expression and the skip and take
        /// paging values.
        /// </summary>
        [HttpPost]
        public ActionResult Count(string chaves, string numero, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            return null;
        }


        [HttpPost]
        public ActionResult GetAllPendente(string codigoTerceiro, string numero)
        {
            return null;
        }


        [HttpPost]
        public ActionResult GetAllFornecedorPendente()
        {
            return null;
        }


    }
}
