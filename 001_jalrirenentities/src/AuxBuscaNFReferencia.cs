/*
 * Pairs a key string with a nested number-and-series holder, with no logic.
 */
namespace jalriren.entities
{
    public class AuxBuscaNFReferencia
    {
        public string chaveNFE { get; set; }
        public AuxBuscaNotaFiscal notafiscal { get; set; }
    }
}
