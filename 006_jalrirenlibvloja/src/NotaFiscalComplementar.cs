/*
 * Loads and edits complementary invoices, stored in LOJA_NF_COMPLEMENTAR with their items and
 * per-item taxes, by building T-SQL text and running it through the shared Manager. Each Get* read
 * method pairs a GetQuery* builder with a Convert* mapper that turns the returned TableControl
 * rows into entities. A full read runs one query for the header, one for its items, then one per
 * item for that item's taxes. Create runs a stored procedure and then reloads the new record
 * through Get. The Save* methods and GenerateNFe each issue update or EXEC statements and hand
 * back the object they were given.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using NotaFiscal = jalriren.entities.NotaFiscal;


namespace jalriren.libvloja
{
    /// <summary>
    /// Each method builds its SQL by interpolating values into the statement text, running them
    /// through Escape first where they sit inside quotes.
    /// </summary>
    public class NotaFiscalComplementar : INotaFiscalComplementar
    {
        /// <summary>
        /// The single Manager that every query and command in this class runs through; it is set
        /// once in a constructor.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds a Manager from HttpContext.Current, which System.Web sets only while a request is
        /// being handled.
        /// </summary>
        public NotaFiscalComplementar() : this(new Manager(HttpContext.Current))
        {

        }
        
        public NotaFiscalComplementar(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles every single quote, which is how T-SQL writes a quote inside a quoted literal,
        /// so "D'Avila" becomes "D''Avila"; a null input returns null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }


        /// <summary>
        /// The INNER JOIN drops complementary rows whose origin invoice is missing, while the LEFT
        /// JOIN keeps rows that have no generated invoice yet. The generated invoice's branch is
        /// matched on the origin invoice's CODIGO_FILIAL, since the complementary table holds no
        /// branch column of its own for it.
        /// </summary>
        public string GetQuery(string id)
        {
            string query = $@"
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
                    ,LNFC.OBS,InformacaoAdicional
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.ID = '{Escape(id)}'
            ";

            return query;
        }

        /// <summary>
        /// SELECT 1 WHERE EXISTS yields exactly one row if any tax-rate item has FIM_VIGENCIA later
        /// than the server clock, and no rows otherwise; NOLOCK reads without taking shared locks.
        /// </summary>
        public string GetQueryStatusTributo()
        {
            string query = $@"
                       SELECT 1  WHERE  EXISTS
                        (select  FIM_VIGENCIA  from  TABELA_ALIQUOTA_IMPOSTO_ITEM (nolock) 
                        WHERE  FIM_VIGENCIA > GETDATE() ) ";

            return query;
        }

        /// <summary>
        /// Uses the same select and joins as GetQuery but filters on the origin invoice's branch,
        /// number and series, so one origin invoice can return several complementary invoices.
        /// </summary>
        public string GetQueryByOrigem(string filial, string numero, string codigo)
        {
            string query = $@"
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
                    ,LNFC.OBS,InformacaoAdicional
                FROM [DBO].[LOJA_NF_COMPLEMENTAR] LNFC
                INNER JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_ORIGEM
	                ON LNF_ORIGEM.NF_NUMERO = LNFC.NF_NUMERO_ORIGEM
	                AND LNF_ORIGEM.SERIE_NF = LNFC.SERIE_NF_ORIGEM
	                AND LNF_ORIGEM.CODIGO_FILIAL = LNFC.FILIAL_NF_ORIGEM
                LEFT JOIN [DBO].[LOJA_NOTA_FISCAL] LNF_GERADO
	                ON LNF_GERADO.NF_NUMERO = LNFC.NF_NUMERO_GERADO
	                AND LNF_GERADO.SERIE_NF = LNFC.NF_SERIE_GERADO
	                AND LNF_GERADO.CODIGO_FILIAL = LNF_ORIGEM.CODIGO_FILIAL
                WHERE LNFC.NF_NUMERO_ORIGEM = '{Escape(numero)}'
                AND LNFC.SERIE_NF_ORIGEM = '{Escape(codigo)}'
                AND FILIAL_NF_ORIGEM = '{Escape(filial)}'
            ";

            return query;
        }


        /// <summary>
        /// Lists the items of one complementary invoice; the result feeds ConvertDataItem, and each
        /// item's ID then drives GetQueryImpostoItem.
        /// </summary>
        public string GetQueryItem(string nfComplementar)
        {
            string query = $@"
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
                WHERE LNFCI.ID_NF_COMPLEMENTAR = '{Escape(nfComplementar)}'
            ";

            return query;
        }

        /// <summary>
        /// The join to CTB_LX_IMPOSTO_TIPO adds the tax name, which Get and GetByOrigem later use
        /// to sort the taxes.
        /// </summary>
        public string GetQueryImpostoItem(string itemId)
        {
            string query = $@"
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
                WHERE ID_NF_COMPLEMENTAR_ITEM = '{Escape(itemId)}'
            ";

            return query;
        }
        /// <summary>
        /// Maps each row to a header entity with only key fields filled in: branch, series and
        /// number for both invoices, plus the generated invoice's NFe status. A generated invoice
        /// that the LEFT JOIN did not match comes back as DBNull, whose ToString gives an empty
        /// string, so those fields end up empty rather than null.
        /// </summary>
        public List<entities.NotaFiscalComplementar> ConvertData(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new entities.NotaFiscalComplementar()
            {
                Id = item["ID"]?.ToString().TrimEnd(),
                
                NotaFiscalOrigem = new entities.NotaFiscal()
                {
                    Filial = new entities.Filial
                    {
                        Codigo = item["FILIAL_NF_ORIGEM"]?.ToString().TrimEnd()
                    },
                    Serie = new SerieNF
                    {
                        Codigo = item["SERIE_NF_ORIGEM"]?.ToString().TrimEnd()
                    },
                    Numero = item["NF_NUMERO_ORIGEM"]?.ToString().TrimEnd()
                },
                NotaFiscalGerada = new entities.NotaFiscal()
                {
                    Filial = new entities.Filial
                    {
                        Codigo = item["NF_FILIAL_GERADO"]?.ToString().TrimEnd()
                    },
                    Serie = new SerieNF
                    {
                        Codigo = item["NF_SERIE_GERADO"]?.ToString().TrimEnd()
                    },
                    Numero = item["NF_NUMERO_GERADO"]?.ToString().TrimEnd(),
                    NFE = new entities.NotaFiscal.NFENotaFiscal
                    {
                        Status = item["NF_STATUS_GERADO"]?.ToString().TrimEnd()
                    }
                },
                DataCriacao = item["DATA_CRIACAO"].ToDateTimeNullable(),
                DataEmissao = item["DATA_EMISSAO"].ToDateTimeNullable(),
                Obs = item["OBS"]?.ToString().TrimEnd(),
                InformacaoAdicional = item["InformacaoAdicional"]?.ToString().TrimEnd()
            }).ToList();

            return retorno;
        }

        /// <summary>
        /// The result is inverted: a row returned by GetQueryStatusTributo, meaning some rate is
        /// still in force, gives false, and no row gives true.
        /// </summary>
        public bool ConvertDataImpostoStatus(TableControl source)
        {
            return source.HasRows ? false : true;
        }

        /// <summary>
        /// Only the listed columns are mapped; SUB_ITEM_TAMANHO, PESO and PORCENTAGEM_ITEM_RATEIO
        /// are selected but not copied.
        /// </summary>
        public List<ItemNotaFiscalComplementar> ConvertDataItem(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new ItemNotaFiscalComplementar()
            {
                Id = item["ID"]?.ToString().TrimEnd(),
                Item = item["ITEM_IMPRESSAO"]?.ToString().TrimEnd(),
                Codigo = item["CODIGO_ITEM"]?.ToString().TrimEnd(),
                Nome = item["DESCRICAO_ITEM"]?.ToString().TrimEnd(),
                Quantidade = item["QTDE_ITEM"].ToInt32(),
                PrecoUnitario = item["PRECO_UNITARIO"].ToDecimal(),
                ValorItem = item["VALOR_ITEM"].ToDecimal(),
                Desconto = item["DESCONTO_ITEM"].ToDecimal(),
                Unidade = item["UNIDADE"]?.ToString().TrimEnd(),
                CFOP = item["CODIGO_FISCAL_OPERACAO"]?.ToString().TrimEnd(),
                Excecao = item["ID_EXCECAO_IMPOSTO"].ToInt32()
            }).ToList();

            return retorno;
        }

        /// <summary>
        /// Aliquota is a float read with Convert.ToSingle, while BaseCalculo and Valor go through
        /// the decimal conversion.
        /// </summary>
        public List<ImpostoItemNotaFiscalComplementar> ConvertDataImpostoItem(TableControl source)
        {
            var retorno = source.DataTable.Select().ToList().Select(item => new ImpostoItemNotaFiscalComplementar()
            {
                Imposto = new Imposto
                {
                    Codigo = item["ID_IMPOSTO"].ToInt32(),
                    Nome = item["IMPOSTO"].ToString().TrimEnd()
                },
                Aliquota = Convert.ToSingle(item["TAXA_IMPOSTO"]),
                BaseCalculo = item["BASE_IMPOSTO"].ToDecimal(),
                Valor = item["VALOR_IMPOSTO"].ToDecimal()
            }).ToList();

            return retorno;
        }

        /// <summary>
        /// Runs 2 + N queries for N items: the header, the item list, then one tax query per item.
        /// </summary>
        public entities.NotaFiscalComplementar Get(string id)
        {
            string query = GetQuery(id);
            // FirstOrDefault gives null when the ID matches no row or its origin invoice is
            // missing, and the next line reads notaFiscal.Id.
            var notaFiscal = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            notaFiscal.Itens = ConvertDataItem(_manager.SqlQuery(GetQueryItem(notaFiscal.Id)));
            foreach (var item in notaFiscal.Itens)
            {
                string query1 = GetQueryImpostoItem(item.Id);
                item.Impostos = ConvertDataImpostoItem(_manager.SqlQuery(query1));
                // Sorts taxes by name with the default string comparer, so an entry with a null
                // Imposto or null name comes first.
                item.Impostos = item.Impostos.OrderBy(i => i.Imposto?.Nome).ToList();
            }

            return notaFiscal;
        }
        /// <summary>
        /// Combines the existence query with its inverted mapping, so true means no tax-rate item
        /// is currently in force.
        /// </summary>
        public bool GetStatusTributo()
        {
            string query = GetQueryStatusTributo();
            return ConvertDataImpostoStatus(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Needs nf.Filial, nf.Serie and their Codigo values set. Loads every complementary invoice
        /// for the origin and fills in items and sorted taxes for each one in the same way as Get.
        /// </summary>
        public List<entities.NotaFiscalComplementar> GetByOrigem(entities.NotaFiscal nf)
        {
            string query = GetQueryByOrigem(nf.Filial.Codigo, nf.Numero, nf.Serie.Codigo);
            // An origin with no complementary invoices gives an empty list, and the loop below
            // then runs no queries.
            var notasParciais = ConvertData(_manager.SqlQuery(query));
            foreach (var notaParcial in notasParciais)
            {
                var query1 = GetQueryItem(notaParcial.Id);
                notaParcial.Itens = ConvertDataItem(_manager.SqlQuery(query1));
                foreach (var item in notaParcial.Itens)
                {
                    string query2 = GetQueryImpostoItem(item.Id);
                    item.Impostos = ConvertDataImpostoItem(_manager.SqlQuery(query2));
                    item.Impostos = item.Impostos.OrderBy(x => x.Imposto?.Nome).ToList();
                }
            }

            return notasParciais;
        }
        
        /// <summary>
        /// Reads the branch code, number and series code from nf, trimmed and escaped, and passes
        /// them as the stored procedure's inputs.
        /// </summary>
        public entities.NotaFiscalComplementar Create(entities.NotaFiscal nf)
        {
            string query = $@"
                DECLARE @r UNIQUEIDENTIFIER;
                EXEC LX_PREPARE_NF_COMPLEMENTAR 
	                '{Escape(nf.Filial.Codigo.Trim())}', 
	                '{Escape(nf.Numero.Trim())}',
	                '{Escape(nf.Serie.Codigo.Trim())}',
	                @r OUTPUT;
                SELECT @r;
            ";
            // The procedure writes the new record's identifier into @r, and SELECT @r returns it
            // as a single value. It is turned into a string and passed to Get, so the caller
            // receives the record with its items and taxes.
            string id = _manager.SqlQueryUniq(query).ToString();
            var retorno = Get(id);
            return retorno;
        }

        /// <summary>
        /// Sends one UPDATE per item and writes only quantity, item value, unit price and discount;
        /// the list is returned without being changed or reloaded.
        /// </summary>
        public List<ItemNotaFiscalComplementar> SaveItens(List<ItemNotaFiscalComplementar> itens)
        {
            foreach (var item in itens)
            {
                // Money values are written with "F2" and the invariant culture, so 12.345m becomes
                // 12.35 with a dot; a pt-BR format such as "12,35" would be read as two SQL
                // values.
                string query = $@"
                    UPDATE [DBO].[LOJA_NF_COMPLEMENTAR_ITEM]
                    SET  QTDE_ITEM = {item.Quantidade}
                        ,VALOR_ITEM = {item.ValorItem.ToString("F2", CultureInfo.InvariantCulture)}
                        ,PRECO_UNITARIO = {item.PrecoUnitario.ToString("F2", CultureInfo.InvariantCulture)}
                        ,DESCONTO_ITEM = {item.Desconto.ToString("F2", CultureInfo.InvariantCulture)}
                    WHERE ID = '{Escape(item.Id)}'
                ";
                _manager.SqlExecute(query);
            }

            return itens;
        }

        /// <summary>
        /// Persists only InformacaoAdicional; changes to Obs or other header fields on the entity
        /// are not written.
        /// </summary>
        public void Save(entities.NotaFiscalComplementar item)
        {
            string query = $@"
                    UPDATE [DBO].[LOJA_NF_COMPLEMENTAR]
                    SET  InformacaoAdicional = '{Escape(item.InformacaoAdicional)}'
                    WHERE ID = '{Escape(item.Id)}'
                ";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// idProduto is the complementary item's ID, and together with the tax code it picks out
        /// the row to update.
        /// </summary>
        public ImpostoItemNotaFiscalComplementar SaveImposto(ImpostoItemNotaFiscalComplementar imposto, string idProduto)
        {
            // Aliquota is a float, so "F2" rounds it to two places before writing; for example
            // 17.999f is written as 18.00.
            string query = $@"
                UPDATE [DBO].[LOJA_NF_COMPLEMENTAR_IMPOSTO]
                SET  TAXA_IMPOSTO = {imposto.Aliquota.ToString("F2", CultureInfo.InvariantCulture)}
                    ,VALOR_IMPOSTO = {imposto.Valor.ToString("F2", CultureInfo.InvariantCulture)}
                    ,BASE_IMPOSTO = {imposto.BaseCalculo.ToString("F2", CultureInfo.InvariantCulture)}                    
                WHERE ID_NF_COMPLEMENTAR_ITEM = '{Escape(idProduto)}'
                AND ID_IMPOSTO = '{imposto.Imposto.Codigo}'
            ";

            _manager.SqlExecute(query);

            return imposto;
        }

        /// <summary>
        /// Hands generation of the invoice to the LX_GERAR_NF_COMPLEMENTAR procedure, passing only
        /// the complementary invoice's ID.
        /// </summary>
        public entities.NotaFiscalComplementar GenerateNFe(entities.NotaFiscalComplementar nfcomplementar)
        {
            string query = $@"
                EXEC [DBO].[LX_GERAR_NF_COMPLEMENTAR] '{Escape(nfcomplementar.Id)}'
            ";

            _manager.SqlExecute(query);

            // The argument is returned as it was passed, so its NotaFiscalGerada still holds the
            // values read earlier; calling Get again picks up the generated invoice.
            return nfcomplementar;
        }



    }
}
