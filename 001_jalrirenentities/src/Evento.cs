using System;

namespace jalriren.entities
{
    /// <summary>
    /// When something happened to a document (e.g. the goods of a receipt arrived).
    /// </summary>
    public class Evento
    {
        public DateTime DataHora { get; set; }
    }
}
