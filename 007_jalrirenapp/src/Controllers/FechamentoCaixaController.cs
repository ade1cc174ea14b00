/*
 * Shows the cash-closing screen and serves the open cash register through caixaBe. Get returns the
 * active register, or a failure when none is open. Save passes the posted register to
 * SaveTotalCaixa and sends that result as the response.
 */
using System.Web.Optimization;
using System.Web.Security;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using jalriren.entities;
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    public class FechamentoCaixaController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

        
        [HttpPost]
        public ActionResult Get() {
            var cb = new caixaBe();

            var caixa = cb.GetCaixaAtivo();

            if (caixa == null)
                return this.Direct(DirectResponseHelper.Response(null, false, "Caixa ainda não foi aberto!"));

            return this.Direct(DirectResponseHelper.Response(new { caixa = caixa, isValid = true }));
        }

        [HttpPost]
        public ActionResult Save(jalriren.entities.Caixa caixa)
        {
            var cb = new caixaBe();
            return this.Direct(cb.SaveTotalCaixa(caixa));
        }
    }
}
