namespace jalriren.entities
{
    /// <summary>
    /// Classe que descreve o item saida
    /// </summary>
    public class ItemSaida
    {
        #region Propriedades
        /// <summary>
        /// Saida do item
        /// </summary>
        public virtual jalriren.entities.Saida Saida { get; set; }

        /// <summary>
        /// Produto do item
        /// </summary>
        public virtual Produto Produto { get; set; }

        /// <summary>
        /// Cor do produto do item
        /// </summary>
        public virtual CorProduto CorProduto { get; set; }

        /// <summary>
        /// Quantidade do item
        /// </summary>
        public int Quantidade { get; set; }

        /// <summary>
        /// Marcador se item foi selecionado
        /// </summary>
        public bool Selecionado { get; set; }

        /// <summary>
        /// Romaneio de entrada do item, quando necessario para comprovação (Quando produto não esta no sistema)
        /// </summary>
        public string RomaneioEntrada { get; set; }

        /// <summary>
        /// Preco preenchido na saida é utilizado para SALDO 
        /// </summary>
        public decimal Preco1 { get; set; }
        /// <summary>
        /// Second, third and fourth price slots of the item. Nothing in these classes fills or
        /// derives them; they hold only what the caller sets.
        /// </summary>
        public decimal Preco2 { get; set; }
        public decimal Preco3 { get; set; }
        public decimal Preco4 { get; set; }
        public decimal Valor { get; set; }

        /// <summary>
        /// Grade do produto, quando o item foi originado atraves produto com cor
        /// </summary>
        public string Grade { get; set; }

        /// <summary>
        /// Entrada relacionada com o itens
        /// </summary>
        public virtual Entrada Entrada { set; get; }
        /// <summary>
        /// Quantities per size for this item. The list is never created here, so it stays null
        /// until a caller assigns one; check for null before reading it.
        /// </summary>
        public System.Collections.Generic.List<TamanhoSaida> Tamanhos { get; set; }
        /// <summary>
        /// Freight for this item alone, kept separate from the Frete field on Saida.
        /// </summary>
        public decimal Frete { get; set; }
        #endregion
    }
}
