/*
 * Reads sale operations from the native salepreset table and maps them to entity objects. Each
 * operation is joined with its Object row for code and name, its COperacaoVenda row for the active
 * flag, and an optional price table. Every lookup wraps the Query text in a subselect and filters
 * on its column aliases, so renaming an alias affects all of them. A second query lists the
 * payment conditions each operation allows, optionally narrowed by operation and condition code. A
 * Manager for the current request is created unless one is passed in.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    /// <summary>
    /// Operações de venda (salepreset) e as condições de pagamento permitidas em cada uma.
    /// </summary>
    public class OperacaoVenda : IOperacaoVenda
    {
        private Manager _manager;

        public OperacaoVenda() : this(new Manager())
        {
        }

        public OperacaoVenda(Manager pManager)
        {
            _manager = pManager;
        }

        private List<jalriren.entities.OperacaoVenda> ConvertData(TableControl source)
        {
            // UsaTabelaPadrao is true only when the row has a price table ID. TabelaPadrao is
            // built either way; when there is no table, it holds whatever ToGuid and ToString make
            // of the null columns.
            var list = source.DataTable.Select().ToList().Select(item => new jalriren.entities.OperacaoVenda()
            {
                ID = item["ID"].ToGuid(),
                Codigo = item["Codigo"]?.ToString().TrimEnd(),
                Nome = item["Nome"]?.ToString().TrimEnd(),
                UsaTabelaPadrao = item["TabelaPreco.ID"] != DBNull.Value && item["TabelaPreco.ID"] != null,
                PermiteAlterarDesconto = item["PermiteAlterarDesconto"].ToBoolean(),
                PermiteAlterarPreco = item["PermiteAlterarPreco"].ToBoolean(),
                PermiteAlterarPrecoBruto = item["PermiteAlterarPreco"].ToBoolean(),
                PermiteAlterarTabelaPreco = item["PermiteAlterarTabelaPreco"].ToBoolean(),
                PermiteCadastrarCliente = item["PermiteCadastrarCliente"].ToBoolean(),
                Desconto = item["Desconto"].ToDouble(),
                LimiteDesconto = item["LimiteDesconto"].ToDouble(),
                LimiteDescontoGerente = item["LimiteDescontoGerente"].ToDouble(),
                LimiteDescontoItem = item["LimiteDescontoItem"].ToDouble(),
                LimiteDescontoItemGerente = item["LimiteDescontoItemGerente"].ToDouble(),
                TabelaPadrao = new entities.TabelaPreco()
                {
                    ID = item["TabelaPreco.ID"].ToGuid(),
                    Codigo = item["TabelaPreco.Codigo"]?.ToString().TrimEnd(),
                    Nome = item["TabelaPreco.Nome"]?.ToString().TrimEnd()
                }
            }).ToList();

            return list;
        }

        private string Query
        {
            get
            {
                // The inner join with COperacaoVenda leaves out presets that have no row there.
                // The left joins keep operations without a price table, with null TabelaPreco
                // columns.
                return @"select
                        [ID] = a.id,
                        [Codigo] = a1.code,
                        [Nome] = a1.name,
                        [Ativo] = b.[Ativo],
                        [PermiteAlterarDesconto] = a.canchangediscount,
                        [PermiteAlterarPreco] = a.canchangeprice,
                        [PermiteAlterarTabelaPreco] = a.canchangepricetable,
                        [PermiteCadastrarCliente] = a.canregistercustomer,
                        [Desconto] = a.discountrate,
                        [LimiteDesconto] = a.limitdiscount,
                        [LimiteDescontoItem] = a.itemlimitdiscount,
                        [LimiteDescontoGerente] = a.managerlimitdiscount,
                        [LimiteDescontoItemGerente] = a.manageritemlimitdiscount,
                        [TabelaPreco.ID] = a.pricetableid,
                        [TabelaPreco.Codigo] = c1.code,
                        [TabelaPreco.Nome] = c1.name
                    from [salepreset] a (nolock)
                        join [object] a1 (nolock) on a1.id = a.id
                        join [COperacaoVenda] b (nolock) on b.[ID] = a.id
                        left join [pricetable] c (nolock) on c.id = a.pricetableid
                        left join [object] c1 (nolock) on c1.id = c.id";
            }
        }

        private string QueryCondicaoPagamento
        {
            get
            {
                // Returns one row per allowed pair of operation and payment condition, carrying
                // the discount percentage for that pair.
                return @"select
                        [OperacaoVenda.Codigo] = a.[OperacaoVenda.Codigo],
                        [OperacaoVenda.Nome] = b1.name,
                        [CondicaoPagamento.Codigo] = a.[CondicaoPagamento.Codigo],
                        [CondicaoPagamento.Nome] = c1.name,
                        [PercentualDesconto] = a.[PercentualDesconto]
                    from [COperacaoVendaCondicaoPagamentoPermitida] a (nolock)
                        join [object] b1 (nolock) on b1.id = a.[OperacaoVenda.ID]
                        join [object] c1 (nolock) on c1.id = a.[CondicaoPagamento.ID]";
            }
        }

        public string GetQueryAll()
        {
            return Query;
        }

        public string GetQueryCondicaoPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento)
        {
            var query = QueryCondicaoPagamento;
            var filtro = string.Empty;

            // Only filled codes add a condition, each starting with ' and '.
            if (!string.IsNullOrWhiteSpace(codigoOperacaoVenda)) filtro += " and [OperacaoVenda.Codigo] = @codigoOperacaoVenda";
            if (!string.IsNullOrWhiteSpace(codigoCondicaoPagamento)) filtro += " and [CondicaoPagamento.Codigo] = @codigoCondicaoPagamento";
            // Substring(5) removes the five characters of the first ' and '. With both codes the
            // result is 'select * from (...) as sw where [OperacaoVenda.Codigo] =
            // @codigoOperacaoVenda and [CondicaoPagamento.Codigo] = @codigoCondicaoPagamento'.
            // With neither, the bare query is returned.
            if (!string.IsNullOrWhiteSpace(filtro)) query = $"select * from ({query}) as sw where {filtro.Substring(5)}";

            return query;
        }

        public jalriren.entities.OperacaoVenda Get(string codigo)
        {
            var query = $"select * from ({Query}) as sub where [Codigo] = @codigo";
            // Returns null when no operation has that code. If codes repeat, the first row
            // returned wins.
            var result = ConvertData(_manager.SqlQuery(query, new PairColumnValue("@codigo", codigo))).FirstOrDefault();
            return result;
        }

        public List<jalriren.entities.OperacaoVenda> GetAll()
        {
            var query = $"select * from ({Query}) as sub";
            var list = ConvertData(_manager.SqlQuery(query));
            return list;
        }

        public List<jalriren.entities.OperacaoVenda> GetOperacoesValidas()
        {
            // Keeps only operations whose COperacaoVenda row has Ativo = 1.
            var query = $"select * from ({Query}) as sub where [Ativo] = 1";
            var list = ConvertData(_manager.SqlQuery(query));
            return list;
        }

        public List<CondicaoPagamentoOperacaoVenda> GetCondicoesPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento)
        {
            var query = $"select * from ({GetQueryCondicaoPagamento(codigoOperacaoVenda, codigoCondicaoPagamento)}) as sub";
            // Both parameters are always passed, even when the built query leaves one out because
            // its code was blank.
            var table = _manager.SqlQuery(query,
                new PairColumnValue("@codigoOperacaoVenda", codigoOperacaoVenda),
                new PairColumnValue("@codigoCondicaoPagamento", codigoCondicaoPagamento));

            var list = table.DataTable.Select().ToList().Select(item => new CondicaoPagamentoOperacaoVenda
            {
                OperacaoVenda = new jalriren.entities.OperacaoVenda
                {
                    Codigo = item["OperacaoVenda.Codigo"]?.ToString().TrimEnd(),
                    Nome = item["OperacaoVenda.Nome"]?.ToString().TrimEnd()
                },
                CondicaoPagamento = new jalriren.entities.CondicaoPagamento
                {
                    Codigo = item["CondicaoPagamento.Codigo"]?.ToString().TrimEnd(),
                    Nome = item["CondicaoPagamento.Nome"]?.ToString().TrimEnd()
                },
                Desconto = item["PercentualDesconto"].ToDouble()

            }).ToList();

            return list;
        }
    }
}
