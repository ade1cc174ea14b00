/*
 * Plain settable data record; Tipo may be left null.
 */
namespace jalriren.entities
{
    public class Telefone
    {
        public TipoTelefone? Tipo { get; set; }

        public string DDD { get; set; }

        public string Numero { get; set; }
    }
}
