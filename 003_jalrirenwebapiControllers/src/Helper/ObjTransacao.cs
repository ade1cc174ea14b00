namespace jalriren.webapi.Helper
{
    /// <summary>
    /// Corpo das chamadas do terminal POS: o código do terminal que pede.
    /// </summary>
    public class ObjTransacao
    {
        public string terminal { get; set; }
    }

    /// <summary>
    /// Processo que o terminal POS executa com um item da fila (FilaTEFApp.TipoProcessoRede).
    /// Começa em 1: um FilaTEFApp vazio (0) é a resposta sem trabalho pendente.
    /// </summary>
    public enum ProcessoRedeTipo
    {
        Venda = 1,
        Cancel = 2,
        Sync = 3
    }

    /// <summary>
    /// Ambiente do parâmetro Migrate.TipoAmbiente (mesmos valores de MigrateTipoAmbiente).
    /// </summary>
    public enum TipoAmbienteCFE
    {
        Producao = 1,
        Homologacao = 2
    }

    /// <summary>
    /// Linha do arquivo de log da API (AppSettings Log = 1).
    /// </summary>
    public class Log
    {
        public string Texto { get; set; }
    }
}
