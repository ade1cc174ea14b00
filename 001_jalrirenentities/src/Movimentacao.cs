/*
 * Holds one stock movement row for a product and colour: the Tipo and Codigo strings, a per-size
 * inventory list, and the counters Venda, Troca, Entrada, Saida and Total. Each property reads and
 * writes its field directly, without checks or computation.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Movimentacao
    {
        private string _tipo;
        private string _codigo;
        private Produto _produto;
        private CorProduto _cor;
        /// <summary>
        /// Null until a list is assigned. The class never creates one, so readers must check for
        /// null before iterating.
        /// </summary>
        private List<TamanhoInventario> _tamanhoInventario;
        private int _venda;
        private int _troca;
        private int _entrada;
        private int _saida;
        /// <summary>
        /// Stored as given. Nothing derives it from Venda, Troca, Entrada or Saida, so it can
        /// disagree with them.
        /// </summary>
        private int _total;

        /// <summary>
        /// Leaves every reference and the list null, and all five counters at zero.
        /// </summary>
        public Movimentacao()
        {
        }
        public Movimentacao(string tipo, string produto, string descricaoProduto, string descricaoCor)
        {
        }

        public string Tipo
        {
            get { return this._tipo; }
            set { this._tipo = value; }
        }
        public string Codigo
        {
            get { return this._codigo; }
            set { this._codigo = value; }
        }
        public Produto Produto
        {
            get { return this._produto; }
            set { this._produto = value; }
        }
        public CorProduto Cor
        {
            get { return this._cor; }
            set { this._cor = value; }
        }
        public List<TamanhoInventario> TamanhoInventario
        {
            get { return this._tamanhoInventario; }
            set { this._tamanhoInventario = value; }
        }
        public Int32 Venda
        {
            get { return this._venda; }
            set { this._venda = value; }
        }
        public Int32 Troca
        {
            get { return this._troca; }
            set { this._troca = value; }
        }
        public Int32 Entrada
        {
            get { return this._entrada; }
            set { this._entrada = value; }
        }
        public Int32 Saida
        {
            get { return this._saida; }
            set { this._saida = value; }
        }
        public Int32 Total
        {
            get { return this._total; }
            set { this._total = value; }
        }
    }
}
