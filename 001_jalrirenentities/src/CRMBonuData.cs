/*
 * Holds the "data" object of a bonus payload as Json.NET maps it: each JsonProperty attribute
 * binds a snake_case key to its property, so renaming a property leaves the JSON format unchanged,
 * but editing an attribute string stops that key from matching.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMBonuData
    {
        [JsonProperty("tem_bonus")]
        public bool Tem_Bonus { get; set; }
        [JsonProperty("saldo_bonus")]
        public decimal Saldo_Bonus { get; set; }
        [JsonProperty("produtos")]
        public string Produtos { get; set; }
        [JsonProperty("ids_bonus")]
        public string IDs_Bonus { get; set; }
        [JsonProperty("restricao_horario")]
        public bool Restricao_horario { get; set; }
        [JsonProperty("flag_acumular_bonus")]
        public bool Flag_ACum_Bonus { get; set; }
        [JsonProperty("question_acumular_bonus")]
        public string Question_Acum_Bonus { get; set; }
        [JsonProperty("primeira_data_valida")]
        public string Primeira_data_Valida { get; set; }
        /// <summary>
        /// Stays null when the "historico" key is absent from the JSON, so callers must check it
        /// before iterating.
        /// </summary>
        [JsonProperty("historico")]
        public List<CRMBonusHistorico> CRM_Bonus_Historico { get; set; }
    }
}
