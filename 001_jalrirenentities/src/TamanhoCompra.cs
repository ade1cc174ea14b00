/*
 * Pairs a Tamanho with ordered, to-deliver and delivered counts, and exposes the size's Codigo,
 * Descricao and TamanhoNCodigo directly by passing through to the wrapped Tamanho.
 */
namespace jalriren.entities
{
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

        /// <summary>The size's names as the goods-in screens use them (see Tamanho), and its quantities in a count.</summary>
        public string Codigo { get { return tamanho?.Codigo; } set { (tamanho = tamanho ?? new Tamanho()).Codigo = value; } }
        /// <summary>
        /// Getters return null while no Tamanho is set. Setters create one on first write and then
        /// change it in place, so if several holders share one Tamanho object, writing Descricao
        /// here changes it for all of them.
        /// </summary>
        public string Descricao { get { return tamanho?.Descricao; } set { (tamanho = tamanho ?? new Tamanho()).Descricao = value; } }
        public string TamanhoNCodigo { get { return tamanho?.TamanhoNCodigo; } set { (tamanho = tamanho ?? new Tamanho()).TamanhoNCodigo = value; } }
        /// <summary>
        /// This list is kept apart from the int counts above and is null until assigned.
        /// </summary>
        public System.Collections.Generic.List<Quantidade> Quantidades { get; set; }
    }
}
