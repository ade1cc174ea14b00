/*
 * Clients of the Cliente screens (biz.Cliente): search with a filter of named parameters (paged,
 * counted, top N), one client by code or CPF/CNPJ (Now.Cliente), save/update, the CPF/CNPJ check,
 * the client sales analysis, and the lists the client form offers (marital states, sexes).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using jalriren.entities;

namespace jalriren.services.core
{
    /// <summary>A named filter value, as the screens send them (Key = "Chaves", "Cpf", ...).</summary>
    public class Parameter
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Filter of a search: its parameters and the sort expression.</summary>
    public class Filter<T>
    {
        public bool Started { get; set; }
        public string SortExpression { get; set; }
        public List<Parameter> Attributes { get; set; } = new List<Parameter>();

        public string Get(string key)
        {
            return Attributes.LastOrDefault(a => a.Key == key)?.Value;
        }
    }

    /// <summary>One page of a search (Itens) and the total it counts (Count).</summary>
    public class FilterResult
    {
        public List<object> Itens { get; set; } = new List<object>();
        public int Count { get; set; }
    }

    /// <summary>The record as it stands now, read from the store.</summary>
    public static class Now
    {
        /// <summary>The client of this code or CPF/CNPJ; an empty client when there is none.</summary>
        public static jalriren.entities.Cliente Cliente(string chave)
        {
            if (string.IsNullOrWhiteSpace(chave))
                return new jalriren.entities.Cliente();
            var cliente = jalriren.biz.Cliente.Get(chave);
            if (cliente == null || string.IsNullOrEmpty(cliente.Codigo))
                cliente = jalriren.biz.Cliente.GetByCPF(chave.Replace(".", "").Replace("-", "").Replace("/", ""));
            return cliente ?? new jalriren.entities.Cliente();
        }
    }

    public class ClienteService
    {
        private readonly Conta conta;

        public ClienteService(Conta conta)
        {
            this.conta = conta;
        }

        /// <summary>The page skip/take of the clients the filter finds (none when take is 0) and their total.</summary>
        public FilterResult GetAll(int skip, int take, Filter<jalriren.entities.Cliente> filter)
        {
            string chaves = filter.Get("Chaves"), codigo = filter.Get("Codigo"), cpf = filter.Get("Cpf"), fone = filter.Get("Fone");
            Genero? genero = filter.Get("Genero") == null ? (Genero?)null : (Genero)int.Parse(filter.Get("Genero"));
            DateTime? ultimaCompraDe = Data(filter.Get("UltimaCompraDe"));
            DateTime? ultimaCompraAte = Data(filter.Get("UltimaCompraAte"));
            int? mesAniversario = Inteiro(filter.Get("MesAniversario"));
            int? idadeDe = Inteiro(filter.Get("IdadeDe"));
            int? idadeAte = Inteiro(filter.Get("IdadeAte"));
            var vendedor = jalriren.biz.Vendedor.Get();

            var result = new FilterResult();
            result.Count = jalriren.biz.Cliente.Count(chaves, codigo, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, vendedor);
            if (take > 0)
                result.Itens.AddRange(jalriren.biz.Cliente.GetAll(chaves, codigo, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, vendedor, filter.SortExpression, skip, take));
            return result;
        }

        /// <summary>The first take clients whose name/code/CPF match the keys.</summary>
        public FilterResult GetTop(int take, Filter<jalriren.entities.Cliente> filter)
        {
            var result = new FilterResult();
            result.Itens.AddRange(jalriren.biz.Cliente.GetTopCliente(filter.Get("Chaves"), take));
            result.Count = result.Itens.Count;
            return result;
        }

        public jalriren.entities.Cliente Get(string codigo)
        {
            return jalriren.biz.Cliente.Get(codigo);
        }

        public jalriren.entities.Cliente SalvarCliente(jalriren.entities.Cliente cliente)
        {
            return jalriren.biz.Cliente.Save(cliente);
        }

        public jalriren.entities.Cliente AtualizarCliente(jalriren.entities.Cliente cliente)
        {
            return jalriren.biz.Cliente.Update(cliente);
        }

        /// <summary>
        /// Checks the CPF (11 digits) or CNPJ (14 digits) given as Codigo; returns the client
        /// registered under it, or the one given when none is. An invalid number fails.
        /// </summary>
        public jalriren.entities.Cliente ValidarCpfECnpj(jalriren.entities.Cliente cliente)
        {
            var numero = (cliente.Codigo ?? "").Trim().Replace(".", "").Replace("-", "").Replace("/", "");
            bool valido = numero.Length == 14 ? jalriren.biz.Cliente.CheckCNPJ(numero) : jalriren.biz.Cliente.CheckCPF(numero);
            if (!valido)
                throw new BusinessException("CPF/CNPJ inválido.");
            return jalriren.biz.Cliente.GetByCPF(numero) ?? cliente;
        }

        public List<ReportVendasCliente> GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias)
        {
            return jalriren.biz.Cliente.GetVendasClientes(dataCadastro, dataInicio, dataFim, nome, cpf, telefone, colecao, mes, valorMinimo, qtdeMinima, grupo, numeroDias);
        }

        public List<ReportVendasCliente> GetDetalhesVendasCliente(DateTime? dataInicio, DateTime? dataFim, string colecao, string mes, float valorMinimo, int qtdeMinima, string grupo, int numeroDias, string codigoCliente)
        {
            return jalriren.biz.Cliente.GetDetalhesVendaCliente(dataInicio, dataFim, colecao, mes, valorMinimo.ToString(CultureInfo.InvariantCulture),
                qtdeMinima.ToString(), grupo, numeroDias.ToString(), codigoCliente);
        }

        private static DateTime? Data(string valor)
        {
            return valor == null ? (DateTime?)null : DateTime.Parse(valor, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static int? Inteiro(string valor)
        {
            return valor == null ? (int?)null : int.Parse(valor);
        }
    }

    /// <summary>The choices of the client form's lists: value and text.</summary>
    public static class CategoriasHelper
    {
        public static List<object> GetEstadoCivil()
        {
            return Enum.GetValues(typeof(EstadoCivil)).Cast<EstadoCivil>().Select(e => (object)new { Value = (int)e, Text = e.ToString() }).ToList();
        }

        public static List<object> GetSexo()
        {
            return Enum.GetValues(typeof(Genero)).Cast<Genero>().Select(e => (object)new { Value = (int)e, Text = e.ToString() }).ToList();
        }
    }
}
