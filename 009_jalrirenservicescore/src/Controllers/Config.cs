/*
 * Prepares a process that has no HTTP session to use the business layer. StartContext installs a
 * fake HttpContext, then starts a business session from the parsed connection string, the Nativo
 * app setting and the machine name. Get returns the business Config.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Web;
using jalriren.entities;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.Controllers {
    public static class Config {
        public static void StartContext() {
            var session = HttpContext.Current?.Session;
            // Skipped whenever a session already exists.
            if (null == session) {
                try {
                    if (string.IsNullOrWhiteSpace(Settings.ConnectionString)) {
                        throw new ApplicationException("Não foi possível encontrar a string de conexão para DefaultConnection.");
                    }
                    HttpContext.Current = Helper.FakeHttpContext();
                    var connectionBuilder = new SqlConnectionStringBuilder(Settings.ConnectionString);
                    var nativo = ConfigurationManager.AppSettings["Nativo"].ToBoolean();
                    biz.Session.Start(HttpContext.Current, nativo, Environment.MachineName, connectionBuilder.DataSource, connectionBuilder.InitialCatalog, connectionBuilder.UserID, connectionBuilder.Password);
                }
                catch (Exception ex) {
                    // A failed start clears the fake context so later calls do not run against it.
                    HttpContext.Current = null;
                    throw ex;
                }
            }
        }

        public static jalriren.entities.Config Get() {
            return jalriren.biz.Config.Get();
        }

    }
}
