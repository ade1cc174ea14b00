namespace jalriren.entities
{
    /// <summary>
    /// Classe que descreve o tamanho de ua saida
    /// </summary>
    public class TamanhoSaida
    {
        /// <summary>
        /// Tamanho da entrada
        /// </summary>
        public Tamanho Tamanho { get; set; }
        /// <summary>
        /// Quantidade do tamanho
        /// </summary>
        public int Quantidade { get; set; }
        /// <summary>
        /// Limite do tamanho da saida
        /// </summary>
        public int Limite { get; set; }
    }
}
