/*
 * Extensions of the sign-in: Exception.Id() (the id logged with an exception), HttpContextBase
 * SignOut (drops the application cookie) and Controller.LicenceUpdate (asks the licence server
 * for the store's licence file when the app is licensed: IsLicence = 1).
 */
using System;
using System.Web;
using System.Web.Mvc;
using Microsoft.AspNet.Identity;
using jalriren.comm.o2;

namespace jalriren.app.App_Start
{
    public static class SecurityExtensions
    {
        private const string ChaveId = "jalriren.Id";

        public static string Id(this Exception ex)
        {
            if (!ex.Data.Contains(ChaveId))
                ex.Data[ChaveId] = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();
            return ex.Data[ChaveId] as string;
        }

        public static void SignOut(this HttpContextBase context)
        {
            context.GetOwinContext().Authentication.SignOut(DefaultAuthenticationTypes.ApplicationCookie);
        }

        public static bool LicenceUpdate(this Controller controller)
        {
            if (ConfigurationManager.Get("IsLicence") != "1")
                return false;

            var hashCurrent = controller.User?.Identity?.IsAuthenticated == true && !string.IsNullOrEmpty(controller.User.Identity.Name)
                ? controller.User.Identity.Name
                : controller.Session?["Filial"] as string;

            return new Atualizacao().AttemptUpdateFile(hashCurrent);
        }
    }
}
