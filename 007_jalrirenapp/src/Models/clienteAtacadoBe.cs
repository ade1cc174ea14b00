/*
 * Wholesale clients of the clienteAtacado screens (biz.Cliente): one client, its brands, search
 * (paged, counted, top N), save/update with the validation result, the CPF check, the sales
 * analysis with its totals, and the store's default client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.services.core;

namespace jalriren.app.Models
{
    /// <summary>Outcome of a save: valid, or the message of the rule that refused it.</summary>
    public class ResultadoValidacao
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
    }

    /// <summary>One page of a search (Result) and how many records the search finds (TotalRows).</summary>
    public class ResultadoPaginado<T>
    {
        public List<T> Result { get; set; }
        public int TotalRows { get; set; }
    }

    /// <summary>Totals of the client sales analysis.</summary>
    public class TotalizadoresVendasCliente
    {
        public int Clientes { get; set; }
        public decimal ValorCompras { get; set; }
        public decimal QtdeTickets { get; set; }
        public decimal QtdeItens { get; set; }
    }

    public class clienteAtacadoBe
    {
        /// <summary>The client of this code, or null when there is none.</summary>
        public jalriren.entities.Cliente GetCliente(string codigocliente)
        {
            var cliente = jalriren.biz.Cliente.Get(codigocliente);
            return string.IsNullOrEmpty(cliente?.Codigo) ? null : cliente;
        }

        /// <summary>The brands, marked with the client's preferences (HashPromocao); null without the client.</summary>
        public List<Marca> GetClienteMarca(string codigocliente)
        {
            var cliente = GetCliente(codigocliente);
            if (cliente == null)
                return null;

            var hash = cliente.HashPromocao ?? "";
            var marcas = new MarcaService(SistemaCore.Instance.ContaAtual).GetListMarca();
            foreach (var marca in marcas)
                marca.Selected = marca.Ordem <= hash.Length && hash[marca.Ordem - 1] == '1';
            return marcas;
        }

        public Tuple<List<ReportVendasCliente>, TotalizadoresVendasCliente> GetVendasClienteXProdutoXVendedor(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim,
            string nome, string cpf, string telefone, string colecao, string mes, decimal valorMinimo, int qtdeMinima, string grupo, string numeroDias)
        {
            var vendas = jalriren.biz.Cliente.GetVendasClientes(dataCadastro, dataInicio, dataFim, nome, cpf, telefone, colecao, mes,
                valorMinimo.ToString(System.Globalization.CultureInfo.InvariantCulture), qtdeMinima.ToString(), grupo, numeroDias);
            var totais = new TotalizadoresVendasCliente
            {
                Clientes = vendas.Count,
                ValorCompras = vendas.Sum(v => v.ValorCompras),
                QtdeTickets = vendas.Sum(v => v.QtdeTickets),
                QtdeItens = vendas.Sum(v => v.QtdeItens),
            };
            return Tuple.Create(vendas, totais);
        }

        public Tuple<List<ReportVendasCliente>> GetDetalhesVendasClienteXProdutoXVendedor(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim,
            string nome, string cpf, string telefone, string colecao, string mes, decimal valorMinimo, int qtdeMinima, string grupo, string numeroDias, string codigoCliente)
        {
            return Tuple.Create(jalriren.biz.Cliente.GetDetalhesVendaCliente(dataInicio, dataFim, colecao, mes,
                valorMinimo.ToString(System.Globalization.CultureInfo.InvariantCulture), qtdeMinima.ToString(), grupo, numeroDias, codigoCliente));
        }

        /// <summary>The CPF/CNPJ is filled in and its check digits hold.</summary>
        public bool IsValidCPF(string cpf)
        {
            return !string.IsNullOrWhiteSpace(cpf) && CpfCnpjValidator.IsValidCpfCnpj(cpf);
        }

        /// <summary>Saves a new client ("Novo" is the code of a client not yet saved); its code is set on item.</summary>
        public ResultadoValidacao Save(jalriren.entities.Cliente item)
        {
            if (item.Codigo == "Novo")
                item.Codigo = null;
            return Validar(() => jalriren.biz.Cliente.Save(item));
        }

        public ResultadoValidacao Update(jalriren.entities.Cliente item)
        {
            return Validar(() => jalriren.biz.Cliente.Update(item));
        }

        private static ResultadoValidacao Validar(Action salvar)
        {
            try
            {
                salvar();
                return new ResultadoValidacao { IsValid = true };
            }
            catch (BusinessException ex)
            {
                return new ResultadoValidacao { IsValid = false, ErrorMessage = ex.Message };
            }
        }

        public object GetAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte,
            int? mesAniversario, int? idadeDe, int? idadeAte, int take, int skip, string sortexpression)
        {
            var vendedor = jalriren.biz.Vendedor.Get();
            var clientes = jalriren.biz.Cliente.GetAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte,
                vendedor, sortexpression, skip, take);
            return new
            {
                identity = "codigocliente",
                Result = clientes,
                Total = jalriren.biz.Cliente.Count(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, vendedor)
            };
        }

        public int NumberRecordsByName(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte,
            int? mesAniversario, int? idadeDe, int? idadeAte)
        {
            return jalriren.biz.Cliente.Count(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, jalriren.biz.Vendedor.Get());
        }

        public ResultadoPaginado<jalriren.entities.Cliente> GetByCliente(string chave, int skip, int take)
        {
            return new ResultadoPaginado<jalriren.entities.Cliente>
            {
                Result = jalriren.biz.Cliente.GetByCliente(chave, skip, take),
                TotalRows = jalriren.biz.Cliente.GetByCliente(chave).Count,
            };
        }

        public ResultadoPaginado<jalriren.entities.Cliente> GetTopCliente(string chave, int take)
        {
            var clientes = jalriren.biz.Cliente.GetTopCliente(chave, take);
            return new ResultadoPaginado<jalriren.entities.Cliente> { Result = clientes, TotalRows = clientes.Count };
        }

        /// <summary>The store's default client of a sale, or null when none is set.</summary>
        public jalriren.entities.Cliente GetClientePadrao()
        {
            var cliente = jalriren.biz.Cliente.GetClientePadraoVenda();
            return string.IsNullOrEmpty(cliente?.Codigo) ? null : cliente;
        }
    }
}
