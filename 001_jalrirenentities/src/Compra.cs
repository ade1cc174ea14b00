/*
 * Holds a Compra record as plain fields: its number, its Filial and Terceiro, the issue date, the
 * ordered, to-deliver and delivered quantities and values, and its ItemCompra lines. Every
 * property only reads or writes its backing field, so no total is computed or checked here.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Compra
    {
        #region Atributos
        string numero;
        Filial filial;
        Terceiro terceiro;
        DateTime emissao;
        /// <summary>
        /// Quantidade, QuantidadeEntregar and QuantidadeEntregue are stored separately and no
        /// setter keeps them consistent, so a caller that changes one must update the others
        /// itself; the same holds for the three decimal values below.
        /// </summary>
        int quantidade;
        int quantidadeEntregar;
        int quantidadeEntregue;
        decimal valor;
        decimal valorEntregar;
        decimal valorEntregue;
        List<ItemCompra> itens;
        #endregion

        #region Propriedades
        public string Numero
        {
            get { return numero; }
            set { numero = value; }
        }
        public virtual Filial Filial
        {
            get { return filial; }
            set { filial = value; }
        }
        public virtual Terceiro Terceiro
        {
            get { return terceiro; }
            set { terceiro = value; }
        }
        public DateTime Emissao
        {
            get { return emissao; }
            set { emissao = value; }
        }
        public int Quantidade
        {
            get { return quantidade; }
            set { quantidade = value; }
        }
        public int QuantidadeEntregar
        {
            get { return quantidadeEntregar; }
            set { quantidadeEntregar = value; }
        }
        public int QuantidadeEntregue
        {
            get { return quantidadeEntregue; }
            set { quantidadeEntregue = value; }
        }
        public decimal Valor
        {
            get { return valor; }
            set { valor = value; }
        }        
        public decimal ValorEntregar
        {
            get { return valorEntregar; }
            set { valorEntregar = value; }
        }
        public decimal ValorEntregue
        {
            get { return valorEntregue; }
            set { valorEntregue = value; }
        }
        /// <summary>
        /// Itens starts null and no code here creates the list, so a caller must assign one before
        /// adding lines; being virtual, a subclass can replace the accessor.
        /// </summary>
        public virtual List<ItemCompra> Itens
        {
            get { return itens; }
            set { itens = value; }
        }        
        #endregion
    }
}
