/*
 * Plain settable data record, unvalidated.
 */
using System;

namespace jalriren.entities
{
    public class CorProduto
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
        /// <summary>
        /// Both dates are nullable, and nothing checks that InicioVendas precedes FimVendas.
        /// </summary>
        public DateTime? InicioVendas { get; set; }
        public DateTime? FimVendas { get; set; }
        public bool Ativo { get; set; }
        public decimal PrecoLiquido { get; set; }
    }
}
