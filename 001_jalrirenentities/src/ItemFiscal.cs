/*
 * Holds one item's fiscal and accounting data as plain settable properties with no validation or
 * behaviour, so any value, including null strings and zero numbers, is stored as given.
 */
using System.Xml.Schema;

namespace jalriren.entities
{
    public class ItemFiscal
    {
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Unidade { get; set; }
        public string ItemGrupoFiscal { get; set; }
        public string ClassificacaoFiscal { get; set; }
        public double PrecoUnitario { get; set; }
        public string ContaContabil { get; set; }
        public int IndicadorCFOP { get; set; }
        public string RateioCentroCusto { get; set; }
        public string RateioFilial { get; set; }
        public double ComissaoItem { get; set; }
        public double ComissaoItemGerente { get; set; }
        public int ExcecaoGrupo { get; set; }
        public string TributoOrigem { get; set; }
        /// <summary>
        /// Declared virtual so a derived type can override it; it links the item to one
        /// ConsumivelSefaz object and stays null until assigned.
        /// </summary>
        public virtual ConsumivelSefaz ConsumivelSefaz { get; set; }
    }
}
