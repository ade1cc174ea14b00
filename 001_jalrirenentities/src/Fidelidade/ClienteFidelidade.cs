/*
 * A flat record with auto-properties only, which does no validation or formatting of the CPF,
 * phone or address it carries.
 */
using System;

namespace jalriren.entities.Fidelidade
{
    /// <summary>
    /// Cliente como é enviado à API de fidelidade (Cliente/SaveCliente) e lido dela (Cliente/GetCliente).
    /// </summary>
    public class ClienteFidelidade
    {
        public string CodigoCliente { get; set; }
        public string ClienteVarejo { get; set; }
        public string CPF { get; set; }
        /// <summary>
        /// PfPj is a plain bool, so it can never be left unset, unlike ParticipaFidelidade, which
        /// is nullable and stays null until assigned.
        /// </summary>
        public bool PfPj { get; set; }
        public DateTime? Aniversario { get; set; }
        public bool? ParticipaFidelidade { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// The area code is kept apart from the number in Ddd and Telefone.
        /// </summary>
        public string Ddd { get; set; }
        public string Telefone { get; set; }
        public string Endereco { get; set; }
        public string Numero { get; set; }
        public string Bairro { get; set; }
        public string Cidade { get; set; }
        public string Uf { get; set; }
        public string Cep { get; set; }
        public string Pais { get; set; }
    }
}
