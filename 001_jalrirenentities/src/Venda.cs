/*
 * Mutable record of a sale with auto-properties only and no logic. It links the sale to related
 * objects such as client, invoices, terminal, items, payments and seller, and carries its amounts,
 * dates and status. Nothing here keeps those values consistent.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Venda
    {
        /// <summary>
        /// Defaults to Guid.Empty until assigned, since nothing here generates it.
        /// </summary>
        public Guid ID { get; set; }

        public string Ticket { get; set; }

        /// <summary>
        /// Virtual properties like this one can be overridden by a subclass or proxy, while
        /// non-virtual ones such as Terminal cannot.
        /// </summary>
        public virtual Cliente Cliente { get; set; }

        public virtual NotaFiscal NotaFiscalReferencia { get; set; }

        public DateTime Emissao { get; set; }

        public Terminal Terminal { get; set; }

        /// <summary>
        /// Itens and Pagamentos start as null, so callers must assign a list before adding to it.
        /// </summary>
        public List<ItemVenda> Itens { get; set; }

        public virtual List<Pagamento> Pagamentos { get; set; }

        public int Pecas { get; set; }

        /// <summary>
        /// Subtotal, Total, Desconto and the other amounts are independent decimals, and no code
        /// here derives one from another.
        /// </summary>
        public decimal Subtotal { get; set; }

        public decimal Total { get; set; }

        public decimal ValorPago { get; set; }

        public StatusVenda Status { get; set; }

        public virtual Filial Filial { get; set; }

        public virtual Vendedor Vendedor { get; set; }

        public decimal Desconto { get; set; }

        public decimal Acrescimo { get; set; }

        public decimal DescontoCondicaoPagamento { get; set; }

        public decimal Troca { get; set; }

        public CondicaoPagamento CondicaoPagamento { get; set; }

        public virtual TabelaPreco TabelaPreco { get; set; }

        public virtual OperacaoVenda OperacaoVenda { get; set; }

        public string Observacao { get; set; }

        public DateTime CriadoEm { get; set; }

        public virtual NotaFiscal NotaFiscal { get; set; }

        public virtual Pedido Pedido { get; set; }

        public virtual string SlipDesconto { get; set; }

        public Transportadora Transportadora { get; set; }

        public int Volume { get; set; }

        public decimal Peso { get; set; }

        /// <summary>
        /// A plain int, so any value is accepted without a range check.
        /// </summary>
        public int TipoFrete { get; set; }

        /// <summary>
        /// Kept separate from Pecas, and neither is computed from Itens.
        /// </summary>
        public int Quantidade { get; set; }
        public string InformacaoAdicional { get; set; }

        /// <summary>
        /// Totais do painel de terminais (procedure PainelTerminal): terminal, operador, data de criação,
        /// valor, tipo de operação e nome do vendedor de cada venda.
        /// </summary>
        public int CodigoTerminal { get; set; }
        public int CodigoOperador { get; set; }
        public DateTime DtCriacao { get; set; }
        public decimal ValorTotal { get; set; }
        public string TipoOperacao { get; set; }
        public string VendedorNome { get; set; }



    }
}
