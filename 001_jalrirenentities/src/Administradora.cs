/*
 * Data holder with settable properties and no logic; the Credenciadora is held as a linked object
 * rather than a code.
 */
namespace jalriren.entities {
    public class Administradora {
        public System.Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public int Credito { get; set; }
        public Credenciadora Credenciadora { get; set; }
        public int Limite_Parcelas { get; set; }
        public bool IndicaCarteiraDigital { get; set; }
        public bool IndicaAtiva { get; set; }
        /// <summary>
        /// Typed as object, so any value or null fits and readers must cast.
        /// </summary>
        public object UrlImg { get; set; }
    }
}
