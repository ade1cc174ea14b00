/*
 * Holds a consignment's header as plain auto-properties with no logic, so every total and status
 * is only what the caller sets.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Consignação (reserva) de produtos a um cliente, com as notas de saída e de retorno.
    /// </summary>
    public class Consignacao
    {
        public string Codigo { get; set; }
        public Filial Filial { get; set; }
        public Cliente Cliente { get; set; }
        /// <summary>
        /// Emissao is non-nullable and reads as DateTime.MinValue if never set, while Retorno and
        /// Encerramento are nullable and stay null until assigned.
        /// </summary>
        public DateTime Emissao { get; set; }
        public DateTime? Retorno { get; set; }
        public DateTime? Encerramento { get; set; }
        /// <summary>
        /// QuantidadeTotal and ValorTotal are stored, not computed from Itens, so they can disagree
        /// with the item list if one side changes without the other.
        /// </summary>
        public int QuantidadeTotal { get; set; }
        public decimal ValorTotal { get; set; }
        public TabelaPreco TabelaPreco { get; set; }
        public TipoConsignacao TipoConsignacao { get; set; }
        public string Observacao { get; set; }
        public bool Gerencial { get; set; }
        /// <summary>
        /// The outgoing note's number, series, model, status and PDF are kept as strings, and the
        /// fields ending in Retorno hold the same data for the return note, except for the model.
        /// </summary>
        public string NumeroNotaFiscal { get; set; }
        public string SerieNotaFiscal { get; set; }
        public string NumeroModeloFiscal { get; set; }
        public string StatusNFE { get; set; }
        public string PDFFile { get; set; }
        public string NumeroNotaFiscalRetorno { get; set; }
        public string SerieNotaFiscalRetorno { get; set; }
        public string StatusNFERetorno { get; set; }
        public string PDFFileRetorno { get; set; }
        public string CodigoPedido { get; set; }
        /// <summary>
        /// Responsavel and Terminal are plain strings, unlike Vendedor, which holds the full seller
        /// object.
        /// </summary>
        public string Responsavel { get; set; }
        public string Terminal { get; set; }
        public Vendedor Vendedor { get; set; }
        /// <summary>
        /// Itens is null until a list is assigned, so it must be set before items are added.
        /// </summary>
        public List<ConsignacaoItem> Itens { get; set; }
    }
}
