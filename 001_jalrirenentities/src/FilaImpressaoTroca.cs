using System;

namespace jalriren.entities
{
    /// <summary>
    /// Pedido na fila de impressão do ticket de troca (por pedido ou por venda).
    /// </summary>
    public class FilaImpressaoTroca
    {
        public string Ticket { get; set; }
        public string CodigoFilial { get; set; }
        public DateTime DataVenda { get; set; }
        public bool Impresso { get; set; }
        public bool ImpressaoMultiplosItens { get; set; }
        public bool ImpressaoPedido { get; set; }
        public string Terminal { get; set; }
        public Terminal TerminalParaTroca { get; set; }
    }
}
