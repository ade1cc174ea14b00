/*
 * OWIN startup of the web app: the application cookie that SecurityController.SignIn issues
 * (DefaultAuthenticationTypes.ApplicationCookie); anonymous requests to [Authorize] actions go to
 * the login page Security/Login.
 */
using Microsoft.AspNet.Identity;
using Microsoft.Owin;
using Microsoft.Owin.Security.Cookies;
using Owin;

[assembly: OwinStartup(typeof(jalriren.app.Config.StartupConfig))]

namespace jalriren.app.Config
{
    public class StartupConfig
    {
        public void ConfigureAuthentication(IAppBuilder app)
        {
            app.UseCookieAuthentication(new CookieAuthenticationOptions
            {
                AuthenticationType = DefaultAuthenticationTypes.ApplicationCookie,
                LoginPath = new PathString("/Security/Login")
            });
        }
        public void Configuration(IAppBuilder app)
        {
            ConfigureAuthentication(app);
        }
    }
}
