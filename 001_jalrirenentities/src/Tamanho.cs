using System;

namespace jalriren.entities
{
    public class Tamanho
    {
        public string Nome { get; set; }
        /// <summary>
        /// Display position for ordering sizes; the sort happens wherever sizes are listed.
        /// </summary>
        public Int32 Posicao { get; set; }
    }
}
