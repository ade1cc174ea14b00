/*
 * Settings of the promotion engine that the Galgo SDK calls (MotorPromocaoController): its URL
 * (web.config Galgo.Url) and the store's token with it (web.config Galgo.TokenKey).
 */
using System.Configuration;

namespace jalriren.app
{
    public static class Sys
    {
        public static string TokenKey => ConfigurationManager.AppSettings["Galgo.TokenKey"];

        public static class Medias
        {
            public static class Core
            {
                public static string GalgoUrl => ConfigurationManager.AppSettings["Galgo.Url"];
            }
        }
    }
}
