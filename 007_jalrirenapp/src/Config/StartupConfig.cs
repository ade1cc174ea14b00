/*
 * Declares two OWIN startup hooks that take the app builder and register nothing.
 */
using Microsoft.Owin;
using Owin;

namespace jalriren.app.Config
{
    public class StartupConfig
    {
        public void ConfigureAuthentication(IAppBuilder app)
        {
        }
        public void Configuration(IAppBuilder app)
        {
        }
    }
}
