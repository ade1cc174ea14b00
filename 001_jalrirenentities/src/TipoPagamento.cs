/*
 * Plain settable data record of codes, flags and counts; nothing relates its fields.
 */
namespace jalriren.entities
{
    public class TipoPagamento
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool AVista { get; set; }
        public bool Ativo { get; set; }
        public int PreVenda { get; set; }
        public int Devolucao { get; set; }
        public bool Credito { get; set; }
        public string TipoParcela { get; set; }
        /// <summary>
        /// Defaults to zero; nothing ties it to TipoParcela or AVista.
        /// </summary>
        public int QtdeParcelas { get; set; } 
    }
}
