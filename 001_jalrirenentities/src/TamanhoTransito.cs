/*
 * Pairs a Tamanho with one int quantity; the reference is null and the quantity zero until a
 * caller sets them.
 */
namespace jalriren.entities
{
    public class TamanhoTransito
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
