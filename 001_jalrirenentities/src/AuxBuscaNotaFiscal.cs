/*
 * Plain holder of two string fields, a number and a series, with no logic.
 */
namespace jalriren.entities
{
    public class AuxBuscaNotaFiscal
    {
        public string numeroNF { get; set; }
        public string serieNF { get; set; }
    }
}
