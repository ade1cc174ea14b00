/*
 * Data holder for identity, contact details, role flags, activation dates and linked Filial and
 * Acesso; nothing checks that the fields agree.
 */
namespace jalriren.entities {
    public class Vendedor {
        public System.Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public string NomeCompleto { get; set; }
        public bool ConfiguraSistema { get; set; }
        /// <summary>
        /// Virtual, so a derived type can override it; no other property here is.
        /// </summary>
        public virtual Filial Filial { get; set; }
        public bool IndicaGerente { get; set; }
        public bool IndicaOperador { get; set; }
        public bool IndicaEspecial { get; set; }
        /// <summary>
        /// Nullable, so an unset date stays null, not DateTime.MinValue.
        /// </summary>
        public System.Nullable<System.DateTime> AtivadoEm { get; set; }
        public System.Nullable<System.DateTime> DesativadoEm { get; set; }
        public string Email { get; set; }
        public string Celular { get; set; }
        /// <summary>
        /// Nullable, unlike ConfiguraSistema, so unset is a third state.
        /// </summary>
        public System.Nullable<bool> PermiteConfigurarSistema { get; set; }
        public Acesso Acesso { get; set; }
    }
}
