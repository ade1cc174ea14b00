/*
 * Settings holder pairing an on/off flag with a client key and an API endpoint.
 */
namespace jalriren.entities
{
    public class ValeProdutoConfig
    {
        public bool Ativo { get; set; }
        public string ChaveCliente { get; set; }
        public string EndPointAPI { get; set; }
    }
}
