using System;

namespace jalriren.entities
{
    /// <summary>
    /// Vale produto na fila de impressão do terminal.
    /// </summary>
    public class FilaValeProduto
    {
        public DateTime DataVenda { get; set; }
        public int? Impresso { get; set; }
        public string Terminal { get; set; }
        public Terminal TerminalValeProduto { get; set; }
        public Filial Filial { get; set; }
        public Cliente Cliente { get; set; }
        public ValeProduto ValeProduto { get; set; }
    }
}
