/*
 * A product type with a Guid key, a code, a description and a name.
 */
using System;

namespace jalriren.entities
{
    /// <summary>
    /// Tipo de produto.
    /// </summary>
    public class TipoProduto
    {
        public Guid Id { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Nome { get; set; }
    }
}
