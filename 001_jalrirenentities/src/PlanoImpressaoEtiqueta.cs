/*
 * Plain data holder for a label print plan that groups a set of product labels under a code and
 * name.
 */
using System;
using System.Collections.Generic;
namespace jalriren.entities
{
    public class PlanoImpressaoEtiqueta
    {
        public Guid ID { get; set; }
        public int Modelo { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int Qtty { get; set; }
        /// <summary>
        /// Not initialized here, so it stays null until a caller assigns a list.
        /// </summary>
        public List<EtiquetaProduto> Etiquetas { get; set; }
    }
}
