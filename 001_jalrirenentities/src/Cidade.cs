/*
 * Data holder pairing a city name and code with a linked Estado.
 */
namespace jalriren.entities {
    public class Cidade {
        public string CodigoIBGE { get; set; }
        public string Nome { get; set; }
        public Estado Estado { get; set; }
    }
}
