/*
 * Static application settings for app update flags, mail server credentials and the payment proxy,
 * grouped in nested classes.
 */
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
        /// SMTP values are settable static properties shared process-wide; Port stays 0 and
        /// EnableSsl false until assigned.
        /// </summary>
        public static class SMTP
        {
            public static string Host { get; set; }
            public static int Port { get; set; }
            public static string User { get; set; }
            public static string Pass { get; set; }
            public static bool EnableSsl { get; set; }
        }

        public static class SHIPAY
        {
            public static string PROXYSHIPAY { get { return null; } }
        }
    }
}
