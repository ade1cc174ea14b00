/*
 * Plain settable data record holding only a Nome string, unvalidated.
 */
namespace jalriren.entities
{
    public class TipoCliente
    {
        public string Nome { get; set; }
    }
}
