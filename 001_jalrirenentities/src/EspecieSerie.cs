/*
 * Plain data record with a Guid key, a code, plain and formatted names, and a fiscal model number.
 * SerieNF refers to it through Especie.
 */
using System;

namespace jalriren.entities
{
    public class EspecieSerie
    {
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string NomeFormatado { get; set; }
        public string NumeroModeloFiscal { get; set; }
    }
}
