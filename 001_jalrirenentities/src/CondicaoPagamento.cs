/*
 * Plain settable data record; nothing here validates or links its values.
 */
using System;

namespace jalriren.entities
{
    public class CondicaoPagamento
    {
        /// <summary>
        /// Defaults to Guid.Empty until a caller assigns it.
        /// </summary>
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public bool NFe { get; set; }
        public int Devolucao { get; set; }
        public bool Credito { get; set; }
        public decimal Valor { get; set; }
    }
}
