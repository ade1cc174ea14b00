/*
 * Plain data holder of two strings, Numero and Identificador, with no logic.
 */
namespace jalriren.entities
{
    public class TituloPagamento
    {
        public string Numero { get; set; }
        public string Identificador { get; set; }
    }
}
