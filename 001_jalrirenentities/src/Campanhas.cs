/*
 * One campaign record bound to JSON keys by Newtonsoft attributes. Start and end dates stay as
 * unparsed strings, while valor is read as a decimal.
 */
using Newtonsoft.Json;
using System;

namespace jalriren.entities
{
    public class Campanhas
    {
        [JsonProperty("id")]
        public String ID { get; set; }

        [JsonProperty("name")]
        public String Name { get; set; }

        [JsonProperty("texto")]
        public String Texto { get; set; }

        [JsonProperty("valor")]
        public decimal Valor { get; set; }

        [JsonProperty("data_inicio")]
        public String Data_Inicio { get; set; }

        [JsonProperty("data_fim")]
        public String Data_Fim { get; set; }

    }
}
