/*
 * Queries retail sales in CVendaVarejo joined to their orders, invoices, items and products. One
 * method follows a fiscal document key to the order code, one sums sold and exchanged quantities
 * and values per seller and product line for the config store, and one returns an order's pin code
 * data for an invoice number and series. Each call runs a single parameterized query through the
 * shared manager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    public partial class Venda
    {
        /// <summary>Código do pedido de origem da venda cuja nota (NFC-e/SAT) tem a chave informada.</summary>
        public string GetNumeroPedidoOrigemByChaveNFE(string chave)
        {
            // top 1 has no order by, so when several orders point to the same sale the code
            // returned is whichever row the server yields first.
            var query = @"select top 1 b.[Codigo]
                    from [CVendaVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on b.[VendaVarejo.ID] = a.[ID]
                        join [Invoice] c (nolock) on c.[ID] = a.[NotaFiscal.ID]
                    where c.[eDocKey] = @chave";

            return _manager.SqlQueryUniq(query, new PairColumnValue("@chave", chave));
        }

        /// <summary>Vendas e trocas do período agrupadas por vendedor e linha do produto.</summary>
        public List<VendaLinha> GetItensLinha(DateTime? emissaoDe, DateTime? emissaoAte, string linha, string vendedor, bool troca)
        {
            // The sign of the item quantity splits the two sides: positive rows count as sales,
            // negative rows as exchanges, whose quantity and value are negated so both sums come
            // out positive. Only sales with Status 1 and items not cancelled count; a null @linha
            // or @vendedor switches that filter off.
            var query = @"select
                        [Vendedor] = a.[Vendedor.Contato.Nome],
                        [Linha] = c.[Linha.Nome],
                        [QuantidadeVendida] = sum(case when a.[Quantidade] > 0 then a.[Quantidade] else 0 end),
                        [QuantidadeTroca] = sum(case when a.[Quantidade] < 0 then -a.[Quantidade] else 0 end),
                        [ValorVendido] = sum(case when a.[Quantidade] > 0 then a.[ValorTotal] else 0 end),
                        [ValorTroca] = sum(case when a.[Quantidade] < 0 then -a.[ValorTotal] else 0 end)
                    from [CItemVendaVarejo] a (nolock)
                        join [CVendaVarejo] b (nolock) on b.[ID] = a.[VendaVarejo.ID]
                        join [CProduto] c (nolock) on c.[ID] = a.[SKU.Produto.ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Status] = 1
                        and a.[IndicaCancelado] = 0
                        and b.[Emissao] between @emissaoDe and @emissaoAte
                        and (@linha is null or c.[Linha.Nome] = @linha)
                        and (@vendedor is null or a.[Vendedor.Contato.Nome] = @vendedor)
                    group by a.[Vendedor.Contato.Nome], c.[Linha.Nome]";

            var data = _manager.SqlQuery(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@emissaoDe", emissaoDe ?? DateTime.Today),
                new PairColumnValue("@emissaoAte", emissaoAte ?? DateTime.Today),
                new PairColumnValue("@linha", string.IsNullOrWhiteSpace(linha) ? null : linha),
                new PairColumnValue("@vendedor", string.IsNullOrWhiteSpace(vendedor) ? null : vendedor));

            // With troca set, Total is sales minus exchanges: 3 units sold for 300 and 1 returned
            // for 100 gives 200; without it Total stays 300. Quantidade holds sold units only,
            // whatever troca is.
            return data.DataTable.Select().ToList().Select(item => new VendaLinha
            {
                Total = item["ValorVendido"].ToDecimal() - (troca ? item["ValorTroca"].ToDecimal() : 0),
                Quantidade = item["QuantidadeVendida"].ToInt32(),
                QuantidadeTrocas = item["QuantidadeTroca"].ToInt32(),
                Vendedor = item["Vendedor"].ToString()?.TrimEnd(),
                Linha = item["Linha"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        /// <summary>Pin code do pedido da venda da nota informada: (pin code, impresso, CPF do cliente).</summary>
        public Tuple<string, string, string> GetPinCodeVendaByNF(string nfnumero, string nfserie, string codigoFilial)
        {
            var query = @"select top 1 d.[PinCode], d.[PinCodeImpresso], e.[CPF]
                    from [CVendaVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on b.[VendaVarejo.ID] = a.[ID]
                        join [RetailOrder] d (nolock) on d.[ID] = b.[ID]
                        left join [CContato] e (nolock) on e.[ID] = a.[Cliente.Contato.ID]
                    where a.[Filial.CodigoLoja] = @codigoFilial
                        and a.[NotaFiscal.Codigo] = @numero
                        and a.[NotaFiscal.Serie.Codigo] = @serie";

            // The store code comes from the argument here, not from the manager's config as in
            // GetItensLinha.
            var collection = _manager.SqlQuery(query,
                new PairColumnValue("@codigoFilial", codigoFilial),
                new PairColumnValue("@numero", nfnumero),
                new PairColumnValue("@serie", nfserie)).DataTable;

            // Only the first row is read; when no sale matches, Rows[0] throws rather than
            // returning null. CPF comes from a left join, so a sale without a customer contact
            // yields an empty CPF string.
            var row = collection.Rows[0];
            return new Tuple<string, string, string>(row[0].ToString(), row[1].ToString(), row[2].ToString());
        }
    }
}
