namespace jalriren.biz.Properties
{
    /// <summary>
    /// The settings the generated web service clients of jalriren.biz read: the address of each
    /// service, from appSettings of the program's configuration file (see jalriren.biz.Settings).
    /// </summary>
    internal sealed class Settings
    {
        private static readonly Settings defaultInstance = new Settings();

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>The e-commerce admin web service (VtexWS.Service): appSettings "VtexWS.Service".</summary>
        public string jalriren_biz_VtexWS_Service
        {
            get { return jalriren.biz.Settings.GetAppSetting("VtexWS.Service"); }
        }
    }
}
