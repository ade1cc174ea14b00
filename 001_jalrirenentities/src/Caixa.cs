using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Fechamento de caixa de um terminal (ou da loja): abertura, fim, responsável e os valores conferidos.
    /// </summary>
    public class Caixa
    {
        public Guid Id { get; set; }
        public string LancamentoAbertura { get; set; }
        public string LancamentoFechamento { get; set; }
        public DateTime Inicio { get; set; }
        public DateTime Fim { get; set; }
        public int Tentativas { get; set; }
        public string Observacoes { get; set; }
        public bool Aceite { get; set; }
        public bool Impresso { get; set; }
        public Terminal Terminal { get; set; }
        public Filial Filial { get; set; }
        public Vendedor Responsavel { get; set; }
        public List<ConferenciaCaixa> Conferencia { get; set; }
    }
}
