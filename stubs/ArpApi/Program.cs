/*
 * Stand-in for the back-office REST host (ArpApi): listens at the address of App.config (Porta) until
 * it is stopped. See ArpApiServer.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading;

namespace jalriren.stubs.arpapi
{
    static class Program
    {
        static void Main()
        {
            var settings = ConfigurationManager.AppSettings;
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            var server = new ArpApiServer("http://127.0.0.1:" + settings["Porta"] + "/",
                ConfigurationManager.ConnectionStrings["DefaultConnection"].ConnectionString.Replace("|DataDirectory|", Path.GetFullPath(Path.Combine(baseDir, settings["PastaBanco"])) + Path.DirectorySeparatorChar),
                Path.GetFullPath(Path.Combine(baseDir, settings["PastaNFe"])));
            server.Start();
            Console.WriteLine("ArpApi stand-in on port " + settings["Porta"]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
