/*
 * Holds a campaign's data as public get/set properties with no logic, validation or constructor,
 * so the class itself enforces no consistency between fields such as DataInicio and DataTermino.
 */
using System;
using jalriren.entities;

namespace jalriren.entities
{
    public class Campanha
    {
        public Guid ID { get; set; }
        public string Codigo { get; set; }
        public string Nome { get; set; }
        public DateTime DataInicio { get; set; }
        public DateTime DataTermino { get; set; }
        public bool Ativa { get; set; }
        /// <summary>
        /// TipoCredito is a plain int with no range check, so any integer can be stored, and it
        /// reads 0 when never set.
        /// </summary>
        public int TipoCredito { get; set; }
        /// <summary>
        /// ValorNivel1 to ValorNivel5 are five separate decimals rather than a collection, and each
        /// reads 0 when never set.
        /// </summary>
        public decimal ValorNivel1 { get; set; }
        public decimal ValorNivel2 { get; set; }
        public decimal ValorNivel3 { get; set; }
        public decimal ValorNivel4 { get; set; }
        public decimal ValorNivel5 { get; set; }
        /// <summary>
        /// The audit dates and IDs are non-nullable, so they always hold a value even when never
        /// assigned.
        /// </summary>
        public DateTime CriadoEm { get; set; }
        public Guid CriadoPorID { get; set; }
        public DateTime ModificadoEm { get; set; }
        public Guid ModificadoPorID { get; set; }
        public bool Restrita { get; set; }
        public string Regras { get; set; }
        public string SubTitulo { get; set; }
        public string Texto { get; set; }
        public string Foto { get; set; }
        /// <summary>
        /// Only NotificarEm and Avaliacao are nullable here, so unlike the other date and number
        /// fields they can hold no value at all.
        /// </summary>
        public DateTime? NotificarEm { get; set; }
        public bool ConsumidoresNotificados { get; set; }
        public string url { get; set; }
        public bool EnvioSMS { get; set; }
        public bool EnvioEmail { get; set; }
        public string TextoNotificacao { get; set; }
        public int? Avaliacao { get; set; }
        public string MensagemEmail { get; set; }
        public string MensagemSms { get; set; }
        public string Assunto { get; set; }
    }
}
