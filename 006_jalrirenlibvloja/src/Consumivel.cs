/*
 * Reads and writes consumable stock movements: CONSUMIVEL header rows, their
 * LOJA_CONSUMIVEL_PRODUTO item rows, and the invoices they reference, all as SQL text run through
 * one shared Manager. Saves first try an UPDATE keyed on a Guid and fall back to an INSERT. The
 * Guid is assigned in place when empty, so a header must be saved before its items, which store
 * the header's Codigo as ID_CONSUMIVEL. Reads run fixed SELECT texts and map each DataRow to
 * entity objects. For items, the 48 TAMANHO_n/ENn column pairs become a list of sizes. Invoice
 * generation passes the header Guid and the stored referenced keys to a stored procedure, while
 * tax values and tax exceptions come from a procedure and a database function.
 */
namespace jalriren.libvloja
{
    using jalriren.data;
    using jalriren.data.Data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    /// <summary>
    /// The only state is the Manager plus the two SQL texts, so methods can be called in any order,
    /// apart from saving a header before its items and references.
    /// </summary>
    public class Consumivel : IConsumivel
    {
        /// <summary>
        /// Every query and command goes through this Manager, and QueryItem reads its
        /// Config.CodLoja each time the property is evaluated.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// The parameterless constructor builds its own Manager, and the other overload lets
        /// callers share one.
        /// </summary>
        public Consumivel() : this(new Manager()){ }

