/*
 * Início da API: rotas da Web API (atributos) e do MVC, e a sessão com a conexão do banco que o
 * jalriren.biz lê de HttpContext.Current.Session.
 */
using System;
using System.Configuration;
using System.Data.Common;
using System.Web;
using System.Web.Http;
using System.Web.Http.WebHost;
using System.Web.Routing;
using System.Web.SessionState;

namespace jalriren.webapi
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
        }

        // A Web API não usa sessão por padrão; o biz guarda a conexão em Session["Connection"].
        protected void Application_PostMapRequestHandler()
        {
            if (Context.Handler != null && Context.Handler.GetType() == typeof(HttpControllerHandler))
                Context.Handler = new SessionControllerHandler(Context.Request.RequestContext.RouteData);
        }

        protected void Session_Start()
        {
            // DbConnectionStringBuilder: a string de conexão do substituto pode ter outras chaves além das do SQL Server.
            var connectionBuilder = new DbConnectionStringBuilder { ConnectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString };
            var nativo = ConfigurationManager.AppSettings["Nativo"].ToBoolean();

            biz.Session.Start(HttpContext.Current, nativo, Environment.MachineName, Valor(connectionBuilder, "Data Source"), Valor(connectionBuilder, "Initial Catalog"), Valor(connectionBuilder, "User ID"), Valor(connectionBuilder, "Password"));
        }

        private static string Valor(DbConnectionStringBuilder builder, string chave)
        {
            return builder.TryGetValue(chave, out var valor) ? valor?.ToString() : null;
        }
    }

    /// <summary>
    /// Handler da Web API com sessão (IRequiresSessionState).
    /// </summary>
    public class SessionControllerHandler : HttpControllerHandler, IRequiresSessionState
    {
        public SessionControllerHandler(RouteData routeData) : base(routeData)
        {
        }
    }
}
