namespace jalriren.entities
{
    /// <summary>
    /// Objeto que representa uma etiqueta para troca de preço
    /// </summary>
    public class SlipEtiqueta
    {
        /// <summary>
        /// Every text value on the label, including the date and both prices, is kept as a string,
        /// so no parsing or formatting is applied here.
        /// </summary>
        public string nome_titulo { get; set; }
        public string id { get; set; }
        public string referencia { get; set; }
        public string referenciaFabricante { get; set; }
        public string griffe { get; set; }
        public string data { get; set; }
        public string descricao { get; set; }
        public string codigobarra { get; set; }
        public string preco { get; set; }
        public string precoDe { get; set; }
        /// <summary>
        /// The only text-side field held as an integer.
        /// </summary>
        public int contagem { get; set; }

        /// <summary>
        /// Integer height settings, one per section of the label; the class does not use them
        /// itself, and each stays zero until set.
        /// </summary>
        public int alturatitulo { get; set; }
        public int alturadatagrife { get; set; }
        public int alturadescricaotop { get; set; }
        public int alturareferenciafabricante { get; set; }
        public int alturacodigobarratop { get; set; }
        public int alturaborda { get; set; }
        public int alturapreco { get; set; }
        public int alturacodigobarrabottom { get; set; }

    }
}
