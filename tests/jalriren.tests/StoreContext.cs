using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Web;
using System.Web.SessionState;

// The store session is process-wide (AppSettings, DataDirectory, HttpContext.Current): one test at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace jalriren.tests
{
    /// <summary>
    /// A store session as the web app opens one: AppSettings Nativo picks the data layer, a new
    /// stand-in database is made from that layer's schema, and biz.Session.Start connects to it.
    /// </summary>
    public static class StoreContext
    {
        public static HttpContext Open(bool nativo)
        {
            SetAppSetting("Nativo", nativo ? "true" : "false");
            var dir = Path.Combine(Path.GetTempPath(), "jalriren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schemas", nativo ? "nativedata.sql" : "libvloja.sql"), Path.Combine(dir, "schema.sql"));
            AppDomain.CurrentDomain.SetData("DataDirectory", dir);

            // Mono hands the configuration to System.Web's web.config reader once a context is made;
            // outside a web host that reader fails, so the test's own App.config is put back.
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic);
            var clientConfig = configSystem.GetValue(null);
            var context = new HttpContext(new HttpRequest("", "http://127.0.0.1/", ""), new HttpResponse(new StringWriter()));
            SessionStateUtility.AddHttpSessionStateToContext(context, new HttpSessionStateContainer("test", new SessionStateItemCollection(),
                new HttpStaticObjectsCollection(), 20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false));
            HttpContext.Current = context;
            configSystem.SetValue(null, clientConfig);
            jalriren.biz.Session.Start(context, nativo, "TESTE", "", "", "", "");
            return context;
        }

        /// <summary>Changes a key of the test's App.config as the host's own config would have it.</summary>
        public static void SetAppSetting(string key, string value)
        {
            // The first read loads the configuration file, so that the change below is not lost.
            var loaded = ConfigurationManager.AppSettings;
            var configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var field = configSystem.GetType().GetField("cfg", BindingFlags.Instance | BindingFlags.NonPublic);
            var configuration = (System.Configuration.Configuration)(field != null ? field.GetValue(configSystem) : null);
            if (configuration != null && configuration.AppSettings.Settings[key] == null)
                configuration.AppSettings.Settings.Add(key, value);
            else if (configuration != null)
                configuration.AppSettings.Settings[key].Value = value;
            else
            {
                NameValueCollection settings = ConfigurationManager.AppSettings;
                typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
                settings[key] = value;
            }
        }
    }
}
