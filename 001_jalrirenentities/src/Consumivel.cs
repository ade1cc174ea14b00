/*
 * Holds one record as plain properties: references to branch, recipient, movement type, note and
 * carrier, two dates, status flags, totals and a list of item lines. No member has logic or
 * validation, so any consistency between fields is left to the code that fills them.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Consumivel
    {
        //Consumivel
        public Guid Codigo { get; set; }
        public string EntradaSaida { get; set; }
        /// <summary>
        /// Virtual references can be overridden by a derived type, unlike Transportadora below;
        /// nothing here sets them, so each may be null.
        /// </summary>
        public virtual Filial Filial { get; set; }
        /// <summary>
        /// Nullable, so an unset Frete stays distinct from zero.
        /// </summary>
        public decimal? Frete { get; set; }
        /// <summary>
        /// Three separate recipient references; nothing here requires exactly one of them to be
        /// set.
        /// </summary>
        public virtual Filial FilialDestinatario { get; set; }
        public virtual Cliente ClienteDestinatario { get; set; }
        public virtual Terceiro FornecedorDestinatario { get; set; }
        public string Responsavel { get; set; }
        public virtual TipoMovimentacao TipoMovimentacao { get; set; }
        /// <summary>
        /// Both dates are nullable, so a record may carry neither.
        /// </summary>
        public DateTime? Emissao { get; set; }
        public DateTime? DataSaida { get; set; }
        public string Observacao { get; set; }
        public bool IndicaConferida { get; set; }
        /// <summary>
        /// These default to zero, and nothing ties them to Quantidade, Valor or the Itens list.
        /// </summary>
        public int QuantidadeNaoConferida { get; set; }
        public decimal ValorNaoConferido { get; set; }
        public bool IndicaEncerrada { get; set; }
        public bool IndicaCancelada { get; set; }
        public virtual NotaFiscal NotaFiscal { get; set; }
        public string Notas { get; set; }
        public bool SemProdutos { get; set; }

        public int Quantidade { get; set; }
        public decimal Valor { get; set; }
        public decimal FatorPreco { get; set; }
        public int Por { get; set; }
        public int PedidoStatusLoja { get; set; }
        public DateTime? DataBaixaPedido { get; set; }
        public StatusMovimentacao Status { get; set; }
        public Transportadora Transportadora { get; set; }
        public double Peso { get; set; }
        /// <summary>
        /// Nullable bool with three states: true, false or unset.
        /// </summary>
        public bool? IndicaPresencial { get; set; }
        /// <summary>
        /// Not initialized here, so Itens stays null until assigned.
        /// </summary>
        public virtual List<ItemConsumivel> Itens { get; set; }
        public FreteAPagar TipoFrete { get; set; }
        public bool? StatusConsumivel { get; set; }
        public bool ConsumivelSaida { get; set; }
    }
}
