namespace jalriren.entities
{
    /// <summary>
    /// How a receipt is entered in the goods-in book: the carrier's "code - name".
    /// </summary>
    public class EnderecoLivro
    {
        public EnderecoLivro()
        {
        }

        public EnderecoLivro(string descricao)
        {
            this.Descricao = descricao;
        }

        public string Descricao { get; set; }
    }
}
