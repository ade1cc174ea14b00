/*
 * Reads sales operations and their payment conditions from the store database and maps the
 * returned rows into entity objects. Each public read builds a SQL string from one of the private
 * query properties, usually wraps it in an outer select, runs it through the Manager's SqlQuery
 * and converts the resulting table rows. ConvertData is shared by the single, full and
 * valid-operation reads, while the payment-condition read maps its own smaller column set. The
 * Manager given at construction is the only state, and it also supplies the store code used by the
 * valid-operations query.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.libvloja
{
    public class OperacaoVenda : IOperacaoVenda
    {
        /// <summary>
        /// Runs every query and supplies Config.CodLoja for the store filter.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Creates its own Manager; the other overload lets a caller pass one in.
        /// </summary>
        public OperacaoVenda() : this(new Manager())
        {
        }

        public OperacaoVenda(Manager pManager)
        {
            _manager = pManager;
        }

        private List<jalriren.entities.OperacaoVenda> ConvertData(TableControl source)
        {
            var list = source.DataTable.Select().ToList().Select(item => new jalriren.entities.OperacaoVenda()
            {
                Codigo = item["OPERACAO_VENDA"]?.ToString().TrimEnd(),
                Nome = item["DESC_OPERACAO_VENDA"]?.ToString().TrimEnd(),
                UsaTabelaPadrao = item["USA_TABELA_PADRAO"].ToBoolean(),
                PermiteAlterarDesconto = item["ALTERA_DESCONTO"].ToBoolean(),
                PermiteAlterarPreco = item["ALTERA_PRECO"].ToBoolean(),
                PermiteAlterarPrecoBruto = item["ALTERA_PRECO_BRUTO"].ToBoolean(),
                PermiteAlterarTabelaPreco = item["ALTERA_TABELA"].ToBoolean(),
                PermiteCadastrarCliente = item["CADASTRA_CLIENTE"].ToBoolean(),
                Desconto = item["DESCONTO_OPERACAO"].ToDouble(),
                LimiteDesconto = item["LIMITE_DESCONTO"].ToDouble(),
                LimiteDescontoGerente = item["LIMITE_DESCONTO_GERENTE"].ToDouble(),
                LimiteDescontoItem = item["LIMITE_DESCONTO_ITEM"].ToDouble(),
                LimiteDescontoItemGerente = item["LIMITE_DESCONTO_ITEM_GERENTE"].ToDouble(),
                TabelaPadrao = new entities.TabelaPreco()
                {
                    Codigo = item["CODIGO_TAB_PRECO"]?.ToString().TrimEnd(),
                    Nome = item["TABELA"]?.ToString().TrimEnd(),
                    Moeda = item["MOEDA"]?.ToString().TrimEnd(),
                }
            }).ToList();

            return list;
        }

        private string Query
        {
            get
            {
                // The left join keeps operations that have no matching price table, leaving TABELA
                // and MOEDA null for them.
                return @"SELECT
                        A.*,
						B.TABELA,
						B.MOEDA
	                    FROM LOJA_OPERACOES_VENDA A
                            LEFT JOIN TABELAS_PRECO B ON A.CODIGO_TAB_PRECO = B.CODIGO_TAB_PRECO";
            }
        }

        private string QueryOperacoesValidas
        {
            get
            {
                // Because AND binds before OR, a row passes when it is active and linked to the
                // current store, or when the store has no rows at all in LOJA_OPERACAO_FILIAL, in
                // which case every operation passes.
                return $@"SELECT
	                                        A.*,
	                                        B.TABELA,
	                                        B.MOEDA
                                        FROM LOJA_OPERACOES_VENDA A
                                            LEFT JOIN TABELAS_PRECO B ON A.CODIGO_TAB_PRECO = B.CODIGO_TAB_PRECO
                                        WHERE A.OPERACAO_INATIVA = '0' AND 
	                                        EXISTS (SELECT TOP (1) 1 FROM LOJA_OPERACAO_FILIAL WHERE OPERACAO_VENDA = A.OPERACAO_VENDA and CODIGO_FILIAL = '{_manager.Config.CodLoja}') OR
	                                        (SELECT COUNT(0) FROM LOJA_OPERACAO_FILIAL WHERE CODIGO_FILIAL = '{_manager.Config.CodLoja}') = 0";
            }
        }

        private string QueryCondicaoPagamento
        {
            get
            {
                // Inner joins return only pairs whose operation and payment form both exist.
                return @"SELECT B.OPERACAO_VENDA, B.DESC_OPERACAO_VENDA, C.COD_FORMA_PGTO, C.FORMA_PGTO, A.DESCONTO_PGTO
	                    FROM LOJA_OPERACOES_PGTOS A
		                    JOIN LOJA_OPERACOES_VENDA B ON A.OPERACAO_VENDA = B.OPERACAO_VENDA 
		                    JOIN LOJA_FORMAS_PGTO C ON A.COD_FORMA_PGTO = C.COD_FORMA_PGTO";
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

            // Each filter starts with " and " and has its single quotes doubled before being
            // embedded.
            if (!string.IsNullOrWhiteSpace(codigoOperacaoVenda)) filtro += $" and OPERACAO_VENDA = '{codigoOperacaoVenda.Replace("'", "''")}'";
            if (!string.IsNullOrWhiteSpace(codigoCondicaoPagamento)) filtro += $" and COD_FORMA_PGTO = '{codigoCondicaoPagamento.Replace("'", "''")}'";
            // Substring(5) strips the leading " and " of the first filter. With only payment code
            // 01, the filter becomes " and COD_FORMA_PGTO = '01'" and the where clause becomes
            // "COD_FORMA_PGTO = '01'". The outer select lets the filters use the projected column
            // names without table aliases. With no filters, the base query is returned unchanged.
            if (!string.IsNullOrWhiteSpace(filtro)) query = $"select * from ({query}) as sw where {filtro.Substring(5)}";

            return query;
        }

        public jalriren.entities.OperacaoVenda Get(string codigo)
        {
            // A null code is interpolated as empty, so the comparison is against ''.
            // FirstOrDefault returns null when no row matches.
            var query = $"select * from ({Query}) as sub where operacao_venda = '{codigo?.Replace("'", "''")}'";
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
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
            // The valid-operations query is wrapped in an outer select so its combined WHERE stays
            // grouped inside the subquery.
            var query = $"select * from ({QueryOperacoesValidas}) as sub";
            var list = ConvertData(_manager.SqlQuery(query));
            return list;
        }

        public List<CondicaoPagamentoOperacaoVenda> GetCondicoesPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento)
        {
            // Only the operation and payment-form codes and names, plus the payment discount, are
            // filled in. The other operation fields keep their defaults.
            var query = $"select * from ({GetQueryCondicaoPagamento(codigoOperacaoVenda, codigoCondicaoPagamento)}) as sub";
            var table = _manager.SqlQuery(query);

            var list = table.DataTable.Select().ToList().Select(item => new CondicaoPagamentoOperacaoVenda
            {
                OperacaoVenda = new jalriren.entities.OperacaoVenda
                {
                    Codigo = item["OPERACAO_VENDA"]?.ToString().TrimEnd(),
                    Nome = item["DESC_OPERACAO_VENDA"]?.ToString().TrimEnd()
                },
                CondicaoPagamento = new jalriren.entities.CondicaoPagamento
                {
                    Codigo = item["COD_FORMA_PGTO"]?.ToString().TrimEnd(),
                    Nome = item["FORMA_PGTO"]?.ToString().TrimEnd()
                },
                Desconto = item["DESCONTO_PGTO"].ToDouble()

            }).ToList();

            return list;
        }
    }
}
