/*
 * Stand-in for the outside promotion engine (see MotorPromocaoServer): listens on 127.0.0.1 at the
 * port of App.config (Port) with the promotions of the file it names (Promocoes).
 */
using System;
using System.Configuration;
using System.Threading;

namespace jalriren.stubs.motorpromocao
{
    static class Program
    {
        static void Main()
        {
            var porta = int.Parse(ConfigurationManager.AppSettings["Port"]);
            using (var server = new MotorPromocaoServer(porta, ConfigurationManager.AppSettings["Promocoes"]))
            {
                server.Start();
                Console.WriteLine($"Promotion engine stand-in on http://127.0.0.1:{porta}/");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
