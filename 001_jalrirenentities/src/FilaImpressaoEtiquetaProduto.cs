namespace jalriren.entities
{
    /// <summary>
    /// Etiqueta de produto posta na fila de impressão.
    /// </summary>
    public class FilaImpressaoEtiquetaProduto
    {
        public string Referencia { get; set; }
        public string Descricao { get; set; }
        public string CodigoBarras { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoDe { get; set; }
        public int Quantidade { get; set; }
    }
}
