/*
 * Static entry point that receives the route collection for registering routes.
 */
using System.Web;
using System.Web.Routing;

namespace jalriren.app
{
    public class RouteConfig
    {
        public static void RegisterRoutes(RouteCollection routes)
        {
        }
    }
}
