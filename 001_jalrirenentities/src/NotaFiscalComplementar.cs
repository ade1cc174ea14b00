using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Nota fiscal complementar (de imposto) sobre uma nota de origem, com a nota gerada ao emiti-la.
    /// </summary>
    public class NotaFiscalComplementar
    {
        public string Id { get; set; }
        public NotaFiscal NotaFiscalOrigem { get; set; }
        public NotaFiscal NotaFiscalGerada { get; set; }
        public DateTime? DataCriacao { get; set; }
        public DateTime? DataEmissao { get; set; }
        public string Obs { get; set; }
        public string InformacaoAdicional { get; set; }
        public List<ItemNotaFiscalComplementar> Itens { get; set; }
    }
}
