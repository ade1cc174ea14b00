/*
 * Holds one line of a sale as settable properties: the product with its colour, size, grade and
 * barcode, the quantity, price and discount figures, cancel and exchange flags, the salesperson,
 * and the exchange invoice's number and series.
 */
#region Using Directives

using System;
using System.Runtime.Serialization.Formatters.Binary;

#endregion

namespace jalriren.entities
{
    public class ItemVenda
    {
        public Guid ID { get; set; }

        public string Item { get; set; }

        public Produto Produto { get; set; }

        public string Cor { get; set; }

        public string DescricaoCor { get; set; }

        public string CodigoBarras { get; set; }

        public string Tamanho { get; set; }

        public string Grade { get; set; }

        public int Quantidade { get; set; }

        public decimal Preco { get; set; }

        public decimal Desconto { get; set; }

        /// <summary>
        /// Total and TotalPago are stored as callers set them; no property here derives them from
        /// Preco, Quantidade or Desconto.
        /// </summary>
        public decimal Total { get; set; }

        public decimal TotalPago { get; set; }

        public decimal CoeficienteDesconto { get; set; }

        /// <summary>
        /// Cancelado and Troca are independent flags, and nothing here keeps them in line with each
        /// other or with the totals.
        /// </summary>
        public bool Cancelado { get; set; }

        public bool Troca { get; set; }

        // Adicionando o Vendedor responsável pelo item da venda
        public virtual Vendedor Vendedor { get; set; }

        /// <summary>
        /// Número da NF da troca.
        /// </summary>
        public string NFNumeroTroca { get; set; }

        /// <summary>
        /// Série da NF da troca.
        /// </summary>
        public string NFSerieTroca { get; set; }

        public string CodSintegra { get; set; }
    }
}
