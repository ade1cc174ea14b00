/*
 * A plain record that mirrors a promotion during sync, with no logic.
 */
using System;

namespace jalriren.entities
{
    /// <summary>
    /// Promoção recebida na sincronização do motor de promoção.
    /// </summary>
    public class SyncMotorPromocao
    {
        public Guid ID { get; set; }
        /// <summary>
        /// CampanhaID is nullable, so a promotion can arrive without a campaign, while ID is always
        /// a non-null Guid.
        /// </summary>
        public Guid? CampanhaID { get; set; }
        public bool Ativo { get; set; }
        public string Codigo { get; set; }
        public string Descricao { get; set; }
        public string Titulo { get; set; }
        public string TextoPromocional { get; set; }
        public int FormasPgtoPermitidasTipo { get; set; }
        public int LojasPermitidasTipo { get; set; }
        /// <summary>
        /// Nothing here checks that ValidadeDe comes before ValidadeAte.
        /// </summary>
        public DateTime ValidadeDe { get; set; }
        public DateTime ValidadeAte { get; set; }
        public bool Aniversario { get; set; }
        /// <summary>
        /// These values stay set even when Aniversario is false, since nothing here clears them.
        /// </summary>
        public int TipoDescontoAniversario { get; set; }
        public decimal BeneficioAniversario { get; set; }
    }
}
