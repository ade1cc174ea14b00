/*
 * The app's own settings: P and RootApp are the web app's root folder (goconfig.json,
 * jalriren.config), Get/Save read and write appSettings of web.config (IsLicence, key),
 * GetConfigString gives the config JSON kept in jalriren.config and hashMD5 its MD5 hash.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Web.Configuration;
using System.Web.Hosting;

namespace jalriren.app.App_Start
{
    public static class ConfigurationManager
    {
        /// <summary>Root folder of the web app, ending with a separator.</summary>
        public static string P
        {
            get
            {
                var raiz = HostingEnvironment.ApplicationPhysicalPath ?? AppDomain.CurrentDomain.BaseDirectory;
                return raiz.EndsWith(Path.DirectorySeparatorChar.ToString()) ? raiz : raiz + Path.DirectorySeparatorChar;
            }
        }

        public static string RootApp
        {
            get { return P; }
        }

        public static string Get(string key)
        {
            return WebConfigurationManager.AppSettings[key];
        }

        public static void Save(string key, string value)
        {
            var config = WebConfigurationManager.OpenWebConfiguration("~");
            var chave = config.AppSettings.Settings.AllKeys.FirstOrDefault(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            if (chave == null)
                config.AppSettings.Settings.Add(key, value);
            else
                config.AppSettings.Settings[chave].Value = value;
            config.Save();
        }

        /// <summary>
        /// The config JSON of the store kept in jalriren.config (null when there is none).
        /// </summary>
        public static string GetConfigString(string login)
        {
            var arquivo = RootApp + "jalriren.config";
            return File.Exists(arquivo) ? File.ReadAllText(arquivo) : null;
        }

        public static string hashMD5(string texto)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(texto ?? string.Empty));
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }
    }
}
