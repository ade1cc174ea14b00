/*
 * The start page of the signed-in app (the screens that a licence type closes send the user here).
 */
using System.Web.Mvc;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class PrincipalController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }
    }
}
