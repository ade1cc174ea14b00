/*
 * Holds a variation's name, code, Guid id and description, with no behavior.
 */
using System;

namespace jalriren.entities
{
    public class Variacao
    {
        public string Nome { get; set; }
        public string Codigo { get; set; }
        public Guid Id { get; set; }
        public string Descricao { get; set; }

    }
}
