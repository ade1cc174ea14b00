/*
 * Plain settable data record combining strings with Cidade and Estado values.
 */
namespace jalriren.entities
{
    public class Endereco
    {
        /// <summary>
        /// Held as free text; nothing checks its format.
        /// </summary>
        public string CEP { get; set; }

        public string Linha1 { get; set; }

        public string Linha2 { get; set; }

        public string Linha3 { get; set; }

        public string Bairro { get; set; }

        public Cidade Cidade { get; set; }

        public Estado Estado { get; set; }
    }
}
