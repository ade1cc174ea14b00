/*
 * Static business-layer facade for terminals and their printer settings, where every method
 * creates a new ITerminal through Interface.CreateTerminal() and forwards its arguments to the
 * method of the same name. No state is kept between calls, so the methods can be called in any
 * order. Results come straight from the data layer without further checks.
 */
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;
using System.Web;

namespace jalriren.biz
{
    public static class Terminal
    {
        /// <summary>
        /// Looks up a single terminal by its code; what comes back for an unknown code is up to the
        /// data layer.
        /// </summary>
        public static jalriren.entities.Terminal Get(string codigo)
        {
            ITerminal data = Interface.CreateTerminal();
            jalriren.entities.Terminal terminal = data.Get(codigo);
            return terminal;
        }

        /// <summary>
        /// Overload that passes the NFeDevolucao object whole and lets the data layer decide which
        /// of its values select the terminal.
        /// </summary>
        public static jalriren.entities.Terminal Get(jalriren.entities.NFeDevolucao troca)
        {
            ITerminal data = Interface.CreateTerminal();
            jalriren.entities.Terminal terminal = data.Get(troca);
            return terminal;
        }

        public static List<jalriren.entities.Terminal> GetAll()
        {
            ITerminal data = Interface.CreateTerminal();
            List<jalriren.entities.Terminal> lstTerminais = data.GetAll();
            return lstTerminais;
        }

        public static List<jalriren.entities.Terminal> GetAll(string codigo, string ip)
        {
            ITerminal data = Interface.CreateTerminal();
            List<jalriren.entities.Terminal> lstTerminais = data.GetAll(codigo, ip);
            return lstTerminais;
        }

        /// <summary>
        /// Paged variant of the filtered search; it forwards null as the third argument, between ip
        /// and skip, so only codigo, ip, skip and take come from the caller.
        /// </summary>
        public static List<jalriren.entities.Terminal> GetAll(string codigo, string ip, int skip, int take)
        {
            ITerminal data = Interface.CreateTerminal();
            List<jalriren.entities.Terminal> lstTerminais = data.GetAll(codigo, ip, null, skip, take);
            return lstTerminais;
        }

        public static void SaveConfigTerminal(string terminal, string descricao, string identificador)
        {
            // Reads the "Terminal" cookie through HttpContext.Current, so this method needs an
            // active HTTP request; outside one HttpContext.Current is null and this line throws.
            HttpCookie cookie = HttpContext.Current.Request.Cookies["Terminal"];
            System.IO.File.WriteAllText("c:\\temp\\cookieTerminal.txt", (cookie == null).ToString());

            if (cookie != null)
            {
                System.IO.File.WriteAllText("c:\\temp\\cookieTerminal1.txt", cookie.Value);
            }

            ITerminal data = Interface.CreateTerminal();
            data.SaveConfigTerminal(terminal, descricao, identificador);
        }

        public static jalriren.entities.Terminal Save(jalriren.entities.Terminal terminal)
        {
            ITerminal data = Interface.CreateTerminal();
            // The instance the data layer returns replaces the caller's reference, so callers
            // should use the returned object rather than the one they passed in.
            terminal = data.Save(terminal);
            return terminal;
        }

        public static void SaveTerminalImpressora(jalriren.entities.TerminalImpressora terminalImpressora)
        {
            ITerminal data = Interface.CreateTerminal();
            data.SaveTerminalImpressora(terminalImpressora);
        }

        /// <summary>
        /// Printer settings are looked up per terminal and application pair.
        /// </summary>
        public static jalriren.entities.TerminalImpressora GetTerminalImpressora(string terminal, string aplicacao)
        {
            ITerminal data = Interface.CreateTerminal();
            return data.GetTerminalImpressora(terminal, aplicacao);
        }

        public static string GetCodigoImpressora(string codigoTerminal)
        {
            ITerminal data = Interface.CreateTerminal();
            return data.GetCodigoImpressora(codigoTerminal);
        }

        public static string GetNomeImpressora(string codigoTerminal)
        {
            ITerminal data = Interface.CreateTerminal();
            return data.GetNomeImpressora(codigoTerminal);
        }

        /// <summary>
        /// Forwards the code unchanged; how this differs from Get is decided entirely in the data
        /// layer.
        /// </summary>
        public static jalriren.entities.Terminal GetCurrent(string codigoTerminal)
        {
            ITerminal data = Interface.CreateTerminal();
            jalriren.entities.Terminal terminal = data.GetCurrent(codigoTerminal);
            return terminal;
        }
    }

}
