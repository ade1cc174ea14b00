/*
 * Rotas da Web API: as de atributo ([RoutePrefix("Tef")], [RoutePrefix("Pedido")]) e a padrão api/{controller}/{id}.
 */
using System.Web.Http;

namespace jalriren.webapi
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            config.MapHttpAttributeRoutes();

            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{id}",
                defaults: new { id = RouteParameter.Optional }
            );
        }
    }
}
