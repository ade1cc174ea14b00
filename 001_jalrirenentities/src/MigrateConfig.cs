/*
 * Plain settings classes that hold configuration as public auto-properties, with no logic,
 * validation or defaults beyond the language's own (false, 0, null). MigrateConfig nests a
 * SATConfig and a Filial, and every class has an Ativo flag whose meaning is left to the code that
 * reads it.
 */
namespace jalriren.entities
{
    public class MigrateConfig
    {
        public bool Ativo { get; set; }
        public string ChaveCliente { get; set; }
        public MigrateCRT CRT { get; set; }
        public MigrateImpressaoCompleta ImpressaoCompleta { get; set; }
        public MigrateTipoAmbiente TipoAmbiente { get; set; }
        /// <summary>
        /// This is the only virtual property, so a derived class can override it.
        /// </summary>
        public virtual Filial Filial { get; set; }
        public bool HabilitarAuditoria { get; set; }
        public string NomeFantasia { get; set; }
        public string VersaoNT { get; set; }
        /// <summary>
        /// This is null until it is assigned, so callers must check it before reading the SAT
        /// settings.
        /// </summary>
        public SATConfig SAT { get; set; }
        public MigrateMarcaImpressora MarcaImpressora { get; set; }
        public MigrateEncontrarImpressora EncontrarImpressora { get; set; }
        public string IDTokenSefaz { get; set; }
        public string TokenSefaz { get; set; }
        public bool ForcaOpInterEstadual { get; set; }
        public string InfoAdicional { get; set; }
        public string UrlConsultaQRcode { get; set; }
        public string UrlConsultaChave { get; set; }
    }

    public class ConfigSocket
    {
        public bool Ativo { get; set; }
        /// <summary>
        /// No range check applies here, and an unset port reads as 0.
        /// </summary>
        public int PortaServidor { get; set; }
    }

    public class SATConfig
    {
        public bool Ativo { get; set; }
        public string CodigoAtivacao { get; set; }
        public string SignAC { get; set; }
        public MigratecRegTribISSQN cRegTribISSQN { get; set; }
        public bool indRatISSQN { get; set; }
    }

    public class ProxyConfig
    {
        public bool Ativo { get; set; }
        public string Host { get; set; }
        public int Porta { get; set; }
        public string Usuario { get; set; }
        /// <summary>
        /// The password is kept as a plain string on the object.
        /// </summary>
        public string Senha { get; set; }
    }

    public class FidelidadeConfig
    {
        public bool Ativo { get; set; }
        public string ChaveCliente { get; set; }
        public string EndPointAPI { get; set; }
    }

    public class ShipayConfig
    {
        public bool Ativo { get; set; }
        public string ChaveCliente { get; set; }
        public string EndPointAPI { get; set; }
        /// <summary>
        /// This defaults to false when it is not set.
        /// </summary>
        public bool IndicaProducao { get; set; }
    }
}
