/*
 * The signed-in user of the dashboard: the seller (claim SerialNumber set at sign-in), the terminal
 * of the store config that the data layer's Manager keeps in the session, and whether the store
 * shows each terminal only its own sales (TerminalVenda: "Terminal") or each operator only his
 * (VendedorVenda: "Operador").
 */
using System.Linq;
using System.Security.Claims;
using System.Web;
using jalriren.data;

namespace jalriren.app
{
    public static class CurrentUser
    {
        static IConfig Config => biz.Interface.CreateManager().Config;

        public static string UserId =>
            (HttpContext.Current?.User?.Identity as ClaimsIdentity)?.Claims.Where(c => c.Type == ClaimTypes.SerialNumber).Select(c => c.Value).FirstOrDefault()
            ?? HttpContext.Current?.User?.Identity?.Name;

        public static string CodigoTerminal => Config?.Terminal;

        public static string UserType => Config.TerminalVenda ? "Terminal" : Config.VendedorVenda ? "Operador" : "";
    }
}
