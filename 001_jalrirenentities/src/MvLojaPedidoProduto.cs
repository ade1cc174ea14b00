/*
 * Plain data holder pairing an MvProduto with a barcode, size, quantity, decimal price and
 * discount, a cancel flag, a Guid and a short ID.
 */
using System;

namespace jalriren.entities
{
    public class MvLojaPedidoProduto
    {
        public string CodigoBarra { get; set; }

        /// <summary>
        /// Stays null until assigned, since no constructor sets it.
        /// </summary>
        public MvProduto Produto { get; set; }

        public string CorProduto { get; set; }

        public string NomeTamanho { get; set; }

        /// <summary>
        /// Tamanho (int) and NomeTamanho (string) are set separately; nothing here keeps them
        /// consistent.
        /// </summary>
        public int Tamanho { get; set; }

        public int Qtde { get; set; }

        public decimal PrecoLiquido { get; set; }

        public decimal DescontoItem { get; set; }

        public bool Cancelado { get; set; }

        public Guid LojaPedido { get; set; }

        public short IDVendedor { get; set; }
    }
}
