/*
 * Loads, creates and edits complementary invoices stored in LOJA_NF_COMPLEMENTAR, together with
 * their items and per-item taxes. Each GetQuery method builds a SELECT text, and the matching
 * ConvertData method maps its rows to entities. Get and GetByOrigem chain these in order: the
 * header, then the items by header ID, then the taxes by item ID with one query per item. Create
 * runs LX_PREPARE_NF_COMPLEMENTAR for an origin invoice and reloads the result through Get.
 * SaveItens and SaveImposto update amounts in place, and GenerateNFe runs LX_GERAR_NF_COMPLEMENTAR
 * for a header. Strings are formatted into the SQL through EscapeSql, and decimals use invariant
 * culture.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System.Globalization;

namespace jalriren.nativedata
{
    public partial class NotaFiscalComplementar : INotaFiscalComplementar
    {
        /// <summary>
        /// Shared by every query in the instance; the parameterless constructor builds it from
        /// HttpContext.Current.
        /// </summary>
        private readonly Manager _manager;

        public NotaFiscalComplementar()
            : this(new Manager(HttpContext.Current))
        {
        }

        public NotaFiscalComplementar(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes so a value fits inside a '...' literal; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The inner join means a header appears only if its origin invoice exists with the same
        /// number, series and branch. The generated invoice is left-joined on the generated number
        /// and series but on the origin's branch. When nothing matches, the generated invoice's
        /// columns come back null.
        /// </summary>
        public string GetQuery(string id)
        {
            string queryResult = string.Format(@"
                SELECT
	                 LNFC.ID
                    ,LNFC.FILIAL_NF_ORIGEM
	                ,LNFC.NF_NUMERO_ORIGEM
	                ,LNFC.SERIE_NF_ORIGEM
	                ,LNFC.DATA_CRIACAO
	                ,LNFC.DATA_EMISSAO
	                ,LNF_GERADO.CODIGO_FILIAL AS NF_FILIAL_GERADO
	                ,LNF_GERADO.NF_NUMERO AS NF_NUMERO_GERADO
	                ,LNF_GERADO.SERIE_NF AS NF_SERIE_GERADO
	                ,LNF_GERADO.STATUS_NFE AS NF_STATUS_GERADO
                    ,LNFC.OBS
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.ID = '{0}'
            ", EscapeSql(id));
            return queryResult;
        }

        /// <summary>
        /// The argument order differs from the placeholder order: numero fills {0}, codigo
        /// (compared with SERIE_NF_ORIGEM) fills {1}, and filial fills {2}. Every complement of
        /// that origin invoice is returned, not just one.
        /// </summary>
        public string GetQueryByOrigem(string filial, string numero, string codigo)
        {
            string queryResult = string.Format(@"
                SELECT
	                 LNFC.ID
                    ,LNFC.FILIAL_NF_ORIGEM
	                ,LNFC.NF_NUMERO_ORIGEM
	                ,LNFC.SERIE_NF_ORIGEM
	                ,LNFC.DATA_CRIACAO
	                ,LNFC.DATA_EMISSAO
	                ,LNF_GERADO.CODIGO_FILIAL AS NF_FILIAL_GERADO
	                ,LNF_GERADO.NF_NUMERO AS NF_NUMERO_GERADO
	                ,LNF_GERADO.SERIE_NF AS NF_SERIE_GERADO
	                ,LNF_GERADO.STATUS_NFE AS NF_STATUS_GERADO
                    ,LNFC.OBS
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.NF_NUMERO_ORIGEM = '{0}'
                AND LNFC.SERIE_NF_ORIGEM = '{1}'
                AND FILIAL_NF_ORIGEM = '{2}'
            ", EscapeSql(numero), EscapeSql(codigo), EscapeSql(filial));
            return queryResult;
        }

        /// <summary>
        /// Selects the items whose ID_NF_COMPLEMENTAR equals the header ID. Their ID column is the
        /// key that GetQueryImpostoItem and SaveItens use.
        /// </summary>
        public string GetQueryItem(string nfComplementar)
        {
            string queryResult = string.Format(@"
                SELECT
	                 LNFCI.ID
	                ,LNFCI.ITEM_IMPRESSAO
	                ,LNFCI.SUB_ITEM_TAMANHO
	                ,LNFCI.DESCRICAO_ITEM
	                ,LNFCI.QTDE_ITEM
	                ,LNFCI.CODIGO_ITEM
	                ,LNFCI.UNIDADE
	                ,LNFCI.VALOR_ITEM
	                ,LNFCI.PRECO_UNITARIO
	                ,LNFCI.PORCENTAGEM_ITEM_RATEIO
	                ,LNFCI.DESCONTO_ITEM
	                ,LNFCI.PESO
	                ,LNFCI.CODIGO_FISCAL_OPERACAO
	                ,LNFCI.ID_EXCECAO_IMPOSTO
                FROM [DBO].[LOJA_NF_COMPLEMENTAR_ITEM] LNFCI
                WHERE LNFCI.ID_NF_COMPLEMENTAR = '{0}'
            ", EscapeSql(nfComplementar));
            return queryResult;
        }

        /// <summary>
        /// The inner join with CTB_LX_IMPOSTO_TIPO supplies the tax name, so a tax row whose
        /// ID_IMPOSTO has no type row is left out.
        /// </summary>
        public string GetQueryImpostoItem(string itemId)
        {
            string queryResult = string.Format(@"
                SELECT
	                 LNCI.ITEM_IMPRESSAO
	                ,LNCI.SUB_ITEM_TAMANHO
	                ,LNCI.ID_IMPOSTO
	                ,CLIT.IMPOSTO
	                ,LNCI.TAXA_IMPOSTO
	                ,LNCI.INCIDENCIA
	                ,LNCI.VALOR_IMPOSTO
	                ,LNCI.BASE_IMPOSTO
	                ,LNCI.AGREGA_APOS_ENCARGO
	                ,LNCI.AGREGA_APOS_DESCONTO
	                ,LNCI.DATA_PARA_TRANSFERENCIA
                FROM [DBO].[LOJA_NF_COMPLEMENTAR_IMPOSTO] LNCI
                INNER JOIN [DBO].[CTB_LX_IMPOSTO_TIPO] CLIT
	                ON LNCI.ID_IMPOSTO = CLIT.ID_IMPOSTO
                WHERE ID_NF_COMPLEMENTAR_ITEM = '{0}'
            ", EscapeSql(itemId));
            return queryResult;
        }

        /// <summary>
        /// A DataRow indexer returns DBNull rather than null for empty columns, and
        /// DBNull.ToString() gives an empty string. When the left join found no generated invoice,
        /// its fields therefore become empty strings, not null. TrimEnd removes trailing spaces.
        /// </summary>
        public List<entities.NotaFiscalComplementar> ConvertData(TableControl source)
        {
            return source.DataTable.Select().ToList().Select(item => new entities.NotaFiscalComplementar
            {
                Id = item["ID"]?.ToString().TrimEnd(),
                NotaFiscalOrigem = new entities.NotaFiscal()
                {
                    Filial = new entities.Filial
                    {
                        Codigo = (item["FILIAL_NF_ORIGEM"]?.ToString().TrimEnd())
                    },
                    Serie = new SerieNF
                    {
                        Codigo = (item["SERIE_NF_ORIGEM"]?.ToString().TrimEnd())
                    },
                    Numero = (item["NF_NUMERO_ORIGEM"]?.ToString().TrimEnd())
                },
                NotaFiscalGerada = new entities.NotaFiscal()
                {
                    Filial = new entities.Filial
                    {
                        Codigo = (item["NF_FILIAL_GERADO"]?.ToString().TrimEnd())
                    },
                    Serie = new SerieNF
                    {
                        Codigo = (item["NF_SERIE_GERADO"]?.ToString().TrimEnd())
                    },
                    Numero = (item["NF_NUMERO_GERADO"]?.ToString().TrimEnd()),
                    NFE = new entities.NotaFiscal.NFENotaFiscal
                    {
                        Status =  item["NF_STATUS_GERADO"]?.ToString().TrimEnd()
                    }
                },
                DataCriacao = item["DATA_CRIACAO"]?.ToDateTimeNullable(),
                DataEmissao = item["DATA_EMISSAO"]?.ToDateTimeNullable(),
                Obs = item["OBS"]?.ToString().TrimEnd()
            }).ToList();
        }

        /// <summary>
        /// Maps only the columns listed here; the item's ID is kept so that taxes can be loaded and
        /// updates matched later.
        /// </summary>
        public List<entities.ItemNotaFiscalComplementar> ConvertDataItem(TableControl source)
        {
            return source.DataTable.Select().ToList().Select(item => new entities.ItemNotaFiscalComplementar()
            {
                Id = item["ID"]?.ToString().TrimEnd(),
                Item = item["ITEM_IMPRESSAO"]?.ToString().TrimEnd(),
                Codigo = item["CODIGO_ITEM"]?.ToString().TrimEnd(),
                Nome = item["DESCRICAO_ITEM"]?.ToString().TrimEnd(),
                Quantidade = item["QTDE_ITEM"].ToInt32(0),
                PrecoUnitario = item["PRECO_UNITARIO"].ToDecimal(decimal.Zero),
                ValorItem = item["VALOR_ITEM"].ToDecimal(decimal.Zero),
                Desconto = item["DESCONTO_ITEM"].ToDecimal(decimal.Zero),
                Unidade =  item["UNIDADE"]?.ToString().TrimEnd(),
                CFOP = item["CODIGO_FISCAL_OPERACAO"]?.ToString().TrimEnd(),
                Excecao = item["ID_EXCECAO_IMPOSTO"].ToInt32(0)
            }).ToList();
        }

        /// <summary>
        /// Aliquota goes through Convert.ToSingle directly, so a DBNull TAXA_IMPOSTO throws
        /// InvalidCastException. The decimal fields use the ToDecimal helper with zero passed in.
        /// Tax rows carry no item key; they are attached to their item by the loops in Get and
        /// GetByOrigem.
        /// </summary>
        public List<ImpostoItemNotaFiscalComplementar> ConvertDataImpostoItem(TableControl source)
        {
            return source.DataTable.Select().ToList().Select(item => new entities.ImpostoItemNotaFiscalComplementar()
            {
                Imposto = new entities.Imposto()
                {
                    Codigo = item["ID_IMPOSTO"].ToInt32(0),
                    Nome = item["IMPOSTO"].ToString().TrimEnd(),
                },
                Aliquota = Convert.ToSingle(item["TAXA_IMPOSTO"]),
                BaseCalculo = item["BASE_IMPOSTO"].ToDecimal(decimal.Zero),
                Valor = item["VALOR_IMPOSTO"].ToDecimal(decimal.Zero),
            }).ToList();
        }

        /// <summary>
        /// A header with N items costs N+2 queries. If no header matches id, FirstOrDefault returns
        /// null and reading result.Id throws NullReferenceException.
        /// </summary>
        public entities.NotaFiscalComplementar Get(string id)
        {
            var query = GetQuery(id);
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            result.Itens = ConvertDataItem(_manager.SqlQuery(GetQueryItem(result.Id)));
            foreach (ItemNotaFiscalComplementar item in result.Itens)
            {
                var queryNF = GetQueryImpostoItem(item.Id);
                item.Impostos = ConvertDataImpostoItem(_manager.SqlQuery(queryNF));
            }
            return result;
        }

        /// <summary>
        /// Performs the same three-level load for every complement of the origin invoice. Any
        /// exception, such as a null Filial or Serie on nf or a failing query, is caught. An empty
        /// list is then returned, the same result as when no complement exists.
        /// </summary>
        public List<entities.NotaFiscalComplementar> GetByOrigem(entities.NotaFiscal nf)
        {
            try
            {
                var query = GetQueryByOrigem(nf.Filial.Codigo, nf.Numero, nf.Serie.Codigo);
                var result = ConvertData(_manager.SqlQuery(query));
                foreach (entities.NotaFiscalComplementar notafiscal in result)
                {
                    var queryItem = GetQueryItem(notafiscal.Id);
                    notafiscal.Itens = ConvertDataItem(_manager.SqlQuery(queryItem));
                    foreach (var item in notafiscal.Itens)
                    {
                        var queryImposto = GetQueryImpostoItem(item.Id);
                        item.Impostos = ConvertDataImpostoItem(_manager.SqlQuery(queryImposto));
                    }
                }
                return result;
            }
            catch (Exception)
            {
                return new List<entities.NotaFiscalComplementar>();
            }
         }

        /// <summary>
        /// Branch, number and series are trimmed and escaped before being passed to
        /// LX_PREPARE_NF_COMPLEMENTAR. A null value among them throws before any SQL runs. The
        /// procedure's OUTPUT uniqueidentifier is selected back and read through SqlQueryUniq.
        /// </summary>
        public entities.NotaFiscalComplementar Create(entities.NotaFiscal nf)
        {
            var query = string.Format(@"
                DECLARE @r UNIQUEIDENTIFIER;
                EXEC LX_PREPARE_NF_COMPLEMENTAR 
	                '{0}', 
	                '{1}',
	                '{2}',
	                @r OUTPUT;
                SELECT @r;
            ", EscapeSql(nf.Filial.Codigo.Trim()), EscapeSql(nf.Numero.Trim()), EscapeSql(nf.Serie.Codigo.Trim()));
            var id = _manager.SqlQueryUniq(query).ToString();
            // Reloads the new complement, with its items and taxes, through the header query; if
            // that query returns no row for the id, Get throws.
            var result = Get(id);
            return result;
        }

        /// <summary>
        /// Sends one UPDATE per item, matched by item ID. Quantidade is written as an integer. The
        /// amounts are written with two decimals and a dot separator whatever the culture: 1234.5m
        /// becomes 1234.50. The same list is returned unchanged.
        /// </summary>
        public List<entities.ItemNotaFiscalComplementar> SaveItens(List<entities.ItemNotaFiscalComplementar> itens)
        {
            foreach (var item in itens)
            {
                var query = string.Format(@"
                    UPDATE [DBO].[LOJA_NF_COMPLEMENTAR_ITEM]
                    SET  QTDE_ITEM = {0}
                        ,VALOR_ITEM = {1}
                        ,PRECO_UNITARIO = {2}
                        ,DESCONTO_ITEM = {3}
                    WHERE ID = '{4}'
                ", item.Quantidade, item.ValorItem.ToString("F2", CultureInfo.InvariantCulture), item.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture), item.Desconto.ToString("F2", CultureInfo.InvariantCulture), EscapeSql(item.Id));
                _manager.SqlExecute(query);
            }
            return itens;

        }

        /// <summary>
        /// idProduto is matched against ID_NF_COMPLEMENTAR_ITEM and the tax code against
        /// ID_IMPOSTO. Aliquota is a float written with two decimals, so 18f becomes 18.00. The
        /// passed object is returned unchanged.
        /// </summary>
        public entities.ImpostoItemNotaFiscalComplementar SaveImposto(entities.ImpostoItemNotaFiscalComplementar imposto, string idProduto)
        {
            var query = string.Format(@"
                UPDATE [DBO].[LOJA_NF_COMPLEMENTAR_IMPOSTO]
                SET  TAXA_IMPOSTO = {0}
                    ,VALOR_IMPOSTO = {1}
                    ,BASE_IMPOSTO = {2}                    
                WHERE ID_NF_COMPLEMENTAR_ITEM = '{3}'
                AND ID_IMPOSTO = '{4}'
            ", imposto.Aliquota.ToString("F2", CultureInfo.InvariantCulture), imposto.Valor.ToString("F2", CultureInfo.InvariantCulture), imposto.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture), EscapeSql(idProduto), imposto.Imposto.Codigo);
            _manager.SqlExecute(query);
            return imposto;
        }

        /// <summary>
        /// Runs the procedure for the header Id and returns the same object without reloading it.
        /// Its NotaFiscalGerada still holds the values it had before the call; Get(id) reads the
        /// current ones.
        /// </summary>
        public  entities.NotaFiscalComplementar GenerateNFe(entities.NotaFiscalComplementar nfcomplementar)
        {
            var query = string.Format(@"
                EXEC [DBO].[LX_GERAR_NF_COMPLEMENTAR] '{0}'
            ", EscapeSql(nfcomplementar.Id));
            _manager.SqlExecute(query);
            return nfcomplementar;
        }
    }
}
