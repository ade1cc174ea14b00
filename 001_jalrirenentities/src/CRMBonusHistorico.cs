/*
 * One entry of the "historico" list; both validity bounds stay raw strings, so no date parsing
 * happens here.
 */
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMBonusHistorico
    {
        [JsonProperty("validade_inicio")]
        public string Valida_Inicio { get; set; }
        [JsonProperty("validade_fim")]
        public string Valida_Fim { get; set; }
        [JsonProperty("valor")]
        public decimal Valor { get; set; }
    }
}
