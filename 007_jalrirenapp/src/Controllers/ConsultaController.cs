/*
 * Renders the query page view for signed-in users; the class holds no other action.
 */
using System;
using System.Web;
using System.Web.Mvc;
using jalriren.services.core.Security;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class ConsultaController : Controller
    {
        // GET: /Consulta/
        public ActionResult Index()
        {
            return View();
        }

    }
}
