namespace jalriren.entities
{
    /// <summary>
    /// Per-size quantities on a purchase line; the three counts are stored separately and never
    /// derived from each other here.
    /// </summary>
    public class TamanhoCompra
    {

        #region Atributos
        Tamanho tamanho;
        int quantidade;
        int quantidadeEntregar;
        int quantidadeEntregue;
        #endregion

        #region Propriedades
        public Tamanho Tamanho
        {
            get { return tamanho; }
            set { tamanho = value; }
        }
        public int Quantidade
        {
            get { return quantidade; }
            set { quantidade = value; }
        }
        /// <summary>
        /// Nothing keeps QuantidadeEntregar and QuantidadeEntregue consistent with Quantidade, so
        /// whoever writes them must keep them in step.
        /// </summary>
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
        #endregion
    }
}
