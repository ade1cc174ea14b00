/*
 * Plain data holder of two strings, Numero and InformacoesAdicionais, with no logic.
 */
namespace jalriren.entities
{
    public class DuplicataPagamento
    {
        public string Numero { get; set; }
        public string InformacoesAdicionais { get; set; }
    }
}
