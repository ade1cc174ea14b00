/*
 * Declares what a data layer must provide for sales (Venda) and their items: lookups, filtered
 * counts and lists, cancellation and seller reassignment. A sale is found by ticket plus sale
 * date, by NF key, or by pedido alone. Most listing methods share one set of eleven filters,
 * running from chaves to codigoVendedor, so the same criteria can drive a count, a list, a
 * per-seller list or an item list.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;

namespace jalriren.data
{
    public interface IVenda
    {
        Venda GetByChaveNF(string chavenf);

        string GetNumeroPedidoOrigemByChaveNFE(string chave);

        List<ItemVenda> GetItensTroca(string ticket, DateTime data_venda);

        /// <summary>
        /// Takes exactly the filters of the GetAll overloads, so its result can size the pages
        /// requested through skip and take.
        /// </summary>
        int Count(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, DateTime? emissaoAte, 
            decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor);

        /// <summary>
        /// Looks up a single sale by ticket and sale date; the other Get overload needs only the
        /// pedido string.
        /// </summary>
        Venda Get(string ticket, DateTime data_venda);

        List<Venda> GetAll(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, DateTime? emissaoAte, 
            decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor);

        /// <summary>
        /// Paged form of the list: the same filters, plus a sort expression and the skip and take
        /// that choose the slice returned.
        /// </summary>
        List<Venda> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, 
            DateTime? emissaoAte, 
            decimal? totalDe, 
            decimal? totalAte, 
            string ticket, string codigoTerminal, 
            string periodo, string codigoVendedor, 
            string sortexpression, 
            int skip, 
            int take);

        List<Venda> GetByVendor(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, 
            DateTime? emissaoAte, 
            decimal? totalDe, 
            decimal? totalAte, 
            string ticket, string codigoTerminal, 
            string periodo, string codigoVendedor);

        List<Venda> GetByVendorComTrocas(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, 
            DateTime? emissaoAte, 
            decimal? totalDe, 
            decimal? totalAte, 
            string ticket, string codigoTerminal, 
            string periodo, string codigoVendedor);


        List<Venda> GetAllVendedores(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, 
            DateTime? emissaoAte, 
            decimal? totalDe, 
            decimal? totalAte, 
            string ticket, string codigoTerminal, 
            string periodo, string codigoVendedor);

        List<ItemVenda> GetItens(string ticket, DateTime data_venda);

        List<ItemVenda> GetItens(string chaves, string cpf, int? status, 
            DateTime? emissaoDe, 
            DateTime? emissaoAte, 
            decimal? totalDe, 
            decimal? totalAte, 
            string ticket, string codigoTerminal, 
            string periodo, string codigoVendedor);

        /// <summary>
        /// Unlike the other item queries, this one filters by date range, linha and vendedor, with
        /// a flag for trocas.
        /// </summary>
        List<VendaLinha> GetItensLinha(DateTime? emissaoDe, DateTime? emissaoAte, string linha, string vendedor, bool troca);

        bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial);
        /// <summary>
        /// A call with three arguments binds to the overload above, because C# prefers the
        /// candidate that needs no default value filled in.
        /// </summary>
        bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial, string idEquipamento = null);
        bool CancelarVendaByTicket(string ticket, DateTime codigoFilial, string motivo);

        List<Consolidado> GetConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor);

        void ChangeVendorItem(Venda venda, ItemVenda itemVenda, Vendedor vendedor);

        void ChangeVendor(Venda venda, Vendedor vendedor);

        Venda Get(string pedido);

        void RemoveVendorItem(Venda venda);

        /// <summary>
        /// Looks up a sale by NF number, series and branch code, and returns three strings as one
        /// tuple.
        /// </summary>
        Tuple<String, String, String> GetPinCodeVendaByNF(String nfnumero, String nfserie, String codigoFilial);
    }
}
