/*
 * Session-wide manager contract. It carries the HttpContext, the current client, and flags for
 * manager access and payment options. It exposes config, connection, payment and order services,
 * licence checks and saves, query helpers, and manager validation.
 */
using jalriren.entities;
using System.Web;

namespace jalriren.data
{	
    public interface IManager
    {
        bool AcessoGerencialAtivo { get; set; }
        Cliente Cliente { get; set; }
        IConfig Config { get; }
        bool UsaSAD { get; set; }
        bool UsaPOS { get; set; }
        bool UsaCalvoZaPay { get; set; }
        HttpContext Context { get; set; }
        data.Data.DataConnection DataConnection { get; }
        bool Nativo { get; }
        IPagamento Payment { get; }
        IPedido Pedido { get; }
        bool IsGerente { get; set; }
        string UsuarioLogadoId { get; set; }
        void CheckLicenca();
        void CheckLicencaTrayService();
        void CheckLicencaTrayServiceSAT();
        void ClearClient();
        void CreateConfig();
        void RecreateConfig();
        void SaveLicenca(string licenca);
        void SaveLicencaProcesso(string licenca);
        void SaveLogAutorizacao(string codigoFilial, string codigoVendedor, string codigoGerente, string autorizacao, string motivo, string motivoPreDefinido);
        /// <summary>
        /// SqlExecute returns an int, and SqlQueryUniq returns a single string. The SqlQuery
        /// overloads return a TableControl; the second takes a sort expression, skip and take for
        /// paging.
        /// </summary>
        int SqlExecute(string pQuery);
        data.Data.TableControl SqlQuery(string pQuery);
        data.Data.TableControl SqlQuery(string commandtext, string sortexpression, int skip, int take);
        string SqlQueryUniq(string pQuery);
        bool ValidaDigitoVerificador(string numDado, int numDig, int limMult);
        Vendedor ValidaGerente(string gerente, string codLoja, string senha);
        Vendedor ValidaGerenteComParamPerfil(string gerente, string codLoja, string senha);
    }
}
