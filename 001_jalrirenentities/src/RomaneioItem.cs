/*
 * Describes one line of a Romaneio: a Produto in a given CorProduto, a quantity, four unit values,
 * a total, the parent Romaneio and a per-size breakdown. Like the header, it only stores values.
 * No logic ties Quantidade or Total to the sizes or unit values, so a caller that edits Tamanhos
 * or the prices must update those fields itself.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class RomaneioItem
    {
        private Guid? _id;
        private Int32 _quantidade;
        /// <summary>
        /// There are four separate unit value slots side by side. This class gives them no meaning
        /// beyond their numbers, and each defaults to zero.
        /// </summary>
        private decimal _valorUnitario1;
        private decimal _valorUnitario2;
        private decimal _valorUnitario3;
        private decimal _valorUnitario4;
        private decimal _total;
        private Produto _produto;
        private CorProduto _corProduto;
        /// <summary>
        /// Back-reference to the owning Romaneio. Setting it does not add this item to
        /// Romaneio.Itens, so the caller must set both links.
        /// </summary>
        private Romaneio _romaneio;
        private List<RomaneioTamanho> _tamanhos;

        public Guid? ID
        {
            get { return this._id; }
            set { this._id = value; }
        }
        public Int32 Quantidade
        {
            get { return this._quantidade; }
            set { this._quantidade = value; }
        }
        public decimal ValorUnitario1
        {
            get { return this._valorUnitario1; }
            set { this._valorUnitario1 = value; }
        }
        public decimal ValorUnitario2
        {
            get { return this._valorUnitario2; }
            set { this._valorUnitario2 = value; }
        }
        public decimal ValorUnitario3
        {
            get { return this._valorUnitario3; }
            set { this._valorUnitario3 = value; }
        }
        public decimal ValorUnitario4
        {
            get { return this._valorUnitario4; }
            set { this._valorUnitario4 = value; }
        }
        public decimal Total
        {
            get { return this._total; }
            set { this._total = value; }
        }
        public Produto Produto
        {
            get { return this._produto; }
            set { this._produto = value; }
        }
        public CorProduto CorProduto
        {
            get { return this._corProduto; }
            set { this._corProduto = value; }
        }
        public Romaneio Romaneio
        {
            get { return this._romaneio; }
            set { this._romaneio = value; }
        }
        public List<RomaneioTamanho> Tamanhos
        {
            get { return this._tamanhos; }
            set { this._tamanhos = value; }
        }
    }
}
