/*
 * Rotas do MVC: Omni e OmniFiliais por {controller}/{action}/{id}.
 */
using System.Web.Mvc;
using System.Web.Routing;

namespace jalriren.webapi
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
            // Requests for .axd resources go to their own handlers and never reach MVC.
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

            routes.MapMvcAttributeRoutes();

            // This route is registered after the attribute routes, so those match first. A missing
            // action means Index, so /Omni runs Omni.Index.
            routes.MapRoute(
                name: "Default",
                url: "{controller}/{action}/{id}",
                defaults: new { action = "Index", id = UrlParameter.Optional }
            );
        }
    }
}
