/*
 * Stores a named boolean setting together with its Guid key and creation time, as plain
 * properties.
 */
using System;
using jalriren.entities;

namespace jalriren.entities
{
    public class SyncMotorParametro
    {
        public Guid Id { get; set; }
        public  Boolean Valor { get; set; }
        public  DateTime CriadoEm { get; set; }
        public  String Nome { get; set; }
    }
}
