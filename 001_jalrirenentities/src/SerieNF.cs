/*
 * Plain data record for a series, with a Guid key, code, name, Sintegra series code and linked
 * EspecieSerie.
 */
using System;

namespace jalriren.entities
{
    public class SerieNF
    {
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string CodigoSerieSintegra { get; set; }
        public EspecieSerie Especie { get; set; }
    }
}
