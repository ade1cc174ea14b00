/*
 * Renders the reception page for authenticated users; Index is virtual, so a derived controller
 * can replace it.
 */
using System;
using jalriren.entities;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using jalriren.services.core;

using System.Net.Mail;
using System.Xml.Serialization;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Security;

namespace jalriren.app.Controllers {
    [Authorize]
    public class recepcaoController : Controller {

        #region Navegation
        
        public virtual ActionResult Index() {
            return View();
        }    

        #endregion
    }
}
