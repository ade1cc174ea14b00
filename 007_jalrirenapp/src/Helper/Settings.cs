/*
 * Static application settings for app update flags, mail server credentials and the payment proxy,
 * grouped in nested classes.
 */
using System;

namespace jalriren.app.Helper
{
    public static class Settings
    {
        public static class Aplicativo
        {
            /// <summary>
            /// Both Aplicativo flags are constants that always read true.
            /// </summary>
            public static bool UpdataAutomatico
            {
                get
                {
                    return true;
                }
            }

            public static bool Nativo
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// SMTP values are settable static properties shared process-wide; they start from the
        /// appSettings SMTP.Host, SMTP.Port (25 when absent), SMTP.User, SMTP.Pass and SMTP.EnableSsl.
        /// </summary>
        public static class SMTP
        {
            public static string Host { get; set; } = System.Configuration.ConfigurationManager.AppSettings["SMTP.Host"];
            public static int Port { get; set; } = System.Configuration.ConfigurationManager.AppSettings["SMTP.Port"].ToInt32(25);
            public static string User { get; set; } = System.Configuration.ConfigurationManager.AppSettings["SMTP.User"];
            public static string Pass { get; set; } = System.Configuration.ConfigurationManager.AppSettings["SMTP.Pass"];
            public static bool EnableSsl { get; set; } = System.Configuration.ConfigurationManager.AppSettings["SMTP.EnableSsl"].ToBoolean();
        }

        public static class SHIPAY
        {
            public static string PROXYSHIPAY { get { return null; } }
        }
    }
}
