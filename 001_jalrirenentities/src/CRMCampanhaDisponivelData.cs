/*
 * Inner "data" object listing Campanhas entries under "campanhas"; the list stays null when that
 * key is absent.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriren.entities
{
    public class CRMCampanhaDisponivelData
    {
        [JsonProperty("loja_id")]
        public string Loja_id { get; set; }
        [JsonProperty("campanhas")]
        public List<Campanhas> Campanhas { get; set; }
    }
}
