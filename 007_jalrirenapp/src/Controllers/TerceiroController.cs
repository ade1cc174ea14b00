/*
 * Authorized JSON lookups of third parties (terceiros) through TerceiroBiz: by code, by CNPJ, and
 * a paged lookup in which chaves, skip and take go into SQL built by getSql_LookUp and run by
 * GetAll.
 */
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;
using System.Web;
using System.Web.Mvc;
using jalriren.entities;
using jalriren.biz;
using jalriren.biz.support;
using jalriren.entities.support;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class TerceiroController : Controller
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult Get(string codigo)
        {
            var biz = new TerceiroBiz();
            return Json(biz.Get(codigo));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetByCNPJ(string cnpj)
        {
            var biz = new TerceiroBiz();
            return Json(biz.GetByCNPJ(cnpj));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [HttpPost]
        public ActionResult GetLookup(string chaves, int skip, int take)
        {
            var biz = new TerceiroBiz();
            // skip and take are passed through unchanged to the SQL builder, unlike Saida's
            // GetAll, which converts them to a page number.
            return Json(biz.GetAll(new TerceiroBiz().getSql_LookUp(chaves, skip, take)));
        }


    }
}
