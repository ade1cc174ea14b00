/*
 * A plain data record with no logic, whose ValorItem is stored rather than derived from
 * Quantidade, PrecoUnitario or Desconto.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Item de uma nota fiscal complementar com os seus impostos.
    /// </summary>
    public class ItemNotaFiscalComplementar
    {
        public string Id { get; set; }
        public string Item { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int Quantidade { get; set; }
        public decimal PrecoUnitario { get; set; }
        public decimal ValorItem { get; set; }
        public decimal Desconto { get; set; }
        public string Unidade { get; set; }
        /// <summary>
        /// CFOP is held here as a code string, not as the CFOP type.
        /// </summary>
        public string CFOP { get; set; }
        public int Excecao { get; set; }
        /// <summary>
        /// Impostos is null until a list is assigned.
        /// </summary>
        public List<ImpostoItemNotaFiscalComplementar> Impostos { get; set; }
    }
}
