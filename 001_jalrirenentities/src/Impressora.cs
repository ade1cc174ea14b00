/*
 * Plain data holder for a printer record, whose date may be absent.
 */
using System;
namespace jalriren.entities
{
    public class Impressora
    {
        public Guid ID { get; set; }
        public DateTime? Data { get; set; }
        public string Nome { get; set; }
    }
}
