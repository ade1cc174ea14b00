/*
 * The signed-in session as the goods-in screens read it: the seller and the store from the claims that
 * sign-in sets (SecurityController.SignIn) or the session, and the rest from the store config.
 */
using System.Linq;
using System.Security.Claims;
using System.Web;

namespace jalriren.app.Helpers
{
    public static class Sessao
    {
        public class DadosUsuario
        {
            /// <summary>Names the signed-in seller to the services the screens call (the seller's code).</summary>
            public string Token { get; set; }
            /// <summary>State (UF) of the store.</summary>
            public string UFCodigo { get; set; }
        }

        public class DadosLoja
        {
            public string CodigoFilial { get; set; }
        }

        static string Claim(string tipo)
        {
            var identity = HttpContext.Current?.User?.Identity as ClaimsIdentity;
            return identity?.Claims.Where(c => c.Type == tipo).Select(c => c.Value).FirstOrDefault();
        }

        public static DadosUsuario Usuario
        {
            get
            {
                var config = jalriren.biz.Config.Get();
                return new DadosUsuario
                {
                    Token = Claim(ClaimTypes.SerialNumber) ?? config.Vendedor?.Codigo,
                    UFCodigo = config.Filial?.Endereco?.Estado?.Sigla
                };
            }
        }

        public static DadosLoja DadosEmpresa
        {
            get
            {
                var config = jalriren.biz.Config.Get();
                return new DadosLoja
                {
                    CodigoFilial = Claim("Filial") ?? HttpContext.Current?.Session?["Filial"] as string ?? config.Filial?.Codigo
                };
            }
        }

        /// <summary>The store's tax regime (CRT).</summary>
        public static jalriren.entities.MigrateCRT CRT
        {
            get { return jalriren.biz.Config.Get().Migrate.CRT; }
        }
    }
}
