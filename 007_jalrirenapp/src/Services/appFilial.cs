/*
 * The signed-in store as the app sees it (login screen, identity claims, goconfig.json): store
 * code and name, the client (company) it belongs to, the seller who signed in, its till, its head
 * office and the app's config strings. salvarLicenca writes the licence into the database
 * parameters (IManager.SaveLicenca, parameter PDV.Licenca).
 */
namespace jalriren.biz.support
{
    public class appFilial
    {
        public string codigo { get; set; }
        public string nome { get; set; }
        public string hashResetAcesso { get; set; }
        public appCliente cliente { get; set; } = new appCliente();
        public appVendedor vendedor { get; set; } = new appVendedor();
        public appCaixa caixa { get; set; } = new appCaixa();
        public appMatriz matriz { get; set; } = new appMatriz();
        public appConfig config { get; set; } = new appConfig();

        public void salvarLicenca(string licenca)
        {
            jalriren.biz.Interface.CreateManager().SaveLicenca(licenca);
        }
    }

    public class appCliente
    {
        public string codigo { get; set; }
        public string nome { get; set; }
    }

    public class appVendedor
    {
        public string codigo { get; set; }
        public string nome { get; set; }
    }

    public class appCaixa
    {
        public int numero { get; set; }
    }

    public class appMatriz
    {
        public string nome { get; set; }
    }

    public class appConfig
    {
        /// <summary>The app's config JSON (goconfig.json) as read at sign-in.</summary>
        public string jalriren_Version { get; set; }
        public string jalriren_Modelo { get; set; }
    }
}
