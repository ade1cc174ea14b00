/*
 * A promotion rule received when syncing the promotion engine. It is tied to its engine by
 * MotorPromocaoID and carries five attribute slots plus an integer rule type.
 */
using System;

namespace jalriren.entities
{
    /// <summary>
    /// Regra de promoção recebida na sincronização do motor de promoção.
    /// </summary>
    public class SyncMotorPromocaoRegras
    {
        public Guid ID { get; set; }
        public Guid MotorPromocaoID { get; set; }
        public string Descricao { get; set; }
        /// <summary>
        /// Each of the five slots holds a name, a value and an optional quantity; the quantity is
        /// int?, so a missing count stays null instead of becoming zero.
        /// </summary>
        public string NomeAtributo1 { get; set; }
        public string ValorAtributo1 { get; set; }
        public int? QuantidadeAtributo1 { get; set; }
        public string NomeAtributo2 { get; set; }
        public string ValorAtributo2 { get; set; }
        public int? QuantidadeAtributo2 { get; set; }
        public string NomeAtributo3 { get; set; }
        public string ValorAtributo3 { get; set; }
        public int? QuantidadeAtributo3 { get; set; }
        public string NomeAtributo4 { get; set; }
        public string ValorAtributo4 { get; set; }
        public int? QuantidadeAtributo4 { get; set; }
        public string NomeAtributo5 { get; set; }
        public string ValorAtributo5 { get; set; }
        public int? QuantidadeAtributo5 { get; set; }
        public int TipoRegra { get; set; }
    }
}
