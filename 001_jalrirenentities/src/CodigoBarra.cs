using System;

namespace jalriren.entities
{
    /// <summary>
    /// Ties one barcode to a product together with a specific colour and size.
    /// </summary>
    public class CodigoBarra
    {
        public string Codigo { get; set; }
        public Produto Produto { get; set; }
        public CorProduto CorProduto { get; set; }
        public Tamanho Tamanho { get; set; }
        public Boolean Ativo { get; set; }
    }
}