        public Consumivel(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Base header SELECT ending in "where 1 = 1", so callers such as Get can append conditions
        /// that each begin with "and". ConvertData reads the aliases ClienteDest, FilialDest and
        /// RazaoDest and the joined description columns by name, so renaming any of them here
        /// breaks that mapping.
        /// </summary>
        private string queryConsumivel = @"select 
			                                c.ID,
			                                c.FILIAL,
                                            lvar.CODIGO_FILIAL AS COD_FILIAL,
			                                c.ENTRADA_SAIDA,
			                                c.FOR_CLI_ATACADO_DESTINATARIO, 
			                                c.CLIENTE_VAREJO_DESTINATARIO, 
			                                c.FILIAL_DESTINATARIO, 
			                                c.RESPONSAVEL, 
			                                c.EMISSAO, 
			                                c.DATA_SAIDA,
			                                c.DESC_TIPO_ENTRADA_SAIDA,
			                                c.OBS, 
                                            c.INDICAPRESENCIAL, 
                                            c.FRETE,
			                                c.ENTRADA_CONFERIDA,
			                                c.QTDE_TOTAL, 
			                                c.VALOR_TOTAL, 
			                                c.FATOR_PRECO, 
			                                c.STATUS_TRANSITO, 
			                                c.QTDE_CONFERIDA_CONFERIDA, 
			                                c.VALOR_NAO_CONFERIDO,
			                                c.PEDIDO_STATUS_LOJA, 
			                                c.DATA_BAIXA_PEDIDO, 
			                                c.ENTRADA_SAIDA_ENCERRADA, 
			                                c.SERIE_NF, 
			                                c.NF_NUMERO, 
			                                c.ESPECIE_SERIE,
                                            ctb.DESC_ESPECIE_SERIE,
			                                c.NATUREZA,
                                            lno.NATUREZA_DESCRICAO,
			                                c.ENTRADA_CANCELADA, 
			                                c.LX_STATUS, 
                                            c.PESO,
			                                c.DATA_CONFERIDA, 
			                                c.CHAVE_NFE,
                                            c.TRANSPORTADORA,
                                            c.VOLUMES,
			                                cvDest.cliente_varejo as ClienteDest,
			                                fDest.FILIAL as FilialDest,
                                            forDest.RAZAO_SOCIAL as RazaoDest,
                                            c.TIPO_FRETE,
                                            cto.ctb_tipo_operacao,
                                            cto.desc_tipo_operacao,
                                            cto.tipo_operacao
		                                from CONSUMIVEL c
		                                left join FILIAIS f on f.FILIAL = c.filial
		                                LEFT join LOJAS_VAREJO lvar on lvar.filial = f.FILIAL
		                                left join LOJA_NOTA_FISCAL lnf on lnf.NF_NUMERO = lnf.SERIE_NF and c.nf_numero = c.serie_nf and lnf.SERIE_NF = c.serie_nf and lnf.CODIGO_FILIAL = f.cod_filial
		                                left join SERIES_NF sf on sf.SERIE_NF = c.serie_nf
		                                left join CTB_ESPECIE_SERIE ctb on ctb.ESPECIE_SERIE = sf.ESPECIE_SERIE
		                                left join LOJAS_VAREJO fDest on fDest.CODIGO_FILIAL = C.FILIAL_DESTINATARIO
		                                left join CLIENTES_VAREJO cvDest on cvDest.CODIGO_CLIENTE = c.CLIENTE_VAREJO_DESTINATARIO
		                                left join CADASTRO_CLI_FOR forDest on forDest.clifor = c.FOR_CLI_ATACADO_DESTINATARIO
                                        left join LOJAS_NATUREZA_OPERACAO lno on c.NATUREZA = lno.NATUREZA_OPERACAO_CODIGO
                                        left join CTB_LX_TIPO_OPERACAO cto on cto.CTB_TIPO_OPERACAO = lno.CTB_TIPO_OPERACAO
                                   where 1 = 1 ";

        /// <summary>
        /// Item SELECT, rebuilt on each access with the store code from _manager.Config.CodLoja, so
        /// it is always limited to the configured store. It returns the grade's TAMANHO_1..48
        /// alongside EN1..EN48, which ConvertDataItem pairs by number. The header columns are
        /// repeated so GetQueryItem can wrap the whole text as a derived table and filter it on
        /// ID_CONSUMIVEL.
        /// </summary>
        public string QueryItem => $@"SELECT
			                                    c.FILIAL,
                                                f.COD_FILIAL,
			                                    c.ENTRADA_SAIDA,
			                                    c.FOR_CLI_ATACADO_DESTINATARIO, 
			                                    c.CLIENTE_VAREJO_DESTINATARIO, 
			                                    c.FILIAL_DESTINATARIO, 
			                                    c.RESPONSAVEL, 
			                                    c.EMISSAO, 
			                                    c.DATA_SAIDA,
			                                    c.DESC_TIPO_ENTRADA_SAIDA,
			                                    c.OBS, 
			                                    c.ENTRADA_CONFERIDA,
			                                    c.QTDE_TOTAL, 
			                                    c.VALOR_TOTAL, 
			                                    c.FATOR_PRECO, 
			                                    c.STATUS_TRANSITO, 
			                                    c.QTDE_CONFERIDA_CONFERIDA, 
			                                    c.VALOR_NAO_CONFERIDO,
			                                    c.PEDIDO_STATUS_LOJA, 
			                                    c.DATA_BAIXA_PEDIDO, 
			                                    c.ENTRADA_SAIDA_ENCERRADA, 
			                                    c.SERIE_NF, 
			                                    c.NF_NUMERO, 
			                                    c.ESPECIE_SERIE,
                                                ctb.DESC_ESPECIE_SERIE,
			                                    c.NATUREZA,
                                                lcp.Frete,
                                                lcp.desconto,
                                                lno.NATUREZA_DESCRICAO,
			                                    c.ENTRADA_CANCELADA, 
			                                    c.LX_STATUS, 
			                                    c.DATA_CONFERIDA, 
			                                    c.CHAVE_NFE,
                                                p.DESC_PRODUTO,
                                                PC.DESC_COR_PRODUTO,
			                                    cvDest.cliente_varejo as ClienteDest,
			                                    fDest.FILIAL as FilialDest,
                                                forDest.RAZAO_SOCIAL as RazaoDest,
	                                            LCP.ID , LCP.ID_CONSUMIVEL, LCP.CODIGO_ITEM, LCP.PRODUTO, LCP.COR_PRODUTO, LCP.QTDE_SAIDA, LCP.PESO,
	                                            PRECO1, PRECO2, PRECO3, PRECO4, VALOR, P.GRADE,
	                                            EN1, EN2, EN3, EN4, EN5, EN6, EN7, EN8, EN9, EN10, EN11, EN12, 
	                                            EN13, EN14, EN15, EN16, EN17, EN18, EN19, EN20, EN21, EN22, EN23, EN24, 
	                                            EN25, EN26, EN27, EN28, EN29, EN30, EN31, EN32, EN33, EN34, EN35, EN36, 
	                                            EN37, EN38, EN39, EN40, EN41, EN42, EN43, EN44, EN45, EN46, EN47, EN48, 
	                                            LCP.DATA_PARA_TRANSFERENCIA, 
	                                            PT.TAMANHO_1,  PT.TAMANHO_2,  PT.TAMANHO_3,  PT.TAMANHO_4,  PT.TAMANHO_5,  PT.TAMANHO_6,  PT.TAMANHO_7,  PT.TAMANHO_8,  PT.TAMANHO_9,  PT.TAMANHO_10, 
	                                            PT.TAMANHO_11, PT.TAMANHO_12, PT.TAMANHO_13, PT.TAMANHO_14, PT.TAMANHO_15, PT.TAMANHO_16, PT.TAMANHO_17, PT.TAMANHO_18, PT.TAMANHO_19, PT.TAMANHO_20, 
	                                            PT.TAMANHO_21, PT.TAMANHO_22, PT.TAMANHO_23, PT.TAMANHO_24, PT.TAMANHO_25, PT.TAMANHO_26, PT.TAMANHO_27, PT.TAMANHO_28, PT.TAMANHO_29, PT.TAMANHO_30, 
	                                            PT.TAMANHO_31, PT.TAMANHO_32, PT.TAMANHO_33, PT.TAMANHO_34, PT.TAMANHO_35, PT.TAMANHO_36, PT.TAMANHO_37, PT.TAMANHO_38, PT.TAMANHO_39, PT.TAMANHO_40, 
	                                            PT.TAMANHO_41, PT.TAMANHO_42, PT.TAMANHO_43, PT.TAMANHO_44, PT.TAMANHO_45, PT.TAMANHO_46, PT.TAMANHO_47, PT.TAMANHO_48
	                                            FROM LOJA_CONSUMIVEL_PRODUTO LCP 
	                                            LEFT JOIN PRODUTOS P ON LCP.PRODUTO = P.PRODUTO
                                                LEFT JOIN PRODUTO_CORES PC  ON P.PRODUTO = PC.PRODUTO AND LCP.COR_PRODUTO = PC.COR
	                                            LEFT JOIN PRODUTOS_TAMANHOS PT ON P.GRADE = PT.GRADE
                                                JOIN CONSUMIVEL C ON  LCP.ID_CONSUMIVEL = C.ID
	                                            JOIN FILIAIS F ON F.FILIAL = C.FILIAL
                                                JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL
                                                left join LOJA_NOTA_FISCAL lnf on lnf.NF_NUMERO = lnf.SERIE_NF and c.nf_numero = c.serie_nf and lnf.SERIE_NF = c.serie_nf and lnf.CODIGO_FILIAL = f.cod_filial
	                                            left join SERIES_NF sf on sf.SERIE_NF = c.serie_nf
	                                            left join CTB_ESPECIE_SERIE ctb on ctb.ESPECIE_SERIE = sf.ESPECIE_SERIE
	                                            left join FILIAIS fDest on fDest.COD_FILIAL = C.FILIAL_DESTINATARIO
	                                            left join CLIENTES_VAREJO cvDest on cvDest.CODIGO_CLIENTE = c.CLIENTE_VAREJO_DESTINATARIO
	                                            left join CADASTRO_CLI_FOR forDest on forDest.clifor = c.FOR_CLI_ATACADO_DESTINATARIO
	                                            left join CADASTRO_CLI_FOR cliDest on cliDest.clifor = c.FOR_CLI_ATACADO_DESTINATARIO 
                                                left join LOJAS_NATUREZA_OPERACAO lno on c.NATUREZA = lno.NATUREZA_OPERACAO_CODIGO
	                WHERE LV.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";

        /// <summary>
        /// Searches active cadastro_cli_for entries whose name contains chave and returns at most
        /// ten as Terceiro objects with trailing spaces trimmed. Every matching row is fetched and
        /// mapped first, and Take(10) then keeps the first ten in whatever order the database
        /// returned them, since the query has no ORDER BY. A DBNull column turns into an empty
        /// string through ToString.
        /// </summary>
        public List<entities.Terceiro> GetTopFornecedor(string chave, string tipo)
        {
            var indicaCliente = string.Empty;
            var indicaFornecedor = string.Empty;
            // tipo "F" gives INDICA_FORNECEDOR '1' and INDICA_CLIENTE '0', and "C" gives the
            // reverse. Any other value leaves both as empty strings, which then go into the WHERE
            // clause as ''.
            GetTipo(tipo, ref indicaCliente, ref indicaFornecedor);
            // chave is escaped before going inside the LIKE pattern, so chave "abc" gives
            // NOME_CLIFOR like '%abc%'.
            var query = $@"select distinct COD_CLIFOR, NOME_CLIFOR, CGC_CPF from cadastro_cli_for where INDICA_FORNECEDOR = '{indicaFornecedor}' and INDICA_CLIENTE = '{indicaCliente}' and NOME_CLIFOR like '%{EscapeSql(chave)}%' and INATIVO = 0";
            var tableControl = _manager.SqlQuery(query);
            var response = tableControl.DataTable.Select().ToList().Select(item => new entities.Terceiro
            {
                Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(),
                Nome = item["NOME_CLIFOR"]?.ToString()?.TrimEnd(),
                CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd()
            }).ToList().Take(10)?.ToList();
            return response;
        }

        /// <summary>
        /// Sets the two flag strings through ref; with no default branch, a tipo other than "F" or
        /// "C" leaves the caller's values as they were.
        /// </summary>
        private static void GetTipo(string tipo, ref string indicaClienteAtacado, ref string indicaFornecedor)
        {
            switch (tipo)
            {
                case "F":
                    indicaFornecedor = "1";
                    indicaClienteAtacado = "0";
                    break;
                case "C":
                    indicaFornecedor = "0";
                    indicaClienteAtacado = "1";
                    break;
            }
        }

        /// <summary>
        /// Upserts a header row and returns the same item with Codigo filled, ready to be passed to
        /// SaveItemConsumivel and AddNotaFiscalReferenciada.
        /// </summary>
        public entities.Consumivel Save(entities.Consumivel item)
        {
            // The DataQuery collects the column and WHERE items once, and both UpdateString and
            // InsertString are rendered from it below.
            var dq = new DataQuery("CONSUMIVEL");
            // A brand-new header gets its key here, so the UPDATE that follows matches no row and
            // the INSERT path runs.
            item.Codigo = (item.Codigo == Guid.Empty) ? Guid.NewGuid() : item.Codigo;
            dq.AddColumnItem(new PairColumnValue("ID", item.Codigo.ToString()));
            // FILIAL stores the branch name, not its code; both read queries join FILIAIS on this
            // name.
            dq.AddColumnItem(new PairColumnValue("FILIAL", item.Filial?.Nome));
            dq.AddColumnItem(new PairColumnValue("ENTRADA_SAIDA", item.EntradaSaida));
            dq.AddColumnItem(new PairColumnValue("FOR_CLI_ATACADO_DESTINATARIO", item.FornecedorDestinatario?.Codigo));
            dq.AddColumnItem(new PairColumnValue("CLIENTE_VAREJO_DESTINATARIO", item.ClienteDestinatario?.Codigo));
            dq.AddColumnItem(new PairColumnValue("FILIAL_DESTINATARIO", item.FilialDestinatario?.Codigo));
            dq.AddColumnItem(new PairColumnValue("RESPONSAVEL", item.Responsavel));
            dq.AddColumnItem(new PairColumnValue("EMISSAO", item.Emissao));
            // DATA_SAIDA receives the same Emissao value as EMISSAO.
            dq.AddColumnItem(new PairColumnValue("DATA_SAIDA", item.Emissao));
            dq.AddColumnItem(new PairColumnValue("DESC_TIPO_ENTRADA_SAIDA", item.TipoMovimentacao?.Nome));
            dq.AddColumnItem(new PairColumnValue("OBS", item.Observacao));
            dq.AddColumnItem(new PairColumnValue("ENTRADA_CONFERIDA", item.IndicaConferida));
            dq.AddColumnItem(new PairColumnValue("QTDE_TOTAL", item.Quantidade));
            dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", item.Valor));
            dq.AddColumnItem(new PairColumnValue("FATOR_PRECO", item.FatorPreco));
            dq.AddColumnItem(new PairColumnValue("VALOR_NAO_CONFERIDO", item.ValorNaoConferido));
            dq.AddColumnItem(new PairColumnValue("PEDIDO_STATUS_LOJA", item.PedidoStatusLoja));
            dq.AddColumnItem(new PairColumnValue("DATA_BAIXA_PEDIDO", item.DataBaixaPedido));
            dq.AddColumnItem(new PairColumnValue("ENTRADA_SAIDA_ENCERRADA", item.IndicaEncerrada));
            dq.AddColumnItem(new PairColumnValue("SERIE_NF", item.NotaFiscal?.Serie?.Codigo));
            dq.AddColumnItem(new PairColumnValue("ESPECIE_SERIE", item.NotaFiscal?.Serie?.Especie?.Codigo));
            dq.AddColumnItem(new PairColumnValue("NATUREZA", item.NotaFiscal?.NaturezaOperacao?.CFOP));
            dq.AddColumnItem(new PairColumnValue("ENTRADA_CANCELADA", item.IndicaCancelada));
            dq.AddColumnItem(new PairColumnValue("DATA_CONFERIDA", item.Quantidade));
            dq.AddColumnItem(new PairColumnValue("CHAVE_NFE", item.NotaFiscal?.NFE?.Chave));
            dq.AddColumnItem(new PairColumnValue("VOLUMES", item.NotaFiscal?.Volume?.Quantidade));
            dq.AddColumnItem(new PairColumnValue("TRANSPORTADORA", item.Transportadora?.Nome));
            dq.AddColumnItem(new PairColumnValue("TIPO_FRETE", item.TipoFrete?.Tipo));
            dq.AddColumnItem(new PairColumnValue("PESO", item.Peso));
            // A null IndicaPresencial is stored as true and a null Frete as zero, so neither
            // column is written as null from here.
            dq.AddColumnItem(new PairColumnValue("INDICAPRESENCIAL", item.IndicaPresencial ?? true));
            dq.AddColumnItem(new PairColumnValue("FRETE", item.Frete.GetValueOrDefault()));
            dq.AddWhereItem(new PairColumnValue("ID", item.Codigo.ToString()), Conditional.Equal);
            // The SqlExecute result is taken as the affected-row count, and zero or less means no
            // row had this ID, so the same columns are inserted.
            var exec = _manager.SqlExecute(dq.UpdateString());
            if (exec <= 0)
                _manager.SqlExecute(dq.InsertString());
            return item;
        }

        /// <summary>
        /// Upserts one item row with the same update-then-insert fallback as Save, keyed on the
        /// item ID together with the header's Codigo. The header must already have its Codigo,
        /// since Guid.Empty would otherwise be written as ID_CONSUMIVEL.
        /// </summary>
        public ItemConsumivel SaveItemConsumivel(entities.Consumivel consumivel, ItemConsumivel item)
        {
            var dq = new DataQuery("LOJA_CONSUMIVEL_PRODUTO");
            // A new item gets its Guid here, and callers keep the returned item so that saving it
            // again updates the row instead of inserting a copy.
            item.Codigo = (item.Codigo == Guid.Empty) ? Guid.NewGuid() : item.Codigo;
            dq.AddColumnItem(new PairColumnValue("ID", item.Codigo.ToString(), true));
            dq.AddColumnItem(new PairColumnValue("ID_CONSUMIVEL", consumivel.Codigo.ToString()));
            dq.AddColumnItem(new PairColumnValue("FILIAL", consumivel?.Filial?.Nome));
            dq.AddColumnItem(new PairColumnValue("CODIGO_ITEM", item.ItemFiscal?.Codigo));
            dq.AddColumnItem(new PairColumnValue("PRODUTO", item.Produto?.Codigo));
            dq.AddColumnItem(new PairColumnValue("COR_PRODUTO", item.CorProduto?.Codigo));
            dq.AddColumnItem(new PairColumnValue("PRECO1", item.Preco1));
            dq.AddColumnItem(new PairColumnValue("PRECO2", item.Preco2));
            dq.AddColumnItem(new PairColumnValue("PRECO3", item.Preco3));
            dq.AddColumnItem(new PairColumnValue("PRECO4", item.Preco4));
            dq.AddColumnItem(new PairColumnValue("VALOR", item.Valor));
            dq.AddColumnItem(new PairColumnValue("QTDE_SAIDA", item.Quantidade));
            dq.AddColumnItem(new PairColumnValue("DESCONTO", item.Desconto));
            // PESO comes from item.Consumivel, not from the consumivel argument, so that reference
            // must be set on the item or this line throws a NullReferenceException.
            dq.AddColumnItem(new PairColumnValue("PESO", item.Consumivel.Peso));
            dq.AddColumnItem(new PairColumnValue("FRETE", item.Frete));
            // Each size writes its quantity into the column named by its position, so Posicao 5
            // with Quantidade 2 sets EN5 = 2, the reverse of the pairing in ConvertDataItem.
            // Tamanhos must not be null, because foreach over null throws.
            foreach (var tam in item.Tamanhos)
                dq.AddColumnItem(new PairColumnValue("EN" + tam.Tamanho?.Posicao.ToString(), tam.Quantidade));
            dq.AddWhereItem(new PairColumnValue("ID", item.Codigo.ToString()), Conditional.Equal, Logical.And);
            // With both conditions, an ID that exists under another header matches nothing, so the
            // insert path runs.
            dq.AddWhereItem(new PairColumnValue("ID_CONSUMIVEL", consumivel?.Codigo.ToString()), Conditional.Equal);
            var exec = _manager.SqlExecute(dq.UpdateString());
            if (exec <= 0)
                _manager.SqlExecute(dq.InsertString());
            return item;
        }

        /// <summary>
        /// Loads one header by appending its Guid to queryConsumivel's "where 1 = 1", and returns
        /// null through FirstOrDefault when no row matches.
        /// </summary>
        public entities.Consumivel Get(Guid id)
        {
            var query = queryConsumivel + $" and c.ID = '{id}' ";
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        /// <summary>
        /// Maps each header row to an entities.Consumivel with nested Filial, destination parties
        /// and a NotaFiscal carrying series, species, nature and operation type. Names such as
        /// "IndicaPresencial" and "Frete" differ only in case from the SELECT's INDICAPRESENCIAL
        /// and FRETE; DataRow lookup falls back to a case-insensitive match, so they still resolve.
        /// Every name used here must exist in queryConsumivel, or the indexer throws.
        /// </summary>
        private List<entities.Consumivel> ConvertData(TableControl source)
        {
            var list = source.DataTable.Select().ToList()
                .Select(item => new entities.Consumivel
                {
                    Codigo = item["ID"].ToString().ToGuid(),
                    EntradaSaida = item["ENTRADA_SAIDA"].ToString(),
                    ClienteDestinatario = new entities.Cliente { Codigo = item["CLIENTE_VAREJO_DESTINATARIO"].ToString(), Nome = item["ClienteDest"].ToString() },
                    DataBaixaPedido = item["DATA_BAIXA_PEDIDO"].ToDateTime(),
                    Emissao = item["EMISSAO"].ToDateTime(),
                    FatorPreco = item["FATOR_PRECO"].ToDecimal(0.00m),
                    Filial = new entities.Filial { Codigo = item["COD_FILIAL"].ToString(), Nome = item["FILIAL"].ToString() },
                    FilialDestinatario = new entities.Filial { Codigo = item["FILIAL_DESTINATARIO"].ToString(), Nome = item["FilialDest"].ToString() },
                    FornecedorDestinatario = new entities.Terceiro { Codigo = item["FOR_CLI_ATACADO_DESTINATARIO"].ToString(), Nome = item["RazaoDest"].ToString() },
                    IndicaCancelada = item["ENTRADA_CANCELADA"].ToBoolean(),
                    IndicaConferida = item["ENTRADA_CONFERIDA"].ToBoolean(),
                    IndicaEncerrada = item["ENTRADA_SAIDA_ENCERRADA"].ToBoolean(),
                    NotaFiscal = new entities.NotaFiscal
                    {
                        Numero = item["NF_NUMERO"].ToString(),
                        Serie = new SerieNF()
                        {
                            Codigo = item["SERIE_NF"].ToString(),
                            Especie = new entities.EspecieSerie()
                            {
                                Codigo = item["ESPECIE_SERIE"].ToString(),
                                Nome = item["DESC_ESPECIE_SERIE"].ToString()
                            }
                        },
                        NaturezaOperacao = new NaturezaOperacao()
                        {
                            CFOP = item["NATUREZA"].ToString(),
                            Nome = item["NATUREZA_DESCRICAO"].ToString(),
                            TipoOperacao = new TipoOperacao()
                            {
                                Codigo = item["CTB_TIPO_OPERACAO"].ToString(),
                                Descricao = item["DESC_TIPO_OPERACAO"].ToString(),
                                Tipo = item["TIPO_OPERACAO"].ToString()
                            }
                        },
                        Volume = new entities.NotaFiscal.VolumeNotaFiscal { Quantidade = item["VOLUMES"].ToInt32(0) },
                    },
                    Observacao = item["OBS"].ToString(),
                    Quantidade = item["QTDE_TOTAL"].ToInt32(0),
                    Responsavel = item["RESPONSAVEL"].ToString(),
                    IndicaPresencial = item["IndicaPresencial"].ToBoolean(),
                    Frete = item["Frete"].ToDecimal(0.00m),
                    Valor = item["VALOR_TOTAL"].ToDecimal(0.00m),
                    Peso = item["PESO"].ToDouble(0),
                    ValorNaoConferido = item["VALOR_NAO_CONFERIDO"].ToDecimal(0.00m),
                    Transportadora = new Transportadora { Nome = item["TRANSPORTADORA"].ToString() },
                    TipoFrete = new FreteAPagar { Tipo = item["TIPO_FRETE"].ToString() }

                }).ToList();
            return list;
        }

        /// <summary>
        /// Maps each joined item row to an ItemConsumivel carrying its own header copy, so n items
        /// give n separate Consumivel objects for the same header. That header has PedidoStatusLoja
        /// but, unlike ConvertData, no TipoOperacao, Transportadora, TipoFrete, Volume,
        /// IndicaPresencial or Frete.
        /// </summary>
        private List<ItemConsumivel> ConvertDataItem(TableControl source)
        {
            var list = new List<ItemConsumivel>();
            var rows = source.DataTable.Select().ToList();
            foreach (var item in rows)
            {
                var logAuxiliar = new ItemConsumivel
                {
                    Consumivel = new entities.Consumivel
                    {
                        Codigo = item["ID_CONSUMIVEL"].ToString().ToGuid(),
                        EntradaSaida = item["ENTRADA_SAIDA"].ToString(),
                        ClienteDestinatario = new entities.Cliente { Codigo = item["CLIENTE_VAREJO_DESTINATARIO"].ToString(), Nome = item["ClienteDest"].ToString() },
                        DataBaixaPedido = item["DATA_BAIXA_PEDIDO"].ToDateTime(),
                        Emissao = item["EMISSAO"].ToDateTime(),
                        FatorPreco = item["FATOR_PRECO"].ToDecimal(0.00m),
                        Filial = new entities.Filial { Codigo = item["COD_FILIAL"].ToString(), Nome = item["FILIAL"].ToString() },
                        FilialDestinatario = new entities.Filial { Codigo = item["FilialDest"].ToString(), Nome = item["FILIAL_DESTINATARIO"].ToString() },
                        FornecedorDestinatario = new entities.Terceiro { Codigo = item["FOR_CLI_ATACADO_DESTINATARIO"].ToString(), Nome = item["RazaoDest"].ToString() },
                        IndicaCancelada = item["ENTRADA_CANCELADA"].ToBoolean(),
                        IndicaConferida = item["ENTRADA_CONFERIDA"].ToBoolean(),
                        IndicaEncerrada = item["ENTRADA_SAIDA_ENCERRADA"].ToBoolean(),
                        NotaFiscal = new entities.NotaFiscal
                        {
                            Numero = item["NF_NUMERO"].ToString(),
                            Serie = new SerieNF()
                            {
                                Codigo = item["SERIE_NF"].ToString(),
                                Especie = new entities.EspecieSerie()
                                {
                                    Codigo = item["ESPECIE_SERIE"].ToString(),
                                    Nome = item["DESC_ESPECIE_SERIE"].ToString()
                                }
                            },
                            NaturezaOperacao = new NaturezaOperacao()
                            {
                                CFOP = item["NATUREZA"].ToString(),
                                Nome = item["NATUREZA_DESCRICAO"].ToString(),
                            }
                        },
                        Observacao = item["OBS"].ToString(),
                        PedidoStatusLoja = item["PEDIDO_STATUS_LOJA"].ToInt32(0),
                        Quantidade = item["QTDE_TOTAL"].ToInt32(0),
                        Responsavel = item["RESPONSAVEL"].ToString(),
                        Valor = item["VALOR_TOTAL"].ToDecimal(0.00m),
                        ValorNaoConferido = item["VALOR_NAO_CONFERIDO"].ToDecimal(0.00m),
                        Peso = item["PESO"].ToDouble(0)
                    },
                    ItemFiscal = new ItemFiscal { Codigo = item["CODIGO_ITEM"].ToString() },
                    Produto = new entities.Produto { Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd() },
                    CorProduto = new CorProduto { Codigo = item["COR_PRODUTO"].ToString().TrimEnd(), Nome = item["DESC_COR_PRODUTO"].ToString().TrimEnd() },
                    Preco1 = item["PRECO1"].ToDecimal(0.00m),
                    Preco2 = item["PRECO2"].ToDecimal(0.00m),
                    Preco3 = item["PRECO3"].ToDecimal(0.00m),
                    Preco4 = item["PRECO4"].ToDecimal(0.00m),
                    Desconto = item["Desconto"].ToDecimal(0.00m),
                    Quantidade = item["QTDE_SAIDA"].ToInt32(0),
                    Valor = item["VALOR"].ToDecimal(0.00m),
                    Tamanhos = new List<TamanhoConsumivel>(),
                    Grade = item["GRADE"]?.ToString()?.TrimEnd()
                };
                // Walks the 48 size slots of the product grade, skipping a blank name or one
                // containing '.', and records the slot number as Posicao. Example: TAMANHO_1 "P"
                // and TAMANHO_2 "M" with EN1 = 4, EN2 = 1, and TAMANHO_3 empty, give two sizes: P
                // at 1 with 4 and M at 2 with 1. A product with no matched grade has all TAMANHO_n
                // as DBNull, which ToString turns into "", so its Tamanhos list stays empty.
                for (var iCont = 1; iCont <= 48; iCont++)
                {
                    var tamanho = item["TAMANHO_" + iCont.ToString()]?.ToString();
                    if (string.IsNullOrWhiteSpace(tamanho) || tamanho.Contains('.')) continue;
                    logAuxiliar.Tamanhos.Add(new TamanhoConsumivel
                    {
                        Tamanho = new Tamanho { Nome = tamanho, Posicao = iCont},
                        Quantidade = item["EN" + iCont.ToString()].ToInt32(0)
                    });
                }
                list.Add(logAuxiliar);
            }
            return list;
        }

        /// <summary>
        /// Loads the items of one header; Guid.Empty returns every item of the configured store.
        /// </summary>
        public List<ItemConsumivel> GetItens(Guid codigo)
        {
            var query = GetQueryItem(codigo);
            return ConvertDataItem(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Returns QueryItem unchanged for Guid.Empty, and otherwise wraps it as derived table sw
        /// filtered on ID_CONSUMIVEL. The condition is built with a leading " and " of five
        /// characters that Substring(5) removes: " and ID_CONSUMIVEL = 'g'" becomes "ID_CONSUMIVEL
        /// = 'g'". Further conditions can be appended the same way before that step.
        /// </summary>
        public string GetQueryItem(Guid codigo)
        {
            var query = QueryItem;
            var where = string.Empty;
            if (codigo != Guid.Empty)
                where += $" and ID_CONSUMIVEL = '{codigo}'";
            if (!string.IsNullOrWhiteSpace(where))
                query = $"select * from ({query}) as sw where {where.Substring(5)}";
            return query;
        }

        /// <summary>
        /// Runs LX_GERAR_NFE_CONSUMIVEL for the header and returns (message, success). A non-blank
        /// scalar from the procedure counts as success, and a blank one gives a fixed failure text.
        /// Any exception inside is caught and returned as its message with false, including the
        /// returns-operation check and any null in the nature chain.
        /// </summary>
        public Tuple<string, bool> GerarNotaConsumivel(entities.Consumivel consumivel)
        {
            try
            {
                // Uses each reference's stored key (Item2), not the computed access key (Item3).
                var listaNF = GetNotaFiscalReferenciada(consumivel.Codigo.ToString());
                // Tipo must be reachable and non-null: a header from Get carries TipoOperacao, but
                // one built by ConvertDataItem does not, so it ends in the catch below.
                bool isTipoOperacaoDevolucao = consumivel.NotaFiscal.NaturezaOperacao.TipoOperacao.Tipo.Equals("D");
                // Keys are joined into one quoted argument, so K1 and K2 give 'K1,K2'. With no
                // references notas stays "'" of length 1, is reset to "", and selects the null
                // argument. A lone reference with a null key adds only a comma, which gives ''.
                string notas = "'";
                foreach (var item in listaNF)
                    notas += EscapeSql(item.Item2) + ",";

                if (notas.Length > 1) notas = notas.Substring(0, notas.Length - 1) + "'"; else notas = "";
                // Operation type "D" requires at least one referenced invoice when the header has
                // an invoice number; only an empty-string Numero bypasses the check.
                if (isTipoOperacaoDevolucao && notas.Equals(string.Empty) && consumivel.NotaFiscal.Numero != "")
                    throw new Exception("Não foi possível salvar a Nota!! Para esta operação é obrigatório referenciar as notas de Saída.");

                var sqlCommand = string.Empty;
                if (notas.Equals(string.Empty))
                    sqlCommand = $"exec LX_GERAR_NFE_CONSUMIVEL '{consumivel.Codigo}', null";
                else
                    sqlCommand = $"exec LX_GERAR_NFE_CONSUMIVEL '{consumivel.Codigo}', {notas}";

                var msg = _manager.SqlQueryUniq(sqlCommand);
                if (!string.IsNullOrWhiteSpace(msg))
                    return new Tuple<string, bool>(msg, true);
                else
                    return new Tuple<string, bool>("XML não foi gerado corretamente.", false);
            }
            catch (Exception ex)
            {
                return new Tuple<string, bool>(ex.Message, false);
            }
        }

        /// <summary>
        /// Removes every item row of the header in one statement and leaves the header row itself.
        /// </summary>
        public void DeleteItemConsumivel(entities.Consumivel consumivel)
        {
            var strSQLCommand = $"DELETE FROM LOJA_CONSUMIVEL_PRODUTO WHERE ID_CONSUMIVEL = '{consumivel.Codigo}'";
            _manager.SqlExecute(strSQLCommand);
        }

        /// <summary>
        /// Runs LX_CONSUMIVEL_IMPOSTOS for the header ID and maps each row to an
        /// ImpostoItemValores. An empty result throws instead of returning an empty list, and the
        /// catch rethrows the same exception with its original stack.
        /// </summary>
        public List<ImpostoItemValores> GetImpostoValores(string consumivelID)
        {
            try
            {
                var strSQLComand = $"exec LX_CONSUMIVEL_IMPOSTOS '{EscapeSql(consumivelID)}'";
                var retorno = _manager.SqlQuery(strSQLComand);
                if (!retorno.HasRows)
                    throw new Exception("Não há itens de impostos para mostrar.");

                var listaImpostoValores = new List<ImpostoItemValores>();
                foreach (DataRow itemRow in retorno.DataTable.Rows)
                {
                    var impostoLinha = new ImpostoItemValores
                    {
                        Codigo = itemRow["codigo"].ToString(),
                        NomeImposto = itemRow["nome_imposto"].ToString(),
                        ItemImpressao = itemRow["item_impressao"].ToString(),
                        SubItemTamanho = itemRow["sub_item_tamanho"].ToInt32(0),
                        IDImposto = itemRow["id_imposto"].ToInt32(0),
                        TaxaImposto = itemRow["taxa_imposto"].ToDecimal(0.00m),
                        Incidencia = itemRow["incidencia"].ToInt32(0),
                        ValorImposto = itemRow["valor_imposto"].ToDecimal(0.00m),
                        BaseImposto = itemRow["base_imposto"].ToDecimal(0.00m)
                    };
                    listaImpostoValores.Add(impostoLinha);
                }

                return listaImpostoValores;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Inserts one reference row with a fresh ID on every call, with no update or duplicate
        /// check. Adding the same invoice twice therefore stores two rows, and both keys later go
        /// into GerarNotaConsumivel's list.
        /// </summary>
        public void AddNotaFiscalReferenciada(Guid consumivelID, entities.NotaFiscal notafiscal)
        {
            try
            {
                var dq = new DataQuery("CONSUMIVEIS_NOTA_FISCAL_REFERENCIA");
                dq.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid().ToString()));
                dq.AddColumnItem(new PairColumnValue("CONSUMIVEL_ID", consumivelID.ToString()));
                // A null Filial or Serie is written as a null column value instead of throwing.
                dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL", notafiscal.Filial == null ? null : notafiscal.Filial?.Codigo));
                dq.AddColumnItem(new PairColumnValue("NF_NUMERO", notafiscal.Numero));
                dq.AddColumnItem(new PairColumnValue("SERIE_NF", notafiscal.Serie == null ? null : notafiscal.Serie.Codigo));
                dq.AddColumnItem(new PairColumnValue("CHAVE_NFE_REF", notafiscal.NFE?.Chave));
                string strSQLCommand = dq.InsertString();
                _manager.SqlExecute(strSQLCommand);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns (row ID, stored key or null, computed access key) for each reference of the
        /// header, ordered by the matched invoice's number and series. CHAVE_ACESSO joins the
        /// pieces labelled in the SQL. CONVERT style 12 gives yymmdd, and LEFT 4 keeps year and
        /// month. Under SQL Server's default null concatenation, any missing piece, such as an
        /// unmatched city or invoice, makes the whole value NULL, which ToString turns into an
        /// empty string.
        /// </summary>
        public List<Tuple<string, string, string>> GetNotaFiscalReferenciada(string consumivelID)
        {
            var strSQLComand = $@"
                    SELECT 
                        A.ID,
	                    a.CHAVE_NFE_REF as chave_nfe, 
	                    CHAVE_ACESSO = ''
	                    + (SELECT LEFT(COD_MUNICIPIO_IBGE, 2) FROM LCF_LX_MUNICIPIO WHERE DESC_MUNICIPIO = DBO.FX_REPLACE_CARACTER_ESPECIAL_NFE(0, C.CIDADE))
	                    + LEFT(CONVERT(VARCHAR(6), B.EMISSAO, 12), 4)								-- AAMM DA EMISSAO
	                    + REPLACE(REPLACE(REPLACE(RTRIM(C.CGC_CPF), '-', ''), '/', ''), '.', '')	-- CNPJ DA FILIAL
	                    + RTRIM(E.NUMERO_MODELO_FISCAL)												-- MODELO FISCAL
	                    + '0'																		-- ZERO
	                    + RTRIM(E.NUMERO_MODELO_FISCAL)												-- MODELO FISCAL
	                    + RTRIM(A.NF_NUMERO)														-- NUMERO_NF REFERENCIADA
                    FROM CONSUMIVEIS_NOTA_FISCAL_REFERENCIA A
                    left JOIN LOJA_NOTA_FISCAL B ON B.CODIGO_FILIAL = A.CODIGO_FILIAL AND B.NF_NUMERO = A.NF_NUMERO AND B.SERIE_NF = A.SERIE_NF
                    left JOIN CADASTRO_CLI_FOR C ON C.COD_CLIFOR = A.CODIGO_FILIAL
                    left JOIN SERIES_NF D ON D.SERIE_NF = A.SERIE_NF
                    left JOIN CTB_ESPECIE_SERIE E ON E.ESPECIE_SERIE = D.ESPECIE_SERIE
                    WHERE CONSUMIVEL_ID = '{EscapeSql(consumivelID)}' 
                    ORDER BY B.NF_NUMERO, B.SERIE_NF
            ";
            var retorno = _manager.SqlQuery(strSQLComand);
            List<Tuple<string, string, string>> lstRetorno = new List<Tuple<string, string, string>>();

            foreach (DataRow row in retorno.DataTable.Rows)
            {
                var id = row["ID"].ToString();
                // A DBNull key becomes null rather than "", and GerarNotaConsumivel relies on that
                // when it builds its key list.
                var chave_nfe = (row["CHAVE_NFE"] == DBNull.Value) ? null : row["CHAVE_NFE"].ToString();
                var chave_acesso = row["CHAVE_ACESSO"].ToString();
                lstRetorno.Add(new Tuple<string, string, string>(id, chave_nfe, chave_acesso));
            }
            return lstRetorno;
        }

        /// <summary>
        /// Deletes a single reference by its row ID, the first tuple item returned by
        /// GetNotaFiscalReferenciada.
        /// </summary>
        public void DeleteNotaFiscalReferenciada(string id)
        {
            var strSQLCommand = $"DELETE FROM CONSUMIVEIS_NOTA_FISCAL_REFERENCIA WHERE ID = '{EscapeSql(id)}'";
            _manager.SqlExecute(strSQLCommand);
        }

        /// <summary>
        /// Looks up ctb_tipo_operacao and natureza_saida for natureza_operacao, then calls
        /// fn_InvoiceTaxExpt with them, the escaped arguments and the fixed 'S', 'P' and default.
        /// When no nature matches, both SQL variables stay NULL and are passed that way.
        /// </summary>
        public int? GetExcecaoImposto(string tipo_operacao, string codigo_cliente, string indicador_cfop,
            string filial_nome, string data, string tributo_origem, string natureza_operacao,
            string produto, string nome_cliente, string operacao_fiscal, string codigo_filial)
        {
            string strSQLComand = @"declare @tipo_operacao int, @operacao_fiscal varchar(15)
                        
                        select @tipo_operacao = a.ctb_tipo_operacao, @operacao_fiscal = a.natureza_saida   
                        from lojas_natureza_operacao a 
                        where natureza_operacao_codigo = '" + EscapeSql(natureza_operacao) + @"'

                        select dbo.fn_InvoiceTaxExpt(@tipo_operacao, '" + EscapeSql(codigo_cliente) + @"', '" + EscapeSql(indicador_cfop) + @"', 'S', 
                                                        '" + EscapeSql(filial_nome) + @"', '" + EscapeSql(data) + "', '" + EscapeSql(tributo_origem) + @"', '" + EscapeSql(natureza_operacao) + @"', '" + EscapeSql(produto) + @"',  
							                            '" + EscapeSql(nome_cliente) + @"', 'P', @operacao_fiscal, '" + EscapeSql(codigo_filial) + @"', default)";


            // SqlQueryUniq reads a single scalar. Null or blank text gives null, "12" gives 12,
            // and any non-integer text makes Int32.Parse throw a FormatException.
            var strExceção = _manager.SqlQueryUniq(strSQLComand);
            if(string.IsNullOrWhiteSpace(strExceção))
            {
                return null;
            }
            else
            {
                return Int32.Parse(strExceção);
            }
        }

        /// <summary>
        /// Doubles every single quote so the value stays inside its SQL string literal, so it's
        /// becomes it''s. Null returns null, which C# string concatenation then treats as empty.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
