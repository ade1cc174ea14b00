/*
 * Declares client lookups, paged searches, sales reports and two save paths. Count and GetAll take
 * the same twelve filter parameters in the same order, and GetAll adds sort, skip and take. A
 * caller can size a page list with Count and then fetch each page with GetAll. The two converter
 * properties are get-only and map string keys to Genero and TipoTelefone values.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using jalriren.entities;

namespace jalriren.data
{
    public interface ICliente
    {
        /// <summary>
        /// The property is get-only, so callers cannot replace the dictionary. The Dictionary
        /// indexer throws KeyNotFoundException for a missing key, so TryGetValue suits keys that
        /// may be absent.
        /// </summary>
        Dictionary<string, Genero> GeneroConverter { get; }
        Dictionary<string, TipoTelefone> TipoTelefoneConverter { get; }

        /// <summary>
        /// Minimum value, minimum quantity and day count are strings here, not numbers, so numeric
        /// input is passed as text. Both date bounds are nullable.
        /// </summary>
        List<ReportVendasCliente> GetDetalhesVendaCliente(DateTime? dataInicio, DateTime? dataFim, string colecao,
            string mes,
            string valorMinimo, string qtdeMinima, string grupo,
            string numeroDias, string codigoCliente);

        /// <summary>
        /// Has the same string-typed numeric filters as GetDetalhesVendaCliente, plus name, cpf,
        /// telefone and a nullable registration date.
        /// </summary>
        List<ReportVendasCliente> GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim,
            string nome, string cpf,
            string telefone, string colecao, string mes, string valorMinimo,
            string qtdeMinima, string grupo, string numeroDias);

        int Count(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe,
            DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial,
            string actFilial);

        Cliente Get(string codigocliente);
        void SetParticipaFidelidade(string codigo, bool participa);

        /// <summary>
        /// Paging follows skip and take. For example, take 10 with skip 20 asks for the third page
        /// of ten rows.
        /// </summary>
        List<Cliente> GetAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero,
            DateTime? ultimaCompraDe,
            DateTime? ultimaCompraAte,
            int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial,
            string sortexpression, int skip, int take);

        List<Cliente> GetByCliente(string chave);
        /// <summary>
        /// This is the paged form of the overload above, with the same skip and take meaning as
        /// GetAll.
        /// </summary>
        List<Cliente> GetByCliente(string chave, int skip, int take);
        Cliente GetByCPF(string cpf);
        string GetNewCodCli();

        /// <summary>
        /// Returns a string. Most fields are plain strings, while aniversario, pfPj, statusCadastro
        /// and fidelidade are nullable so they can be left unset.
        /// </summary>
        string SaveCustomer(string codigo, string nome, string apelido, string cartaoAfinidade, string cpf, string rg,
            string cep, string endereco,
            string complemento, string numero, string bairro, string cidade, string ddd, string telefone, string dddfax,
            string fax, string dddCelular, string celular, string email, string profissao,
            string tipoVarejo, DateTime? aniversario, string observacao, string uf, string estadoCivil, string sexo,
            string tipoTelefone, bool? pfPj,
            string tipoLogradouro, int? statusCadastro, bool? fidelidade);

        /// <summary>
        /// Takes the same parameters in the same order as SaveCustomer, so a call can move between
        /// the two unchanged.
        /// </summary>
        string SaveCustomerExterno(string codigo, string nome, string apelido, string cartaoAfinidade, string cpf,
            string rg, string cep, string endereco,
            string complemento, string numero, string bairro, string cidade, string ddd, string telefone, string dddfax,
            string fax, string dddCelular, string celular, string email, string profissao,
            string tipoVarejo, DateTime? aniversario, string observacao, string uf, string estadoCivil, string sexo,
            string tipoTelefone, bool? pfPj,
            string tipoLogradouro, int? statusCadastro, bool? fidelidade);

        List<Cliente> GetTopCliente(string chave, int take);
    }
}
