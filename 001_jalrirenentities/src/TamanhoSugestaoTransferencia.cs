/*
 * Pairs a Tamanho with a single int quantity for a SugestaoTransferencia line; the Tamanho
 * reference stays null until set.
 */
namespace jalriren.entities
{
    public class TamanhoSugestaoTransferencia
    {
        #region Atributos
        Tamanho tamanho;
        int quantidade;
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
        #endregion
    }
}
