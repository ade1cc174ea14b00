/*
 * Reads the configured store's retail sales from SQL Server and maps them to sale, item,
 * consolidated and per-line entities. It also cancels sales and reassigns their sellers. Every
 * statement is text built here in a fixed order: a base SELECT limited to Config.CodLoja, then
 * clauses that need the table alias A appended to that inner text, then optional filters applied
 * in an outer "select * from (...) as sub" over the inner column aliases. The result goes to
 * _manager.SqlQuery, SqlQueryUniq or SqlExecute. Each method that returns Venda entities passes
 * its rows through ConvertData, so every base query must expose the columns ConvertData reads.
 * Config.TabelaSat decides which base query GetAll, Count, Get(ticket, data) and GetByChaveNF use.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    /// <summary>
    /// Holds no state besides _manager, so each call rebuilds its SQL from the current Config, user
    /// id and gerente flag rather than from anything cached.
    /// </summary>
    public class Venda : IVenda
    {
        /// <summary>
        /// Supplies Config (CodLoja, TabelaSat, VendedorVenda), the logged user's id, the IsGerente
        /// flag and the SqlQuery, SqlQueryUniq and SqlExecute calls that run every statement here.
        /// A constructor sets it once and nothing replaces it afterwards.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds the Manager from System.Web.HttpContext.Current, so this constructor is meant for
        /// code running inside an ASP.NET request; the other constructor takes a ready Manager
        /// instead.
        /// </summary>
        public Venda() : this(new Manager(System.Web.HttpContext.Current))
        {

        }
        /// <summary>
        /// Stores the given Manager as is; nothing here checks it, so a null pManager only shows up
        /// when a query method first reads _manager.
        /// </summary>
        public Venda(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside one quoted SQL literal: O'Neil
        /// becomes O''Neil. A null input stays null through ?., and a null interpolated or
        /// concatenated into the SQL text becomes empty, so the literal reads ''. Values not passed
        /// through here, such as CodLoja and UsuarioLogadoId, go into the SQL as they are.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns every row of data.DataTable into one entities.Venda, in row order; an empty table
        /// gives an empty list. Columns are read by name through the DataRow indexer, which throws
        /// when a column is absent, so each query handed here carries every such column, even as a
        /// constant like '' as ID_LOJA_CF_SAT. Only the ref* columns and TipoPedido are checked for
        /// presence first. DataTable name lookup ignores case, so refnfNumero from Query satisfies
        /// refnfnumero here. Most text fields are TrimEnd-ed after ?. so a null cell value stays
        /// null.
        /// </summary>
        private static List<entities.Venda> ConvertData(TableControl data)
        {
            // Total is VALOR_TIKET and ValorPago is VALOR_TIKET minus DESCONTO_PGTO, so 100 and 5
            // give Total 100 and ValorPago 95. NotaFiscalReferencia fields become "" when the ref
            // columns are missing, as in the three per-seller queries. TipoPedido reads a column
            // named TipoPedido: the two QueryPorVendedor variants alias it tipopedido and match,
            // while the others only have TIPO_PEDIDO, so their rows get (TipoPedido)0. Estado
            // takes UF for both Sigla and Nome, and NotaFiscal.Filial repeats the sale's store.
            // Status parses the SQL value 1 or 2, with StatusVenda.Concluido passed to ToEnum.
            var vendas = data.DataTable.Select().ToList().Select(item =>
                new entities.Venda
                {
                    Emissao = item["DATA_VENDA"].ToDateTime(DateTime.Today),
                    Terminal = new entities.Terminal
                    {
                        Codigo = item["TERMINAL"]?.ToString()?.TrimEnd(),
                        CodigoImpressora = item["CODIGO_IMPRESSORA"]?.ToString()?.TrimEnd(),
                        Impressora = item["IMPRESSORA"]?.ToString()?.TrimEnd(),
                    },
                    NotaFiscalReferencia = new entities.NotaFiscal() {
                        Numero = item.Table.Columns.Contains("refnfnumero") ? item["refnfnumero"].ToString() : "",
                        Serie = new SerieNF() { Codigo = item.Table.Columns.Contains("refSerie") ? item["refSerie"].ToString() : "" },
                        PDFFile = item.Table.Columns.Contains("refPDFFILE") ? item["refPDFFILE"].ToString() : "",
                    },
                    Pecas = item["PECAS"].ToInt32(),
                    Ticket = item["TICKET"]?.ToString()?.TrimEnd(),
                    Status = item["STATUS"].ToEnum<StatusVenda>(StatusVenda.Concluido),
                    Subtotal = item["SUBTOTAL"].ToDecimal(),
                    Total = item["VALOR_TIKET"].ToDecimal(),
                    ValorPago = item["VALOR_TIKET"].ToDecimal() - item["DESCONTO_PGTO"].ToDecimal(),
                    Desconto = item["DESCONTO"].ToDecimal(),
                    DescontoCondicaoPagamento = item["DESCONTO_PGTO"].ToDecimal(),
                    Troca = item["TROCA"] == null ? 0 : item["TROCA"].ToDecimal(),
                    Acrescimo = item["ACRESCIMO"] == null ? 0 : item["ACRESCIMO"].ToDecimal(),
                    CondicaoPagamento = new CondicaoPagamento
                    {
                        Codigo = item["COD_FORMA_PGTO"]?.ToString()?.TrimEnd(),
                        Nome = item["FORMA_PGTO"]?.ToString()?.TrimEnd(),
                    },
                    Observacao = item["OBS"]?.ToString()?.TrimEnd(),
                    TabelaPreco = new entities.TabelaPreco
                    {
                        Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd(),
                        Nome = item["TABELA"]?.ToString()?.TrimEnd(),
                    },
                    OperacaoVenda = new entities.OperacaoVenda
                    {
                        Codigo = item["OPERACAO_VENDA"]?.ToString()?.TrimEnd(),
                        Nome = item["DESC_OPERACAO_VENDA"]?.ToString()?.TrimEnd(),
                    },
                    Cliente = new entities.Cliente
                    {
                        Codigo = item["CODIGO_CLIENTE"]?.ToString()?.TrimEnd(),
                        CPF = item["CPF_CGC"]?.ToString()?.TrimEnd(),
                        Nome = item["APELIDO"]?.ToString()?.TrimEnd()?.ToDefault(item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd()),
                        NomeCompleto = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                        Endereco = new Endereco
                        {
                            Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd(),
                            Linha2 = item["NUMERO"]?.ToString()?.TrimEnd(),
                            Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd(),
                            Bairro = item["BAIRRO"]?.ToString()?.TrimEnd(),
                            Cidade = new Cidade { Nome = item["CIDADE"]?.ToString()?.TrimEnd() },
                            Estado = new Estado { Sigla = item["UF"]?.ToString()?.TrimEnd(), Nome = item["UF"]?.ToString()?.TrimEnd() },
                            CEP = item["CEP"]?.ToString()?.TrimEnd()
                        },
                        Email = item["EMAIL"]?.ToString()?.TrimEnd(),
                        Telefone = new Telefone
                        {
                            DDD = item["DDD"]?.ToString()?.TrimEnd(),
                            Numero = item["TELEFONE"]?.ToString()?.TrimEnd(),
                            Tipo = TipoTelefone.Residencial
                        }
                    },
                    Filial = new entities.Filial
                    {
                        Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                        Nome = item["FILIAL"]?.ToString()?.TrimEnd(),
                    },
                    Vendedor = new entities.Vendedor()
                    {
                        Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(),
                        Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                        NomeCompleto = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
                    },
                    CriadoEm = item["DATA_DIGITACAO"].ToDateTime(DateTime.Today),
                    NotaFiscal = new entities.NotaFiscal()
                    {
                        Numero = item["NUMERO_FISCAL_VENDA"]?.ToString()?.TrimEnd(),
                        IDCFSAT = item["ID_LOJA_CF_SAT"].ToString(),
                        Serie = new SerieNF()
                        {
                            Codigo = item["SERIE_NF_SAIDA"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_SERIE_NF"]?.ToString()?.TrimEnd(),
                            Especie = new entities.EspecieSerie()
                            {
                                Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                                NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                            }
                        },
                        Filial = new entities.Filial()
                        {
                            Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd(),
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd()
                        },
                        NFE = new entities.NotaFiscal.NFENotaFiscal
                        {
                            Chave = item["CHAVE_NFE"]?.ToString()?.TrimEnd(),
                            ProtocoloAutorizacao = item["PROTOCOLO_AUTORIZACAO_NFE"]?.ToString()?.TrimEnd(),
                            DataAutorizacao = item["DATA_AUTORIZACAO_NFE"].ToDateTimeNullable(),
                            Status = item["STATUS_NFE"].ToString()
                        },
                        PDFFile = item["PDF_FILE"]?.ToString(),
                    },
                    Pedido = new entities.Pedido()
                    {
                        Numero = item["PEDIDO"]?.ToString()?.TrimEnd(),
                        TipoPedido = (TipoPedido)(item.Table.Columns["TipoPedido"] == null ? 0 : int.Parse(item["TipoPedido"].ToString()))
                    },
                    SlipDesconto = item["SLIPDESCONTO"].ToString()
                }).ToList();

            return vendas;
        }

        /// <summary>
        /// Main sale query, used when Config.TabelaSat is set and always by GetByChaveNFE and
        /// Get(pedido). Each LOJA_VENDA sale of the store appears once per combination of its
        /// left-joined rows, for instance once per matching loja_venda_pgto row. The inner joins to
        /// loja_vendedores, lojas_varejo and loja_terminais drop any sale whose seller, store or
        /// terminal row is missing. The text ends with the CODIGO_FILIAL condition and nothing
        /// after it, which lets callers append " and ..." clauses that can still name the alias A.
        /// </summary>
        private string Query
        {
            // STATUS is 1 when DATA_HORA_CANCELAMENTO is null and 2 when it is set, the two values
            // ConvertData maps to StatusVenda. CodLoja is interpolated inside quotes on every get,
            // so the text always follows the current Config.
            get
            {
                // SUBTOTAL and VALOR_TIKET both add a parcel sum for the outer ticket:
                // loja_venda_parcelas rows with tipo_pgto '&&' are joined back to LOJA_VENDA by
                // caixa, terminal and filial, and their VALOR is negated and summed. isnull turns
                // "no rows" into 0. Parcels of -20 and -10 with A.VALOR_TIKET 100 give VALOR_TIKET
                // 130, and with no such parcels it stays 100. SUBTOTAL adds the same sum to
                // VALOR_VENDA_BRUTA. The fiscal columns prefer loja_nota_fiscal (I) and fall back
                // to LOJA_CF_SAT (Y). ACRESCIMO is 0 whenever VALOR_CANCELADO is nonzero.
                return $@"SELECT 
					A.TICKET,
					A.CODIGO_CLIENTE,
                    A.VALOR_CANCELADO,
					A.DATA_VENDA,
                    A.TERMINAL,
                    TROCA = A.VALOR_TROCA,
					PECAS = A.QTDE_TOTAL,
					SUBTOTAL = (
								select 
									isnull(valor,0) 
								from (
									select 
										SUM(VALOR * -1) as valor 
									from 
										loja_venda_parcelas lvp
										inner join LOJA_VENDA lv on lv.LANCAMENTO_CAIXA = lvp.LANCAMENTO_CAIXA and lv.terminal = lvp.terminal and lv.CODIGO_FILIAL = lvp.CODIGO_FILIAL
									where 
										TICKET= A.TICKET and tipo_pgto = '&&'
								) as sub
								--) + A.VALOR_TIKET + (CASE WHEN A.VALOR_CANCELADO = 0 THEN (A.DESCONTO - A.ACRESCIMO + A.VALOR_TROCA) ELSE 0 END)
) + A.VALOR_VENDA_BRUTA
,

					VALOR_TIKET = (select isnull(valor,0) from (select SUM(VALOR * -1) as valor from loja_venda_parcelas lvp
									inner join LOJA_VENDA lv on lv.LANCAMENTO_CAIXA = lvp.LANCAMENTO_CAIXA and lv.terminal = lvp.terminal and lv.CODIGO_FILIAL = lvp.CODIGO_FILIAL
									where TICKET= A.TICKET and tipo_pgto = '&&') as sub) + A.VALOR_TIKET,
					STATUS = 
						CASE 
							WHEN A.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
							WHEN A.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
						ELSE - 1 END,
					A.CODIGO_FILIAL,
					A.VENDEDOR, 
					A.CODIGO_TAB_PRECO, 
                    F.TABELA,
					A.OPERACAO_VENDA, 
                    G.DESC_OPERACAO_VENDA,
					A.DESCONTO,
					OBS = '', 
					TIPO_PEDIDO = 0,
					D.COD_FORMA_PGTO,
                    h.FORMA_PGTO,
					B.CLIENTE_VAREJO,
                    b.APELIDO,
                    b.EMAIL,
                    b.DDD,
                    b.TELEFONE,
                    b.ENDERECO,
                    b.NUMERO,
                    b.COMPLEMENTO,
                    b.BAIRRO,
                    b.CIDADE,
                    b.UF,
                    b.PAIS,
                    b.CEP,
					B.CPF_CGC,
                    y.ID_LOJA_CF_SAT,
					ITENS = (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA),
					C.NOME_VENDEDOR,
					C.VENDEDOR_APELIDO,
                    E.FILIAL,
                    A.PERIODO_FECHAMENTO,
                    A.DATA_DIGITACAO,
                    isnull( D.NUMERO_FISCAL_VENDA, y.cf_numero ) as NUMERO_FISCAL_VENDA,
                    isnull( D.SERIE_NF_SAIDA, y.serie_nf) as SERIE_NF_SAIDA ,
                    DESC_SERIE_NF = K.DESCRICAO,
                    K.ESPECIE_SERIE,
                    L.DESC_ESPECIE_SERIE,
                    L.NUMERO_MODELO_FISCAL,
                    isnull(I.CHAVE_NFE, y.chave_cfe) as CHAVE_NFE,
                    isnull( I.PROTOCOLO_AUTORIZACAO_NFE, cast( y.PROTOCOLO_AUTORIZACAO_CFE as varchar(128)) ) as PROTOCOLO_AUTORIZACAO_NFE,
                    isnull(I.DATA_AUTORIZACAO_NFE, y.DATA_AUTORIZACAO_CFE) as DATA_AUTORIZACAO_NFE,
                    STATUS_NFE = coalesce(i.STATUS_NFE, y.STATUS_CFE),
                    J.PEDIDO,
                    D.DESCONTO_PGTO,
                    h.DEVOLUCAO,
                    h.CREDITO,
                    a.SLIPDESCONTO,
                    i.PDF_FILE,
                    ACRESCIMO = case when A.VALOR_CANCELADO = 0 then a.Acrescimo else 0 end ,
                    ref.pdf_File as refPDFFILE,
                    ref.nf_numero as refnfNumero,
                    ref.serie_nf as refSerie,
                    lt.Impressora,
                    lt.Codigo_Impressora
				    FROM LOJA_VENDA A (nolock)
				        left join clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente
				        join loja_vendedores c (nolock) on a.vendedor = c.vendedor
                        join lojas_varejo e (nolock) on a.codigo_filial = e.codigo_filial
                        join loja_terminais lt (nolock) on lt.terminal = a.terminal and lt.codigo_filial = a.codigo_filial
				        left join loja_venda_pgto d (nolock) on d.codigo_filial = a.codigo_filial and d.terminal = a.terminal and d.lancamento_caixa = a.lancamento_caixa
                        left join tabelas_preco f (nolock) on a.codigo_tab_preco = f.codigo_tab_preco
                        left join loja_operacoes_venda g (nolock) on a.operacao_venda = g.operacao_venda
                        left join loja_formas_pgto h (nolock) on d.cod_forma_pgto = h.cod_forma_pgto
                        left join loja_nota_fiscal i (nolock) on  d.codigo_filial = i.codigo_filial and d.numero_fiscal_venda = i.nf_numero and d.serie_nf_saida = i.serie_nf
                        left join LOJA_CF_SAT y (nolock) on d.guid_venda_sat = y.guid_venda_sat
                        left join loja_pedido j (nolock) on a.codigo_filial = j.codigo_filial_origem and a.ticket = j.ticket_venda and a.data_venda = j.data
                        left join series_nf k (nolock) on i.serie_nf = k.serie_nf
                        left join ctb_especie_serie l (nolock) on k.especie_serie = l.especie_serie
                        left join loja_nota_fiscal ref (nolock) on  d.codigo_filial = ref.codigo_filial and d.nf_numero_referencia = ref.nf_numero and d.Serie_NF_Referencia = ref.serie_nf
				    WHERE 
					    A.CODIGO_FILIAL= '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Used instead of Query when Config.TabelaSat is off. It has no LOJA_CF_SAT join, so the
        /// fiscal number, series, key, protocol, date and status come only from loja_venda_pgto and
        /// loja_nota_fiscal, and ID_LOJA_CF_SAT is the constant ''. Its column list still covers
        /// everything ConvertData reads, including the ref* columns of the referenced note.
        /// </summary>
        private string QueryLojaNotaFiscal
        {
            get
            {
                // SUBTOTAL here is the parcel sum plus VALOR_TIKET plus DESCONTO minus ACRESCIMO,
                // not VALOR_VENDA_BRUTA. With no '&&' parcels, VALOR_TIKET 90, DESCONTO 15 and
                // ACRESCIMO 5 give SUBTOTAL 100 and VALOR_TIKET 90. ACRESCIMO is returned as
                // stored, without the VALOR_CANCELADO test that Query applies.
                return $@"SELECT 
					A.TICKET,
					A.CODIGO_CLIENTE,
					A.DATA_VENDA,
                    A.TERMINAL,
                    TROCA = A.VALOR_TROCA,
					PECAS = A.QTDE_TOTAL,
					SUBTOTAL = (select isnull(valor,0) from (select SUM(VALOR * -1) as valor from loja_venda_parcelas lvp
									inner join LOJA_VENDA lv on lv.LANCAMENTO_CAIXA = lvp.LANCAMENTO_CAIXA and lv.terminal = lvp.terminal and lv.CODIGO_FILIAL = lvp.CODIGO_FILIAL
									where TICKET= A.TICKET and tipo_pgto = '&&') as sub) + A.VALOR_TIKET + A.DESCONTO - A.ACRESCIMO,
					VALOR_TIKET = (select isnull(valor,0) from (select SUM(VALOR * -1) as valor from loja_venda_parcelas lvp
									inner join LOJA_VENDA lv on lv.LANCAMENTO_CAIXA = lvp.LANCAMENTO_CAIXA and lv.terminal = lvp.terminal and lv.CODIGO_FILIAL = lvp.CODIGO_FILIAL
									where TICKET= A.TICKET and tipo_pgto = '&&') as sub) + A.VALOR_TIKET,
					STATUS = 
						CASE 
							WHEN A.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
							WHEN A.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
						ELSE - 1 END,
					A.CODIGO_FILIAL,
					A.VENDEDOR, 
                    '' as ID_LOJA_CF_SAT,
					A.CODIGO_TAB_PRECO, 
                    F.TABELA,
					A.OPERACAO_VENDA, 
                    G.DESC_OPERACAO_VENDA,
					A.DESCONTO,
					OBS = '', 
					TIPO_PEDIDO = 0,
					D.COD_FORMA_PGTO,
                    h.FORMA_PGTO,
					B.CLIENTE_VAREJO,
                    b.APELIDO,
                    b.EMAIL,
                    b.DDD,
                    b.TELEFONE,
                    b.ENDERECO,
                    b.NUMERO,
                    b.COMPLEMENTO,
                    b.BAIRRO,
                    b.CIDADE,
                    b.UF,
                    b.PAIS,
                    b.CEP,
					B.CPF_CGC,
					ITENS = (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA),
					C.NOME_VENDEDOR,
					C.VENDEDOR_APELIDO,
                    E.FILIAL,
                    A.PERIODO_FECHAMENTO,
                    A.DATA_DIGITACAO,
                    D.NUMERO_FISCAL_VENDA,
                    D.SERIE_NF_SAIDA,
                    DESC_SERIE_NF = K.DESCRICAO,
                    K.ESPECIE_SERIE,
                    L.DESC_ESPECIE_SERIE,
                    L.NUMERO_MODELO_FISCAL,
                    I.CHAVE_NFE,
                    I.PROTOCOLO_AUTORIZACAO_NFE,
                    I.DATA_AUTORIZACAO_NFE,
                    STATUS_NFE = i.STATUS_NFE,
                    J.PEDIDO,
                    D.DESCONTO_PGTO,
                    h.DEVOLUCAO,
                    h.CREDITO,
                    a.SLIPDESCONTO,
                    i.PDF_FILE,
                    A.ACRESCIMO,
                    lt.Impressora,
                    lt.Codigo_Impressora,
                    ref.pdf_File as refPDFFILE,
                    ref.nf_numero as refnfNumero,
                    ref.serie_nf as refSerie
				    FROM LOJA_VENDA A (nolock)
				        left join clientes_varejo b  (nolock) on a.codigo_cliente = b.codigo_cliente
				        join loja_vendedores c  (nolock) on a.vendedor = c.vendedor
                        join lojas_varejo e  (nolock) on a.codigo_filial = e.codigo_filial
                        join loja_terminais lt  (nolock) on lt.terminal = a.terminal and lt.codigo_filial = a.codigo_filial
				        left join loja_venda_pgto d  (nolock) on d.codigo_filial = a.codigo_filial and d.terminal = a.terminal and d.lancamento_caixa = a.lancamento_caixa
                        left join tabelas_preco f  (nolock) on a.codigo_tab_preco = f.codigo_tab_preco
                        left join loja_operacoes_venda g  (nolock) on a.operacao_venda = g.operacao_venda
                        left join loja_formas_pgto h  (nolock) on d.cod_forma_pgto = h.cod_forma_pgto
                        left join loja_nota_fiscal i  (nolock) on  d.codigo_filial = i.codigo_filial and d.numero_fiscal_venda = i.nf_numero and d.serie_nf_saida = i.serie_nf
                        left join loja_pedido j  (nolock) on a.codigo_filial = j.codigo_filial_origem and a.ticket = j.ticket_venda and a.data_venda = j.data
                        left join series_nf k (nolock) on i.serie_nf = k.serie_nf
                        left join ctb_especie_serie l (nolock) on k.especie_serie = l.especie_serie
                        left join loja_nota_fiscal ref on  d.codigo_filial = ref.codigo_filial and d.nf_numero_referencia = ref.nf_numero and d.Serie_NF_Referencia = ref.serie_nf
				    WHERE 
					    A.CODIGO_FILIAL= '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Finds the order number (loja_pedido_venda.PEDIDO) behind the sale whose fiscal key
        /// equals chave. The path runs from the payment row to LOJA_VENDA by caixa, terminal and
        /// filial, then to loja_pedido_venda by ticket and filial. The TOP 1 has no ORDER BY, so
        /// when several rows match, this code does not fix which one SqlQueryUniq returns.
        /// </summary>
        public string GetNumeroPedidoOrigemByChaveNFE(string chave)
        {
            // Escaped once here and then reused in every literal of both query variants.
            chave = EscapeSql(chave);
            string query = string.Empty;
            // With TabelaSat the key may be a loja_nota_fiscal chave_nfe or a loja_cf_sat
            // CHAVE_CFE, so both left joins are kept and either match qualifies; without it only
            // chave_nfe is compared.
            if (_manager.Config.TabelaSat)
            {
                query = @"select top 1 e.PEDIDO from LOJA_VENDA_PGTO a
                      left join loja_nota_fiscal b on b.NF_NUMERO = a.numero_fiscal_venda
                      left join loja_cf_sat c on c.GUID_VENDA_SAT = a.GUID_VENDA_SAT
                      join LOJA_VENDA d on d.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA
                          and d.terminal = a.terminal and d.CODIGO_FILIAL = a.CODIGO_FILIAL
                      join loja_pedido_venda e on e.ticket = d.ticket and e.CODIGO_FILIAL = d.CODIGO_FILIAL
                    where b.chave_nfe = '" + chave + "' or c.CHAVE_CFE = '" + chave + "'";
            }
            else
            {
                query = @"select top 1 e.PEDIDO from LOJA_VENDA_PGTO a
                      left join loja_nota_fiscal b on b.NF_NUMERO = a.numero_fiscal_venda
                      join LOJA_VENDA d on d.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA
                          and d.terminal = a.terminal and d.CODIGO_FILIAL = a.CODIGO_FILIAL
                      join loja_pedido_venda e on e.ticket = d.ticket and e.CODIGO_FILIAL = d.CODIGO_FILIAL
                    where b.chave_nfe = '" + chave + "' ";
            }


            string result = _manager.SqlQueryUniq(query);

            return result;
        }

        /// <summary>
        /// Always filters Query, whatever TabelaSat says, so the LOJA_CF_SAT join is always
        /// present. CHAVE_NFE there is the loja_nota_fiscal key, or the coupon key when the former
        /// is null, so either kind of key can be passed. ConvertData maps every match and only the
        /// first is kept; with no match the result is null.
        /// </summary>
        public entities.Venda GetByChaveNFE(string chaveNFE)
        {
            var query = $@"select * from ({Query}) as sub where CHAVE_NFE = '{EscapeSql(chaveNFE)}'";

            var venda = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return venda;
        }

        /// <summary>
        /// Per-seller sale query behind GetAllVendedores. It yields one row per LOJA_VENDA_PRODUTO
        /// line of a ticket, carrying the seller tied to that line through LOJA_VENDA_VENDEDORES by
        /// ID_VENDEDOR and TICKET, so a sale whose lines belong to two sellers shows rows for both.
        /// Product and troca rows are matched on TICKET only. Unlike Query, clientes_varejo is an
        /// inner join here, so sales without a customer row are left out.
        /// </summary>
        private string QueryVendedores
        {
            get
            {
                // VALOR_TIKET is the line's PRECO_LIQUIDO × QTDE. For line ITEM '1', a joined
                // troca's PRECO_LIQUIDO × QTDE is subtracted when one exists: item 1 at 50 × 2
                // with a troca of 30 × 1 gives 70, and item 2 at 25 × 1 gives 25. Each troca row
                // of the ticket pairs with each product line through the left join. SUBTOTAL uses
                // the sale header with isnull on every part. Acrescimo and ID_LOJA_CF_SAT are
                // constants so that ConvertData finds those columns.
                return $@"SELECT 
					VALOR_TIKET =  
						CASE 
							WHEN M.ITEM = '1'  and o.PRECO_LIQUIDO IS NOT NULL						THEN ((m.PRECO_LIQUIDO * m.QTDE) - (O.PRECO_LIQUIDO * O.QTDE))
							ELSE (m.PRECO_LIQUIDO * m.QTDE) END,
                    TROCA = A.VALOR_TROCA,
					m.QTDE,
					n.VENDEDOR,
					A.TICKET,
					A.CODIGO_CLIENTE,
					A.DATA_VENDA,
                    A.TERMINAL,
					PECAS = A.QTDE_TOTAL,
					SUBTOTAL = isnull( A.VALOR_TIKET, 0) + isnull( A.DESCONTO, 0) - isnull( A.ACRESCIMO, 0),
					STATUS = 
						CASE 
							WHEN A.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
							WHEN A.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
						ELSE - 1 END,
					A.CODIGO_FILIAL,
					A.CODIGO_TAB_PRECO, 
                    Desconto = A.Desconto ,
                    F.TABELA,
					A.OPERACAO_VENDA, 
                    G.DESC_OPERACAO_VENDA,
					OBS = '', 
					TIPO_PEDIDO = 0,
					D.COD_FORMA_PGTO,
                    h.FORMA_PGTO,
					B.CLIENTE_VAREJO,
                    b.APELIDO,
                    b.EMAIL,
                    b.DDD,
                    b.TELEFONE,
                    b.ENDERECO,
                    b.NUMERO,
                    b.COMPLEMENTO,
                    b.BAIRRO,
                    b.CIDADE,
                    b.UF,
                    b.PAIS,
                    b.CEP,
					B.CPF_CGC,
					ITENS = (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA),
					CANCELADO = (SELECT (SUM(PRECO_LIQUIDO) * SUM(QTDE)) FROM LOJA_VENDA_TROCA WHERE TICKET = A.TICKET),
                    C.NOME_VENDEDOR,
					C.VENDEDOR_APELIDO,
                    E.FILIAL,
                    A.PERIODO_FECHAMENTO,
                    A.DATA_DIGITACAO,
                    D.NUMERO_FISCAL_VENDA,
                    D.SERIE_NF_SAIDA,
                    DESC_SERIE_NF = K.DESCRICAO,
                    K.ESPECIE_SERIE,
                    L.DESC_ESPECIE_SERIE,
                    L.NUMERO_MODELO_FISCAL,
                    I.CHAVE_NFE,
                    I.PROTOCOLO_AUTORIZACAO_NFE,
                    I.DATA_AUTORIZACAO_NFE,
                    STATUS_NFE = i.STATUS_NFE,
                    J.PEDIDO,
                    D.DESCONTO_PGTO,
                    M.ITEM,
                    I.PDF_FILE,
                    a.SLIPDESCONTO,
                    0 as Acrescimo,
                    lt.Impressora,
                    lt.Codigo_Impressora,
                    '' as ID_LOJA_CF_SAT
				    FROM LOJA_VENDA A (nolock)
				        join clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente
                        join lojas_varejo e (nolock) on a.codigo_filial = e.codigo_filial
                        join LOJA_VENDA_PRODUTO m (nolock) on m.TICKET = a.TICKET
                        join LOJA_VENDA_VENDEDORES n (nolock) on  n.ID_VENDEDOR = m.ID_VENDEDOR and n.TICKET = m.TICKET
				        join loja_vendedores c (nolock) on n.vendedor = c.vendedor
                        join loja_terminais lt (nolock) on lt.terminal = a.terminal and lt.codigo_filial = a.codigo_filial
				        left join loja_venda_pgto d (nolock) on d.codigo_filial = a.codigo_filial and d.terminal = a.terminal and d.lancamento_caixa = a.lancamento_caixa
                        left join tabelas_preco f (nolock) on a.codigo_tab_preco = f.codigo_tab_preco
                        left join loja_operacoes_venda g (nolock) on a.operacao_venda = g.operacao_venda
                        left join loja_formas_pgto h (nolock) on d.cod_forma_pgto = h.cod_forma_pgto
                        left join loja_nota_fiscal i (nolock) on  d.codigo_filial = i.codigo_filial and d.numero_fiscal_venda = i.nf_numero and d.serie_nf_saida = i.serie_nf
                        left join loja_pedido j (nolock) on a.codigo_filial = j.codigo_filial_origem and a.ticket = j.ticket_venda and a.data_venda = j.data
                        left join series_nf k (nolock) on i.serie_nf = k.serie_nf
                        left join ctb_especie_serie l (nolock) on k.especie_serie = l.especie_serie
                        left join LOJA_VENDA_TROCA o (nolock) on o.TICKET = a.TICKET
				    WHERE 
					    A.CODIGO_FILIAL= '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Per-seller query behind GetByVendor. Like QueryVendedores, it gives one row per product
        /// line with that line's seller. Here, though, product and seller rows are matched on
        /// ticket, filial and data_venda, customers are a left join, and VALOR_TIKET (and preco) is
        /// simply the line's PRECO_LIQUIDO × QTDE, so 3 units at 12 give 36.
        /// </summary>
        private string QueryPorVendedor
        {
            get
            {
                // tipopedido comes from a derived table of distinct order, ticket, filial and
                // TIPO_PEDIDO rows. It is joined on the line seller's ticket and the payment row's
                // filial, and isnull makes it 0 when no order is linked. Its name matches the
                // TipoPedido column that ConvertData looks for, unlike the constant TIPO_PEDIDO.
                return $@"SELECT 
					(m.QTDE * m.PRECO_LIQUIDO) as preco,
					n.VENDEDOR,
					A.TICKET,
					A.CODIGO_CLIENTE,
					A.DATA_VENDA,
                    A.TERMINAL,
					PECAS = A.QTDE_TOTAL,
					SUBTOTAL = isnull( A.VALOR_TIKET, 0) + isnull( A.DESCONTO, 0) - isnull( A.ACRESCIMO, 0),
					VALOR_TIKET = m.PRECO_LIQUIDO  * m.QTDE,
                    TROCA = A.VALOR_TROCA,
					STATUS = 
						CASE 
							WHEN A.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
							WHEN A.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
						ELSE - 1 END,
					A.CODIGO_FILIAL,
					A.CODIGO_TAB_PRECO, 
                    F.TABELA,
					A.OPERACAO_VENDA, 
                    G.DESC_OPERACAO_VENDA,
					A.DESCONTO,
					OBS = '', 
					TIPO_PEDIDO = 0,
					D.COD_FORMA_PGTO,
                    h.FORMA_PGTO,
					B.CLIENTE_VAREJO,
                    b.APELIDO,
                    b.EMAIL,
                    b.DDD,
                    b.TELEFONE,
                    b.ENDERECO,
                    b.NUMERO,
                    b.COMPLEMENTO,
                    b.BAIRRO,
                    b.CIDADE,
                    b.UF,
                    b.PAIS,
                    b.CEP,
					B.CPF_CGC,
					ITENS = (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA),
					C.NOME_VENDEDOR,
					C.VENDEDOR_APELIDO,
                    E.FILIAL,
                    A.PERIODO_FECHAMENTO,
                    A.DATA_DIGITACAO,
                    D.NUMERO_FISCAL_VENDA,
                    D.SERIE_NF_SAIDA,
                    DESC_SERIE_NF = K.DESCRICAO,
                    K.ESPECIE_SERIE,
                    L.DESC_ESPECIE_SERIE,
                    L.NUMERO_MODELO_FISCAL,
                    I.CHAVE_NFE,
                    I.PROTOCOLO_AUTORIZACAO_NFE,
                    I.DATA_AUTORIZACAO_NFE,
                    STATUS_NFE = i.STATUS_NFE,
                    J.PEDIDO,
                    D.DESCONTO_PGTO,
                    i.PDF_FILE,
                    a.SLIPDESCONTO,
                    tipopedido = isnull( lpv.tipo_pedido, 0),
                    A.ACRESCIMO,
                    lt.Impressora,
                    '' ID_LOJA_CF_SAT,
                    lt.Codigo_Impressora
				    FROM LOJA_VENDA A (nolock)
				        left join clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente
                        join lojas_varejo e (nolock) on a.codigo_filial = e.codigo_filial
                        join LOJA_VENDA_PRODUTO m (nolock) on m.TICKET = a.TICKET and a.codigo_filial = m.codigo_filial and a.data_venda = m.data_venda
                        join LOJA_VENDA_VENDEDORES n (nolock) on  n.ID_VENDEDOR = m.ID_VENDEDOR and n.TICKET = m.TICKET and a.codigo_filial = n.codigo_filial and a.data_venda = n.data_venda
				        join loja_vendedores c (nolock) on n.vendedor = c.vendedor
                        join loja_terminais lt (nolock) on lt.terminal = a.terminal and lt.codigo_filial = a.codigo_filial
                        left join loja_venda_pgto d (nolock) on d.codigo_filial = a.codigo_filial and d.terminal = a.terminal and d.lancamento_caixa = a.lancamento_caixa
                        left join tabelas_preco f (nolock) on a.codigo_tab_preco = f.codigo_tab_preco
                        left join loja_operacoes_venda g (nolock) on a.operacao_venda = g.operacao_venda
                        left join loja_formas_pgto h (nolock) on d.cod_forma_pgto = h.cod_forma_pgto
                        left join loja_nota_fiscal i (nolock) on  d.codigo_filial = i.codigo_filial and d.numero_fiscal_venda = i.nf_numero and d.serie_nf_saida = i.serie_nf
                        left join loja_pedido j (nolock) on a.codigo_filial = j.codigo_filial_origem and a.ticket = j.ticket_venda and a.data_venda = j.data
                        left join series_nf k (nolock) on i.serie_nf = k.serie_nf
                        left join ctb_especie_serie l (nolock) on k.especie_serie = l.especie_serie 
                        left join (select distinct x.pedido, x.ticket, x.codigo_filial, y.TIPO_PEDIDO from loja_pedido_venda x (nolock) join LOJA_PEDIDO y (nolock) on x.CODIGO_FILIAL = y.CODIGO_FILIAL_ORIGEM and x.PEDIDO = y.PEDIDO) lpv on lpv.ticket = n.ticket and lpv.codigo_filial = d.codigo_filial 
                    where A.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Per-seller query behind GetByVendorComTrocas that also lists trocas. Both products and
        /// trocas are left-joined to the sale header, so a ticket with only troca lines still
        /// yields rows. Each product line of a ticket pairs with each of its troca lines, and
        /// clientes_varejo stays an inner join, so sales without a customer row are excluded.
        /// </summary>
        private string QueryPorVendedorComTrocas
        {
            get
            {
                // Each CASE prefers the product side and falls back to the troca side. With no
                // product row, PRECO uses the troca's QTDE × PRECO_LIQUIDO, VENDEDOR comes from p
                // and the names from q. ITENS counts LOJA_VENDA_TROCA lines when the ticket has no
                // product lines. VALOR_TIKET switches only when both the product price and
                // quantity are null. A ticket whose only line is a troca of 1 × 40 therefore shows
                // VALOR_TIKET 40 under the troca's seller.
                return $@"SELECT 
	                    PRECO =	CASE 
		                    WHEN M.QTDE is null THEN (o.QTDE * o.PRECO_LIQUIDO)
		                    ELSE (m.QTDE * m.PRECO_LIQUIDO)
	                    END,
	                    VENDEDOR = CASE
		                    WHEN n.VENDEDOR is null THEN p.VENDEDOR
		                    ELSE n.VENDEDOR
	                    END,
	                    A.TICKET,
	                    A.CODIGO_CLIENTE,
	                    A.DATA_VENDA,
	                    A.TERMINAL,
	                    PECAS = A.QTDE_TOTAL,
	                    SUBTOTAL = A.VALOR_TIKET + A.DESCONTO - A.ACRESCIMO,
	                    VALOR_TIKET = CASE 
		                    WHEN m.PRECO_LIQUIDO is null and m.QTDE is null THEN (o.PRECO_LIQUIDO  * o.QTDE)
		                    ELSE (m.PRECO_LIQUIDO  * m.QTDE)
	                    END,
	                    TROCA = A.VALOR_TROCA,
	                    STATUS = 
		                    CASE 
			                    WHEN A.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
			                    WHEN A.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
		                    ELSE - 1 END,
	                    A.CODIGO_FILIAL,
	                    A.CODIGO_TAB_PRECO, 
	                    F.TABELA,
	                    A.OPERACAO_VENDA, 
	                    G.DESC_OPERACAO_VENDA,
	                    A.DESCONTO,
	                    OBS = '', 
	                    TIPO_PEDIDO = 0,
	                    D.COD_FORMA_PGTO,
	                    h.FORMA_PGTO,
	                    B.CLIENTE_VAREJO,
	                    b.APELIDO,
	                    b.EMAIL,
	                    b.DDD,
	                    b.TELEFONE,
	                    b.ENDERECO,
	                    b.NUMERO,
	                    b.COMPLEMENTO,
	                    b.BAIRRO,
	                    b.CIDADE,
	                    b.UF,
	                    b.PAIS,
	                    b.CEP,
	                    B.CPF_CGC,
	                    ITENS = CASE 
		                    WHEN (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA) = 0 
			                    THEN (SELECT COUNT(0) FROM LOJA_VENDA_TROCA WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA)
		                    ELSE
			                    (SELECT COUNT(0) FROM LOJA_VENDA_PRODUTO WHERE CODIGO_FILIAL = A.CODIGO_FILIAL AND TICKET = A.TICKET AND DATA_VENDA = A.DATA_VENDA)
	                    END,
	                    NOME_VENDEDOR = CASE
		                    WHEN C.NOME_VENDEDOR is null THEN Q.NOME_VENDEDOR
		                    ELSE C.NOME_VENDEDOR
	                    END,
	                    VENDEDOR_APELIDO = CASE
		                    WHEN C.VENDEDOR_APELIDO is null THEN Q.VENDEDOR_APELIDO
		                    ELSE C.VENDEDOR_APELIDO
	                    END,
	                    E.FILIAL,
	                    A.PERIODO_FECHAMENTO,
	                    A.DATA_DIGITACAO,
	                    D.NUMERO_FISCAL_VENDA,
	                    D.SERIE_NF_SAIDA,
	                    DESC_SERIE_NF = K.DESCRICAO,
	                    K.ESPECIE_SERIE,
	                    L.DESC_ESPECIE_SERIE,
	                    L.NUMERO_MODELO_FISCAL,
	                    I.CHAVE_NFE,
	                    I.PROTOCOLO_AUTORIZACAO_NFE,
	                    I.DATA_AUTORIZACAO_NFE,
                        STATUS_NFE = i.STATUS_NFE,
	                    J.PEDIDO,
	                    D.DESCONTO_PGTO,
	                    i.PDF_FILE,
	                    a.SLIPDESCONTO,
	                    tipopedido = isnull(lpv.tipo_pedido, 0),
	                    A.ACRESCIMO,
	                    lt.Impressora,
	                    lt.Codigo_Impressora,
                        '' as ID_LOJA_CF_SAT
                    FROM LOJA_VENDA A (nolock)
                    join clientes_varejo b (nolock) on a.codigo_cliente = b.codigo_cliente
                    left join lojas_varejo e  (nolock) on a.codigo_filial = e.codigo_filial
                    left join LOJA_VENDA_PRODUTO m (nolock) on m.TICKET = a.TICKET and a.data_venda = m.data_venda
                    left join LOJA_VENDA_VENDEDORES n (nolock) on  n.ID_VENDEDOR = m.ID_VENDEDOR and n.TICKET = m.TICKET and a.data_venda = n.data_venda
                    left join loja_vendedores c (nolock) on n.vendedor = c.vendedor
                    left join loja_terminais lt (nolock) on lt.terminal = a.terminal and lt.codigo_filial = a.codigo_filial
                    left join LOJA_VENDA_TROCA o (nolock) on A.TICKET = o.TICKET and A.CODIGO_FILIAL = o.CODIGO_FILIAL and a.data_venda = o.data_venda
                    left join LOJA_VENDA_VENDEDORES p (nolock) on p.ID_VENDEDOR = o.ID_VENDEDOR and p.TICKET = o.TICKET
                    left join loja_vendedores q (nolock) on p.vendedor = q.vendedor
                    left join loja_venda_pgto d (nolock) on d.codigo_filial = a.codigo_filial and d.terminal = a.terminal and d.lancamento_caixa = a.lancamento_caixa
                    left join tabelas_preco f (nolock) on a.codigo_tab_preco = f.codigo_tab_preco
                    left join loja_operacoes_venda g (nolock) on a.operacao_venda = g.operacao_venda
                    left join loja_formas_pgto h (nolock) on d.cod_forma_pgto = h.cod_forma_pgto
                    left join loja_nota_fiscal i (nolock) on  d.codigo_filial = i.codigo_filial and d.numero_fiscal_venda = i.nf_numero and d.serie_nf_saida = i.serie_nf
                    left join loja_pedido j (nolock) on a.codigo_filial = j.codigo_filial_origem and a.ticket = j.ticket_venda and a.data_venda = j.data
                    left join series_nf k (nolock) on i.serie_nf = k.serie_nf
                    left join ctb_especie_serie l (nolock) on k.especie_serie = l.especie_serie 
                    left join (
	                    select distinct 
		                    x.pedido, x.ticket, x.codigo_filial, y.TIPO_PEDIDO 
	                    from loja_pedido_venda x (nolock)
	                    join LOJA_PEDIDO y (nolock) on x.CODIGO_FILIAL = y.CODIGO_FILIAL_ORIGEM and x.PEDIDO = y.PEDIDO
                    ) lpv on lpv.ticket = n.ticket and lpv.codigo_filial = d.codigo_filial
                    WHERE A.CODIGO_FILIAL= '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Union of four row sources with the same columns, read only through GetQueryConsolidado.
        /// The sources are: (1) product rows of store orders that are closed, not cancelled, not
        /// suspended, have a payment row and are linked to neither LOJA_PEDIDO_VENDA nor
        /// LOJA_VALE_VENDA, tagged origem '1'; (2) product lines of sales with no cancellation
        /// time; (3) one row per sale parcel with TIPO_PGTO '&amp;', value negated and quantity 1;
        /// (4) troca lines with quantity 0. Sources 2 to 4 are tagged origem '0'. CODIGO holds the
        /// order number cast to text or the ticket.
        /// </summary>
        private string QueryConsolidado
        {
            get
            {
                // In the order branch, QTDE keeps only positive non-cancelled quantities and TROCA
                // only negative ones, so a line of -2 gives QTDE 0 and TROCA -2. Given that
                // branch's WHERE, every order row reaching the status CASE evaluates to 1. Its
                // TOTAL_COMPRA subtracts DESCONTO_PGTO and LP.DESCONTO from the non-cancelled
                // product total. Its DESCONTO_PGTO column is the product total minus the summed
                // LOJA_PEDIDO_PGTO values. In the troca branch, a stored troca of 1 × 40 gives
                // TOTAL -40 and TROCA -1.
                return $@"select	CODIGO = cast( lpp.PEDIDO as varchar(30)),
			                                DATA_VENDA = cast(lpp.DATA_INCLUSAO as DATE),
                                            TOTAL_COMPRA = (select SUM(PRECO_LIQUIDO * QTDE) from LOJA_PEDIDO_PRODUTO where PEDIDO = lp.PEDIDO AND CANCELADO = 0) - DESCONTO_PGTO - LP.DESCONTO,
			                                lpp.PRECO_LIQUIDO,
                                            DESCONTO = 0,
                                            '1' as origem,
			                                QTDE = 
					                                CASE 
						                                WHEN lpp.QTDE > 0 and lpp.CANCELADO = 0						 THEN lpp.QTDE 
					                                ELSE 0 END,
			                                TOTAL = lpp.PRECO_LIQUIDO * lpp.QTDE,
                                            DESCONTO_PGTO = (select SUM(PRECO_LIQUIDO * QTDE) from LOJA_PEDIDO_PRODUTO where PEDIDO = lp.PEDIDO)-(select sum(VALOR) from LOJA_PEDIDO_PGTO where PEDIDO = lp.PEDIDO),
			                                lpv.VENDEDOR,
			                                lp.TERMINAL,
			                                TROCA = 
					                                CASE 
						                                WHEN lpp.QTDE < 0 and lpp.CANCELADO = 0			 THEN lpp.QTDE 
					                                ELSE 0 END,
			                                status = CASE 
					                                WHEN exists(select null from loja_pedido_venda lpv where lp.codigo_filial_origem = lpv.codigo_filial_origem and lp.pedido = lpv.pedido and lp.cancelado = 0)
																																    THEN 3--FATURADO
                                                        WHEN exists(select null from loja_vale_venda lpv where lp.codigo_filial_origem = lpv.codigo_filial_origem and lp.pedido = lpv.pedido and lp.cancelado = 0)
																																    THEN 3--FATURADO
						                                when lp.suspenso = 1  AND lp.DIGITACAO_ENCERRADA = 0 and  lp.CANCELADO = 0 then 4 -- Suspenso  
						                                WHEN lp.suspenso = 1  AND lp.DIGITACAO_ENCERRADA = 1  THEN 4-- SUSPENSO
                                                        WHEN lp.CANCELADO = 0 AND lp.DIGITACAO_ENCERRADA = 0  THEN 0-- SUSPENSO
						                                WHEN lp.CANCELADO = 0 AND lp.DIGITACAO_ENCERRADA = 1  THEN 1-- CONCLUÍDO
						                                WHEN lp.CANCELADO = 1                                THEN 2-- CANCELADO
							                                END
		                                from LOJA_PEDIDO_PRODUTO lpp (nolock)
			                                inner join LOJA_PEDIDO_VENDEDOR lpv (nolock)
				                                on lpv.ID_VENDEDOR = lpp.ID_VENDEDOR and lpp.PEDIDO = lpv.PEDIDO
			                                inner join LOJA_PEDIDO lp (nolock)
				                                on lp.PEDIDO = lpp.PEDIDO
		                                where ((lp.CANCELADO = 0 and lp.DIGITACAO_ENCERRADA='1') and lp.Suspenso = 0) and lpp.CODIGO_FILIAL_ORIGEM = '{_manager.Config.CodLoja}' and (select count(*) from LOJA_PEDIDO_VENDA where PEDIDO = lpp.PEDIDO) = 0 and (select count(*) from LOJA_VALE_VENDA where PEDIDO = lpp.PEDIDO) = 0
                                        and exists ( select pedido from loja_pedido_pgto where pedido = lp.pedido)
	                                union all
	                                select	CODIGO = lvp.TICKET,
			                                DATA_VENDA = lvp.DATA_VENDA, 
                                            TOTAL_COMPRA = lv.VALOR_PAGO,
			                                lvp.PRECO_LIQUIDO,
                                            lv.DESCONTO,
                                            '0' as origem,
			                                lvp.QTDE,
			                                TOTAL = lvp.QTDE * lvp.PRECO_LIQUIDO ,
                                            DESCONTO_PGTO = (select sum(DESCONTO_PGTO) from LOJA_VENDA_PGTO lvp where lvp.LANCAMENTO_CAIXA = lv.LANCAMENTO_CAIXA and lvp.CODIGO_FILIAL = lv.CODIGO_FILIAL) + LV.DESCONTO,
			                                lvvend.VENDEDOR,
			                                lv.TERMINAL,
			                                TROCA = 0,
			                                status = 
					                                CASE 
						                                WHEN lv.DATA_HORA_CANCELAMENTO IS NULL							 THEN 1 -- CONCLUÍDO
						                                WHEN lv.DATA_HORA_CANCELAMENTO IS NOT NULL						 THEN 2 -- CANCELADO
					                                ELSE - 1 END
		                                from LOJA_VENDA_PRODUTO lvp (nolock)
			                                inner join LOJA_VENDA_VENDEDORES lvvend (nolock)
				                                on lvvend.ID_VENDEDOR = lvp.ID_VENDEDOR and lvvend.TICKET = lvp.TICKET
                                                and lvvend.data_Venda = lvp.DATA_VENDA and lvvend.CODIGO_FILIAL = lvp.CODIGO_FILIAL
			                                inner join LOJA_VENDA lv (nolock)
				                                 on lv.TICKET = lvp.TICKET and lv.data_venda = lvp.data_venda and data_hora_cancelamento is null
		                                where lv.CODIGO_FILIAL = '{_manager.Config.CodLoja}'
	                                union all
										select	CODIGO = lv.TICKET,
												DATA_VENDA = lv.DATA_VENDA, 
												TOTAL_COMPRA = lvp.valor * -1,
												PRECO_LIQUIDO = lvp.valor * -1,
												desconto = 0, 
                                            '0' as origem,
												QTDE = 1,
												TOTAL = lvp.valor * -1,
												DESCONTO_PGTO = (select sum(DESCONTO_PGTO) from LOJA_VENDA_PGTO lvp where lvp.LANCAMENTO_CAIXA = lv.LANCAMENTO_CAIXA and lvp.CODIGO_FILIAL = lv.CODIGO_FILIAL),
												lv.VENDEDOR, 
												LV.TERMINAL,
												TROCA = 0,
												STATUS = 1
										from	LOJA_VENDA lv (nolock)
													inner join LOJA_VENDA_PARCELAS lvp (nolock) on lvp.LANCAMENTO_CAIXA = lv.LANCAMENTO_CAIXA and lvp.CODIGO_FILIAL = lv.CODIGO_FILIAL and lvp.TERMINAL = lv.TERMINAL and lvp.TIPO_PGTO = '&' 
										 left join LOJA_VENDEDORES lvd (nolock) on lvd.VENDEDOR = lv.VENDEDOR
										where	lv.CODIGO_FILIAL = '{_manager.Config.CodLoja}' 
	                                union all
	                                select	CODIGO = lvt.TICKET,
			                                DATA_VENDA = lvt.DATA_VENDA,
                                            TOTAL_COMPRA = lv.VALOR_TIKET,
			                                lvt.PRECO_LIQUIDO,
                                            DESCONTO = 0,
                                            '0' as origem,
			                                QTDE = 0,
			                                TOTAL = lvt.PRECO_LIQUIDO * lvt.QTDE * -1,
                                            DESCONTO_PGTO = 0,
			                                lvv.VENDEDOR,
			                                lv.TERMINAL,
			                                TROCA = lvt.QTDE * -1,
			                                STATUS = 1
		                                from LOJA_VENDA_TROCA lvt (nolock)
				                                inner join LOJA_VENDA_VENDEDORES lvv (nolock)
					                                on lvv.TICKET = lvt.TICKET and lvt.ID_VENDEDOR = lvv.ID_VENDEDOR
                                                    and lvv.data_Venda = lvt.DATA_VENDA and lvv.CODIGO_FILIAL = lvt.CODIGO_FILIAL
				                                inner join LOJA_VENDA lv (nolock)
					                                 on lv.TICKET = lvt.TICKET and lv.data_venda = lvt.data_venda and data_hora_cancelamento is null
		                                where lv.CODIGO_FILIAL = '{_manager.Config.CodLoja}'";
            }
        }

        /// <summary>
        /// Builds the GetAllVendedores query from QueryVendedores. Clauses that name the alias A go
        /// onto the inner text first. The user filters are then collected as " and ..." pieces over
        /// the inner column names. If any exist, the inner text is wrapped as select * from (...)
        /// as sub where ..., with the first " and " removed; with no filters the inner query runs
        /// unwrapped.
        /// </summary>
        private string GetQueryAllVendedores(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = QueryVendedores;
            var filters = string.Empty;

            // Limits a non-gerente to sales they operated (A.OPERADOR) or in which
            // LOJA_VENDA_VENDEDORES lists them for the ticket; gerentes and stores without
            // VendedorVenda skip this clause.
            if (_manager.Config.VendedorVenda && !_manager.IsGerente) // verificando parametro que diz que vendedor so pode ver suas vendas
            {
                query += @" and (A.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES (nolock)
                                where VENDEDOR = '{0}' and TICKET = A.TICKET)))";
                // string.Format runs over the whole query text to fill both {0} slots with
                // UsuarioLogadoId, so the base query must hold no other brace characters, or
                // Format would throw or misplace text.
                query = string.Format(query, _manager.UsuarioLogadoId);
            }
            // The search text is matched with LIKE against one string joining ticket, customer
            // code and name, CPF, data_venda in style 103 (dd/mm/yyyy), subtotal and ticket value;
            // ToSqlSearchKey produces the pattern. Under SQL Server's default null concatenation,
            // one NULL piece makes the whole string NULL, so such a row never matches.
            if (!string.IsNullOrWhiteSpace(chaves)) filters += string.Format(" and (convert(varchar(128), ticket) + codigo_cliente + cliente_varejo + cpf_cgc + convert(varchar(128), data_venda, 103) + convert(varchar(128), subtotal) + convert(varchar(128), valor_tiket)) like '{0}'", chaves.ToSqlSearchKey());
            if (!string.IsNullOrWhiteSpace(cpf)) filters += string.Format(" and cpf_cgc = '{0}'", EscapeSql(cpf));
            // The status goes in as a quoted literal, so 2 becomes status = '2' and SQL Server
            // converts it to compare with the integer STATUS column (1 concluded, 2 cancelled).
            if (status != null) filters += string.Format(" and status = '{0}'", status);
            // Date and total bounds are rendered by ToSqlString and compared with >= and <=, so
            // both ends of each range are inclusive.
            if (emissaoDe != null) filters += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte != null) filters += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToSqlString());
            if (totalDe != null) filters += string.Format(" and valor_tiket >= '{0}'", totalDe.Value.ToSqlString());
            if (totalAte != null) filters += string.Format(" and valor_tiket <= '{0}'", totalAte.Value.ToSqlString());
            if (!string.IsNullOrWhiteSpace(ticket)) filters += string.Format(" and ticket = '{0}'", EscapeSql(ticket));
            if (!string.IsNullOrWhiteSpace(periodo)) filters += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));
            // In this query the wrapped vendedor column is the line seller n.VENDEDOR, so the
            // filter keeps only that seller's lines, not whole sales.
            if (!string.IsNullOrWhiteSpace(codigoVendedor)) filters += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));
            // Substring(5) removes exactly the five characters " and " that open every filter
            // piece, so " and ticket = '12'" becomes "ticket = '12'". The outer select sees the
            // inner aliases, so status, subtotal and valor_tiket mean the computed columns rather
            // than the LOJA_VENDA fields.
            if (!string.IsNullOrWhiteSpace(filters)) query = string.Format("select * from ({0}) as sub where {1} ", query, filters.Substring(5));

            return query;
        }

        /// <summary>
        /// Wraps QueryConsolidado in a grouped select that yields one row per seller, code and
        /// origem, for GetConsolidado. The optional filters do not go into a WHERE. They are
        /// appended straight after the inner join to LOJA_VENDEDORES, so they extend its ON
        /// condition, and for an inner join that drops non-matching rows before grouping.
        /// </summary>
        private string GetQueryConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            var query = QueryConsolidado;
            var filters = string.Empty;

            // The format writes a literal 00:00:00.000, so any time of day in emissaoDe or
            // emissaoAte is dropped and both bounds fall at midnight of their dates.
            if (emissaoDe != null) filters += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToString("yyyyMMdd 00:00:00.000"));
            if (emissaoAte != null) filters += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToString("yyyyMMdd 00:00:00.000"));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));
            if (!string.IsNullOrWhiteSpace(codigoVendedor)) filters += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));

            // Column names change meaning in this step. The outer TOTAL_COMPRA is SUM(TOTAL) minus
            // the code's discounts: desconto_pgto plus the header desconto, taken from loja_venda
            // for origem '0' or from loja_pedido for origem '1'. The outer TOTAL is MAX of the
            // inner TOTAL_COMPRA. A ticket with lines of 60 and 40 and discounts of 10 gives
            // TOTAL_COMPRA 90. TROCA is negated back, so an inner -2 becomes 2.
            query = $@"select 
                                    sub.VENDEDOR, 
                                    lv.NOME_VENDEDOR, 
                                    CODIGO,
                                    SUM(QTDE) as QTDE, 
                                    SUM(PRECO_LIQUIDO) as PRECO_LIQUIDO, 
                                    SUM(TROCA * -1) as TROCA, 
                                    SUM(TOTAL) - (
										select sum(valor) from (
											select sum(desconto_pgto + lvt.desconto) valor from  loja_venda lvt
											join loja_venda_pgto y on y.lancamento_caixa = lvt.lancamento_caixa and y.terminal = lvt.terminal and origem = '0'
											where 
											 data_hora_cancelamento is null and lvt.ticket = codigo
											union all
											select sum(desconto_pgto + desconto) valor from  loja_pedido lp
											where cancelado = 0 and digitacao_encerrada = 1 and cast( lp.PEDIDO as varchar(30)) = codigo
											and suspenso = 0 and origem = '1'  and (select count(*) from LOJA_PEDIDO_VENDA where PEDIDO = lp.PEDIDO) = 0 and (select count(*) from LOJA_VALE_VENDA where PEDIDO = lp.PEDIDO) = 0
											) as subdesc
											  ) as TOTAL_COMPRA, 
                                    MAX(TOTAL_COMPRA) as TOTAL, 
                                    MAX(sub.DESCONTO + sub.DESCONTO_PGTO) as desconto 
                                from ({query}) as sub
	                                inner join LOJA_VENDEDORES lv on lv.VENDEDOR = sub.VENDEDOR";
            if (!string.IsNullOrWhiteSpace(filters)) query += filters;

            // origem is part of the GROUP BY so an order number and a ticket with the same text
            // stay in separate groups, and the correlated discount subquery reads that grouped
            // origem and CODIGO.
            query += " group by sub.VENDEDOR, lv.NOME_VENDEDOR, CODIGO, origem";

            return query;
        }

        /// <summary>
        /// Same build order as GetQueryAllVendedores but over QueryPorVendedor: the visibility
        /// clause goes on the inner text, then the filters apply to the wrapped result, where
        /// vendedor is the line seller and valor_tiket the line total.
        /// </summary>
        private string GetQueryPorVendedor(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = QueryPorVendedor;
            if (_manager.Config.VendedorVenda && !_manager.IsGerente) // verificando parametro que diz que vendedor so pode ver suas vendas
            {
                query += @" AND (A.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES
                                where VENDEDOR = '{0}' and TICKET = A.TICKET)))";
                // Format fills both {0} slots with the user id; as in the other builders, the base
                // text must contain no further braces.
                query = string.Format(query, _manager.UsuarioLogadoId);
            }
            var filters = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves)) filters += string.Format(" and (convert(varchar(128), ticket) + codigo_cliente + cliente_varejo + cpf_cgc + convert(varchar(128), data_venda, 103) + convert(varchar(128), subtotal) + convert(varchar(128), valor_tiket)) like '{0}'", chaves.ToSqlSearchKey());
            if (status != null) filters += string.Format(" and status = '{0}'", status);
            if (emissaoDe != null) filters += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte != null) filters += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToSqlString());
            if (totalDe != null) filters += string.Format(" and valor_tiket >= '{0}'", totalDe.Value.ToSqlString());
            if (totalAte != null) filters += string.Format(" and valor_tiket <= '{0}'", totalAte.Value.ToSqlString());
            if (!string.IsNullOrWhiteSpace(ticket)) filters += string.Format(" and ticket = '{0}'", EscapeSql(ticket));
            if (!string.IsNullOrWhiteSpace(periodo)) filters += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));
            if (!string.IsNullOrWhiteSpace(codigoVendedor)) filters += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));
            // Only the first " and " is cut; with no filters the inner query, including any
            // visibility clause, is returned as is.
            if (!string.IsNullOrWhiteSpace(filters)) query = string.Format("select * from ({0}) as sub where {1}", query, filters.Substring(5));

            return query;
        }

        /// <summary>
        /// Same build order over QueryPorVendedorComTrocas. Here the outer vendedor and valor_tiket
        /// filters test the CASE results, so they also match troca-only rows, under the troca's
        /// seller and value.
        /// </summary>
        private string GetQueryPorVendedorComTrocas(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = QueryPorVendedorComTrocas;
            if (_manager.Config.VendedorVenda && !_manager.IsGerente) // verificando parametro que diz que vendedor so pode ver suas vendas
            {
                query += @" AND (A.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES (nolock)
                                where VENDEDOR = '{0}' and TICKET = A.TICKET)))";
                query = string.Format(query, _manager.UsuarioLogadoId);
            }
            var filters = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves)) filters += string.Format(" and (convert(varchar(128), ticket) + codigo_cliente + cliente_varejo + cpf_cgc + convert(varchar(128), data_venda, 103) + convert(varchar(128), subtotal) + convert(varchar(128), valor_tiket)) like '{0}'", chaves.ToSqlSearchKey());
            if (status != null) filters += string.Format(" and status = '{0}'", status);
            if (emissaoDe != null) filters += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte != null) filters += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToSqlString());
            if (totalDe != null) filters += string.Format(" and valor_tiket >= '{0}'", totalDe.Value.ToSqlString());
            if (totalAte != null) filters += string.Format(" and valor_tiket <= '{0}'", totalAte.Value.ToSqlString());
            if (!string.IsNullOrWhiteSpace(ticket)) filters += string.Format(" and ticket = '{0}'", EscapeSql(ticket));
            if (!string.IsNullOrWhiteSpace(periodo)) filters += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));
            if (!string.IsNullOrWhiteSpace(codigoVendedor)) filters += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));
            // Wrapping is what lets the filters name the CASE aliases VENDEDOR and VALOR_TIKET,
            // which the inner WHERE could not reference.
            if (!string.IsNullOrWhiteSpace(filters)) query = string.Format("select * from ({0}) as sub where {1}", query, filters.Substring(5));

            return query;
        }


        /// <summary>
        /// Base text for GetAll, Count and the filtered GetItens. It picks Query when
        /// Config.TabelaSat is set and QueryLojaNotaFiscal otherwise, then applies the same
        /// visibility, filter and wrap steps as the other builders, plus an exact cpf_cgc filter.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = _manager.Config.TabelaSat ? Query : QueryLojaNotaFiscal;
            var filters = string.Empty;

            if (_manager.Config.VendedorVenda && !_manager.IsGerente) // verificando parametro que diz que vendedor so pode ver suas vendas
            {
                query += @" and (A.OPERADOR = '{0}' or (0 < 
                            (select COUNT(*) from LOJA_VENDA_VENDEDORES
                                where VENDEDOR = '{0}' and TICKET = A.TICKET)))";
                query = string.Format(query, _manager.UsuarioLogadoId);
            }
            // Every user who is not a gerente, whatever VendedorVenda says, also loses tickets
            // matching '%P%'. This clause goes on the inner text because it names A.ticket.
            if (!_manager.IsGerente)
                query = query + " and A.ticket not like '%P%' ";

            if (!string.IsNullOrWhiteSpace(chaves)) filters += string.Format(" and (convert(varchar(128), ticket) + codigo_cliente + cliente_varejo + cpf_cgc + convert(varchar(128), data_venda, 103) + convert(varchar(128), subtotal) + convert(varchar(128), valor_tiket)) like '{0}'", chaves.ToSqlSearchKey());
            if (!string.IsNullOrWhiteSpace(cpf)) filters += string.Format(" and cpf_cgc = '{0}'", EscapeSql(cpf));
            if (status != null) filters += string.Format(" and status = '{0}'", status);
            if (emissaoDe != null) filters += string.Format(" and data_venda >= '{0}'", emissaoDe.Value.ToSqlString());
            if (emissaoAte != null) filters += string.Format(" and data_venda <= '{0}'", emissaoAte.Value.ToSqlString());
            if (totalDe != null) filters += string.Format(" and valor_tiket >= '{0}'", totalDe.Value.ToSqlString());
            if (totalAte != null) filters += string.Format(" and valor_tiket <= '{0}'", totalAte.Value.ToSqlString());
            if (!string.IsNullOrWhiteSpace(ticket)) filters += string.Format(" and ticket = '{0}'", EscapeSql(ticket));
            if (!string.IsNullOrWhiteSpace(periodo)) filters += string.Format(" and periodo_fechamento = '{0}'", EscapeSql(periodo));
            if (!string.IsNullOrWhiteSpace(codigoTerminal)) filters += string.Format(" and terminal = '{0}'", EscapeSql(codigoTerminal));
            if (!string.IsNullOrWhiteSpace(codigoVendedor)) filters += string.Format(" and vendedor = '{0}'", EscapeSql(codigoVendedor));
            if (!string.IsNullOrWhiteSpace(filters)) query = string.Format("select * from ({0}) as sub where {1}", query, filters.Substring(5));

            return query;
        }

        /// <summary>
        /// Same lookup as GetByChaveNFE, but the base query follows Config.TabelaSat, so without it
        /// only loja_nota_fiscal keys can match. Returns null when nothing matches.
        /// </summary>
        public entities.Venda GetByChaveNF(string chavenf)
        {
            var query = _manager.Config.TabelaSat ? Query : QueryLojaNotaFiscal;

            var querycommadn = string.Format("select * from ({0}) as sub where CHAVE_NFE = '{1}' ", query, EscapeSql(chavenf));

            var venda = ConvertData(_manager.SqlQuery(querycommadn)).FirstOrDefault();

            return venda;
        }

        /// <summary>
        /// Finds a sale by ticket and calendar date. data_venda is cast to DATE on the SQL side and
        /// only data_venda.Date is sent, so neither side's time of day affects the match. Returns
        /// the first mapped row or null.
        /// </summary>
        public entities.Venda Get(string ticket, DateTime data_venda)
        {
            var query = _manager.Config.TabelaSat ? Query : QueryLojaNotaFiscal;

            // The ticket is escaped and concatenated, the date interpolated; both conditions go on
            // the wrapped query, so they see the inner TICKET and DATA_VENDA columns.
            var mquery = "select * from (" + query + ") as sub where ticket = '" + EscapeSql(ticket) + "'" + $@" and CAST(data_venda as DATE) = '{data_venda.Date.ToSqlString()}'";

            var venda = ConvertData(_manager.SqlQuery(mquery)).FirstOrDefault();

            return venda;
        }

        /// <summary>
        /// Always uses Query. The sale is the one whose ticket equals the first ticket
        /// loja_pedido_venda lists for the order. Only the ticket is compared, so among the store's
        /// sales sharing that ticket the first mapped row is returned, or null when none exists.
        /// </summary>
        public entities.Venda Get(string pedido)
        {
            var query = $@"select * from ({Query}) as sub where ticket in (select top(1)ticket from loja_pedido_venda where pedido = '{EscapeSql(pedido)}')";

            var venda = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return venda;
        }

        /// <summary>
        /// Runs the GetQueryAll text without paging; with no filters this is every sale of the
        /// store the user may see.
        /// </summary>
        public List<entities.Venda> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            
            var vendas = ConvertData(_manager.SqlQuery(query));

            return vendas;
        }

        /// <summary>
        /// Returns one Venda per product line and seller from QueryPorVendedor, so a single sale
        /// can come back several times with different Vendedor and Total values.
        /// </summary>
        public List<entities.Venda> GetByVendor(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryPorVendedor(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            var vendas = ConvertData(_manager.SqlQuery(query));

            return vendas;
        }

        /// <summary>
        /// Like GetByVendor but from QueryPorVendedorComTrocas, so troca-only tickets are included
        /// too.
        /// </summary>
        public List<entities.Venda> GetByVendorComTrocas(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryPorVendedorComTrocas(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            var vendas = ConvertData(_manager.SqlQuery(query));

            return vendas;
        }
        /// <summary>
        /// Paged form: the sort expression, skip and take go to the SqlQuery overload together with
        /// the query, with "DATA_DIGITACAO desc, ticket desc" given to ToDefault as its argument.
        /// Count builds the same GetQueryAll text, so with the same filters its total matches the
        /// rows paged here.
        /// </summary>
        public List<entities.Venda> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor, string sortexpression, int skip, int take)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            var vendas = ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("DATA_DIGITACAO desc, ticket desc"), skip, take));

            return vendas;
        }

        /// <summary>
        /// Maps each grouped row to a Consolidado. QTDE becomes Pecas, and the outer TOTAL (largest
        /// inner TOTAL_COMPRA) becomes Total. The outer TOTAL_COMPRA (line sum less discounts)
        /// becomes TotalCompra, desconto becomes Desconto and CODIGO becomes Ticket. The re-negated
        /// TROCA becomes PecasTroca. A seller with several tickets or orders therefore gets one
        /// entry per code and origem, not a single total.
        /// </summary>
        public List<entities.Consolidado> GetConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            var query = GetQueryConsolidado(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor);

            var data = _manager.SqlQuery(query);

            var consolidado = data.DataTable.Select().ToList().Select(item =>
                new entities.Consolidado
                {
                    Vendedor = new entities.Vendedor { Nome = item["NOME_VENDEDOR"]?.ToString(), Codigo = item["VENDEDOR"]?.ToString() },
                    Pecas = item["QTDE"].ToInt32(),
                    Total = item["TOTAL"].ToDecimal(),
                    TotalCompra = item["TOTAL_COMPRA"].ToDecimal(),
                    Desconto = item["DESCONTO"].ToDecimal(),
                    Ticket = item["CODIGO"].ToString(),
                    PecasTroca = item["TROCA"].ToInt32()
                }).ToList();

            return consolidado;
        }

        /// <summary>
        /// Returns one Venda per product line from QueryVendedores, each carrying that line's
        /// seller and value.
        /// </summary>
        public List<entities.Venda> GetAllVendedores(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAllVendedores(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            var vendas = ConvertData(_manager.SqlQuery(query));

            return vendas;
        }

        /// <summary>
        /// Wraps GetQueryAll in select count(0), so it counts result rows. A sale repeated by its
        /// joins counts as often as it appears in GetAll.
        /// </summary>
        public int Count(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = $@"select count(0) from ({GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor)}) as subcount";

            var count = _manager.SqlQueryUniq(query).ToInt32();

            return count;
        }

        /// <summary>
        /// Lists the product lines of one sale by ticket, store and exact data_venda, with product,
        /// colour, barcode grade, photo and line seller. Lines without a produtos, produto_cores or
        /// seller row drop out, because those joins are inner.
        /// </summary>
        public List<entities.ItemVenda> GetItens(string ticket, DateTime data_venda)
        {
            // path_foto is filled only when the MiniaturaProduto parameter equals '.T.'. Then it
            // is path_foto when CONTEUDO_FOTO is null, or otherwise the text
            // 'data:image/png;base64,' followed by CONTEUDO_FOTO cast to nvarchar(MAX); any other
            // parameter value gives NULL. A.* supplies QTDE, QTDE_CANCELADA, DESCONTO_ITEM and the
            // other line fields read below.
            var query = $@"declare @valorparametro varchar(25)
                select @valorparametro = VALOR_ATUAL from PARAMETROS where PARAMETRO = 'MiniaturaProduto'

                SELECT g.NOME_VENDEDOR, c.GRUPO_PRODUTO, g.VENDEDOR, A.*, c.desc_produto, B.GRADE, e.desc_cor_produto, path_foto = CASE 
					WHEN (@valorparametro) = '.T.' 
				THEN
					(CASE
						WHEN d.CONTEUDO_FOTO IS NULL 
					THEN
						d.path_foto
					ELSE
						'data:image/png;base64,' + Cast(d.CONTEUDO_FOTO as nvarchar(MAX))
					END)
				ELSE 
					NULL
				END
                    FROM LOJA_VENDA_PRODUTO A (nolock)
                        join produtos c (nolock) on a.produto = c.produto
                        LEFT JOIN PRODUTOS_BARRA B (nolock) ON B.CODIGO_BARRA = A.CODIGO_BARRA
                        left join produtos_foto d (nolock) on a.produto = d.produto and d.numero_foto = 1
                        join produto_cores e (nolock) on e.produto = a.produto and e.cor_produto = a.cor_produto
                        join LOJA_VENDA_VENDEDORES f (nolock) on f.ID_VENDEDOR = a.ID_VENDEDOR AND a.TICKET = f.TICKET and a.CODIGO_FILIAL = f.CODIGO_FILIAL and a.DATA_VENDA = f.DATA_VENDA
                        join LOJA_VENDEDORES g (nolock) on g.VENDEDOR = f.VENDEDOR
                    WHERE A.TICKET = '{EscapeSql(ticket)}' 
                        AND A.CODIGO_FILIAL = '{_manager.Config.CodLoja}'
						AND A.DATA_VENDA = '{data_venda.ToSqlString()}'
						";

            var data = _manager.SqlQuery(query);

            var itensvenda = new List<ItemVenda>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                // Cancelado is true for any positive QTDE_CANCELADA. ID is always Guid.Empty,
                // because these rows carry no Guid.
                var itemvenda = new ItemVenda
                {
                    Cancelado = item["QTDE_CANCELADA"].ToInt32() > 0,
                    CodigoBarras = item["CODIGO_BARRA"]?.ToString()?.TrimEnd(),
                    Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    DescricaoCor = item["DESC_COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    Desconto = item["DESCONTO_ITEM"].ToDecimal(),
                    ID = Guid.Empty,
                    Item = item["ITEM"]?.ToString()?.TrimEnd(),
                    Grade = item["GRADE"]?.ToString()?.TrimEnd(),
                    Preco = item["PRECO_LIQUIDO"].ToDecimal(),
                    Produto = new entities.Produto
                    {
                        Grupo = item["GRUPO_PRODUTO"]?.ToString()?.Trim(),
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        UrlFoto = item["PATH_FOTO"]?.ToString()?.TrimEnd().Trim()
                    },
                    Quantidade = item["QTDE"].ToInt32(),
                    Tamanho = item["TAMANHO"]?.ToString()?.TrimEnd(),
                    Vendedor = new entities.Vendedor
                    {
                        Nome = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd().Trim(),
                        Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd().Trim()
                    }
                };

                // Total is derived after construction: price 19.90 with quantity -1 gives -19.90,
                // and a negative quantity also sets Troca.
                itemvenda.Total = itemvenda.Preco * itemvenda.Quantidade;
                itemvenda.Troca = itemvenda.Quantidade < 0;

                itensvenda.Add(itemvenda);
            }

            return itensvenda;
        }

        /// <summary>
        /// Lists the product lines of every sale the GetQueryAll filters select, by joining
        /// LOJA_VENDA_PRODUTO to that query on ticket and data_venda. A sale that appears several
        /// times in GetQueryAll brings its lines that many times.
        /// </summary>
        public List<entities.ItemVenda> GetItens(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var queryAll = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            // Here the photo column is built whether or not MiniaturaProduto is set, and the
            // seller tables are not joined.
            var query = $@"SELECT A.*, c.desc_produto, B.GRADE, e.desc_cor_produto, path_foto = CASE
		                WHEN d.CONTEUDO_FOTO IS NULL THEN
			                d.path_foto
		                ELSE
			                'data:image/png;base64,' + Cast(d.CONTEUDO_FOTO as nvarchar(MAX))
		                END 
                    FROM LOJA_VENDA_PRODUTO A (nolock)
                        join produtos c (nolock) on a.produto = c.produto
                        LEFT JOIN PRODUTOS_BARRA B (nolock) ON B.CODIGO_BARRA = A.CODIGO_BARRA
                        left join produtos_foto d (nolock) on a.produto = d.produto and d.numero_foto = 1
                        join produto_cores e (nolock) on e.produto = a.produto and e.cor_produto = a.cor_produto
                        join ({queryAll}) LV on A.TICKET = LV.TICKET and A.DATA_VENDA = LV.DATA_VENDA
                    WHERE A.CODIGO_FILIAL = '{_manager.Config.CodLoja}'
						";

            var data = _manager.SqlQuery(query);

            var itensvenda = new List<ItemVenda>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                var itemvenda = new ItemVenda
                {
                    Cancelado = item["QTDE_CANCELADA"].ToInt32() > 0,
                    CodigoBarras = item["CODIGO_BARRA"]?.ToString()?.TrimEnd(),
                    Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    DescricaoCor = item["DESC_COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    Desconto = item["DESCONTO_ITEM"].ToDecimal(),
                    ID = Guid.Empty,
                    Item = item["ITEM"]?.ToString()?.TrimEnd(),
                    Grade = item["GRADE"]?.ToString()?.TrimEnd(),
                    Preco = item["PRECO_LIQUIDO"].ToDecimal(),
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        UrlFoto = item["PATH_FOTO"]?.ToString()?.TrimEnd().Trim()
                    },
                    Quantidade = item["QTDE"].ToInt32(),
                    Tamanho = item["TAMANHO"]?.ToString()?.TrimEnd()
                };

                itemvenda.Total = itemvenda.Preco * itemvenda.Quantidade;
                itemvenda.Troca = itemvenda.Quantidade < 0;
                // These rows carry no seller columns, so Vendedor is set to null instead of an
                // empty Vendedor.
                itemvenda.Vendedor = null;

                itensvenda.Add(itemvenda);
            }

            return itensvenda;
        }

        /// <summary>
        /// Sums closed, non-cancelled order lines (LOJA_PEDIDO) between two dates, by seller
        /// nickname and product line. emissaoDe and emissaoAte must be non-null; .Value on a null
        /// throws InvalidOperationException. linha and vendedor are optional exact filters.
        /// </summary>
        public List<VendaLinha> GetItensLinha(DateTime? emissaoDe, DateTime? emissaoAte, string linha, string vendedor, bool troca)
        {
            var filter = "";
            var query = "";

            if(!string.IsNullOrWhiteSpace(linha))
                filter += " and D.LINHA = '" + EscapeSql(linha) + "' ";
            // The fragment goes into {2}; when troca is true, the troca value (negative) is
            // negated and subtracted, so RESULTADO becomes the net of sales minus trocas.
            if(troca)
                query = " - ([Valor_TOTAL_TROCA] * -1)";

            if( !string.IsNullOrWhiteSpace(vendedor))
                filter += " and B.VENDEDOR_APELIDO = '" + EscapeSql(vendedor) + "'";


            // Each line value is scaled by 1 minus (DESCONTO + DESCONTO_PGTO - ACRESCIMO) /
            // (VALOR_TOTAL + DESCONTO), taken as 0 when that denominator is 0. An order with
            // VALOR_TOTAL 90 and DESCONTO 10 scales a 50 × 2 line to 90. With VALOR_TOTAL 90 and
            // VALOR_TOTAL_TROCA -30, troca true gives RESULTADO 60. BETWEEN is inclusive, and the
            // text must hold no braces besides {0} to {3}.
            var queryConsulta = string.Format(@"SELECT *, 
	            [RESULTADO] = a.[VALOR_TOTAL] {2}
                from (
                SELECT 
                    B.VENDEDOR_APELIDO,
                    D.LINHA,
                 [QTDE_TOTAL_VENDIDA] = sum(CASE WHEN C.QTDE > 0 THEN C.QTDE ELSE 0 END),
				 [QTDE_TOTAL_TROCA]= sum(CASE WHEN C.QTDE < 0 THEN C.QTDE ELSE 0 END) * -1,
                 [VALOR_TOTAL] = CAST(sum( CASE WHEN C.QTDE < 0 THEN 0
                						ELSE (C.PRECO_LIQUIDO * QTDE) * 
                
                                              (1 -
                
                                                    (CASE WHEN A.VALOR_TOTAL + A.DESCONTO = 0 THEN 0 ELSE (isnull(A.DESCONTO,0) + isnull(A.DESCONTO_PGTO,0) - isnull(A.ACRESCIMO,0)   ) / (A.VALOR_TOTAL + A.DESCONTO   ) END)
                														
                                              )END
                
                                        ) AS DECIMAL(13,2)),
				 [VALOR_TOTAL_TROCA] = CAST(sum( CASE WHEN C.QTDE > 0 THEN 0
                						ELSE (C.PRECO_LIQUIDO * QTDE) * 
                
                                              (1 -
                
                                                    (CASE WHEN A.VALOR_TOTAL + A.DESCONTO  = 0 THEN 0 ELSE (isnull(A.DESCONTO,0) + isnull(A.DESCONTO_PGTO,0) - isnull(A.ACRESCIMO,0)   ) / (A.VALOR_TOTAL + A.DESCONTO   ) END)
                														
                                              )END
                
                                        ) AS DECIMAL(13,2))
                 
                from LOJA_PEDIDO a
                
                join LOJA_PEDIDO_PRODUTO c on c.PEDIDO = a.PEDIDO AND c.Codigo_filial_origem = a.codigo_filial_origem
                JOIN LOJA_VENDEDORES b on b.VENDEDOR = a.VENDEDOR
                join PRODUTOS d on d.produto = c.produto 
                 
                WHERE A.DATA  BETWEEN '{0}' AND '{1}' {3} 
                AND A.CANCELADO = '0' 
                AND C.CANCELADO = '0' 
                AND A.DIGITACAO_ENCERRADA = '1'

                GROUP BY  B.VENDEDOR_APELIDO, D.LINHA
						


						)
						as a
						", emissaoDe.Value.ToSqlString(),
                emissaoAte.Value.ToSqlString(), query,filter);


            var data = _manager.SqlQuery(queryConsulta);

            var itensvenda = new List<VendaLinha>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                // RESULTADO already includes the optional troca deduction, and QuantidadeTrocas is
                // positive because the SQL negates the negative sum.
                var itemvenda = new VendaLinha
                {
                    Total = item["RESULTADO"].ToDecimal(),
                    Quantidade = item["QTDE_TOTAL_VENDIDA"].ToInt32(),
                    QuantidadeTrocas = item["QTDE_TOTAL_TROCA"].ToInt32(),
                    Vendedor = item["VENDEDOR_APELIDO"].ToString()?.TrimEnd(),
                    Linha = item["LINHA"]?.ToString()?.TrimEnd()
                };

                itensvenda.Add(itemvenda);
            }

            return itensvenda;
        }

        /// <summary>
        /// Lists the troca lines of one sale with product, colour, seller and the troca note's
        /// series. Only produtos is an inner join, so troca lines without colour or seller rows
        /// still come back with nulls.
        /// </summary>
        public List<entities.ItemVenda> GetItensTroca(string ticket, DateTime data_venda)
        {
            // The date goes through ToSqlString and then loses any hyphens, which differs from the
            // GetItens date text. COD_SERIE_SINTEGRA comes from SERIES_NF through SERIE_NF_TROCA.
            var query = $@"SELECT g.NOME_VENDEDOR, g.NOME_VENDEDOR, g.VENDEDOR, COD_SERIE_SINTEGRA, A.*, c.desc_produto, B.GRADE, e.desc_cor_produto, path_foto = CASE
		                WHEN d.CONTEUDO_FOTO IS NULL THEN
			                d.path_foto
		                ELSE
			                'data:image/png;base64,' + Cast(d.CONTEUDO_FOTO as nvarchar(MAX))
		                END 
                    FROM LOJA_VENDA_TROCA A (nolock)
                        join produtos c (nolock) on a.produto = c.produto
                        LEFT JOIN PRODUTOS_BARRA B (nolock) ON B.CODIGO_BARRA = A.CODIGO_BARRA
                        left join produtos_foto d (nolock) on a.produto = d.produto and d.numero_foto = 1
                        left join produto_cores e (nolock) on e.produto = a.produto and e.cor_produto = a.cor_produto
                        left join LOJA_VENDA_VENDEDORES f  (nolock) on f.ID_VENDEDOR = a.ID_VENDEDOR AND a.TICKET = f.TICKET and a.CODIGO_FILIAL = f.CODIGO_FILIAL and a.DATA_VENDA = f.DATA_VENDA
                        left join LOJA_VENDEDORES g (nolock) on g.VENDEDOR = f.VENDEDOR
                        left join SERIES_NF snf (nolock) on a.SERIE_NF_TROCA = snf.SERIE_NF
                    WHERE A.TICKET = '{EscapeSql(ticket)}' 
                        AND A.CODIGO_FILIAL = '{_manager.Config.CodLoja}'
						AND A.DATA_VENDA = '{data_venda.ToSqlString().Replace("-","")}'
						";

            var data = _manager.SqlQuery(query);

            var itensvenda = new List<ItemVenda>();
            foreach (var item in data.DataTable.Select().ToList())
            {
                // Troca is always true here. Quantidade is the stored QTDE negated, so a stored 1
                // at price 40 gives Quantidade -1 and, below, Total -40.
                var itemvenda = new ItemVenda
                {
                    Cancelado = item["QTDE_CANCELADA"].ToInt32() > 0,
                    CodigoBarras = item["CODIGO_BARRA"]?.ToString()?.TrimEnd(),
                    Cor = item["COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    DescricaoCor = item["DESC_COR_PRODUTO"]?.ToString()?.TrimEnd(),
                    Desconto = item["DESCONTO_ITEM"].ToDecimal(),
                    ID = Guid.Empty,
                    Item = item["ITEM"]?.ToString()?.TrimEnd(),
                    Grade = item["GRADE"]?.ToString()?.TrimEnd(),
                    Preco = item["PRECO_LIQUIDO"].ToDecimal(),
                    Troca = true,
                    Produto = new entities.Produto
                    {
                        Codigo = item["PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd().Trim(),
                        UrlFoto = item["PATH_FOTO"]?.ToString()?.TrimEnd().Trim()
                    },
                    Quantidade = item["QTDE"].ToInt32() * -1,
                    Tamanho = item["TAMANHO"]?.ToString()?.TrimEnd(),
                    NFNumeroTroca = item["NF_NUMERO_TROCA"]?.ToString()?.TrimEnd(),
                    NFSerieTroca = item["SERIE_NF_TROCA"]?.ToString(),
                    CodSintegra = item["COD_SERIE_SINTEGRA"]?.ToString()?.TrimEnd(),
                    Vendedor = new entities.Vendedor
                    {
                        Nome = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd().Trim(),
                        Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd().Trim()
                    }
                };

                itemvenda.Total = itemvenda.Preco * itemvenda.Quantidade;

                itensvenda.Add(itemvenda);
            }

            return itensvenda;
        }

        /// <summary>
        /// Returns pincode, PinCodeImpresso and the customer's CPF_CGC, in that order, for the
        /// order tied to the sale behind a fiscal note. It first resolves the ticket, then reads
        /// LOJA_PEDIDO joined to CLIENTES_VAREJO by TICKET_VENDA.
        /// </summary>
        public Tuple<string, string, string> GetPinCodeVendaByNF(string nfnumero, string nfserie, string codigoFilial)
        {
            var numero = EscapeSql(nfnumero);
            var serie = EscapeSql(nfserie);
            var filial = EscapeSql(codigoFilial);

            var queryticket = $@"
                    select a.TICKET 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    where a.codigo_filial = '{filial}' and b.numero_fiscal_venda = '{numero}' 
                        and b.serie_nf_saida = '{serie}'";

            // This test uses the series argument itself, while CancelarVendaByNF looks up the
            // series' NUMERO_MODELO_FISCAL. With "59" and TabelaSat, nfnumero is matched against
            // LOJA_CF_SAT.ID_LOJA_CF_SAT in place of numero_fiscal_venda.
            if (nfserie == "59" && _manager.Config.TabelaSat)
                queryticket = $@"
                    select a.TICKET 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    join LOJA_CF_SAT c (nolock) on c.guid_venda_sat = b.guid_venda_sat
                    where a.codigo_filial = '{filial}' and c.ID_LOJA_CF_SAT = '{numero}' and c.codigo_filial = '{filial}'";

            var ticket = _manager.SqlQueryUniq(queryticket);

            // The ticket comes back from the database and is escaped again before it goes into
            // this literal.
            var query = "select pincode, PinCodeImpresso, x.CPF_CGC from LOJA_PEDIDO a " +
                        "join CLIENTES_VAREJO x on x.codigo_cliente = a.codigo_cliente where TICKET_VENDA = '" + EscapeSql(ticket) +
                        "'";
            var collection = _manager.SqlQuery(query).DataTable;

            // Columns are read by position in the select order. When no order matches, Rows[0]
            // throws IndexOutOfRangeException rather than returning empty values.
            var pincode = collection.Rows[0][0].ToString();
            var pincodeImpresso = collection.Rows[0][1].ToString();
            var cpf = collection.Rows[0][2].ToString();

            return new Tuple<string, string, string>(pincode, pincodeImpresso, cpf);
        }

        /// <summary>
        /// Cancels the sale behind a fiscal note. It finds the note's model number for the series,
        /// resolves the ticket and sale date through either the payment row or LOJA_CF_SAT, then
        /// deletes the sale's LOJA_HISTORICO_VENDA rows and zeroes the sale, its lines, payments,
        /// parcels and trocas in one batch, marking linked orders cancelled.
        /// </summary>
        public bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial)
        {
            Console.WriteLine("nfNumero" + nfnumero);
            nfnumero = EscapeSql(nfnumero);
            nfserie = EscapeSql(nfserie);
            codigoFilial = EscapeSql(codigoFilial);

            // Reads NUMERO_MODELO_FISCAL for the series; the ticket and date queries below switch
            // to LOJA_CF_SAT only when it trims to "59" and TabelaSat is set.
            var querycheckEspecieSerie = @" select NUMERO_MODELO_FISCAL from SERIES_NF sn  (nolock)
		                                        inner join CTB_ESPECIE_SERIE ctb (nolock) on sn.ESPECIE_SERIE = ctb.ESPECIE_SERIE
	                                        where sn.SERIE_NF = '" + nfserie +
                                 "'";
            var EspecieSerie = _manager.SqlQueryUniq(querycheckEspecieSerie);

            Console.WriteLine("result" + EspecieSerie);
            var queryticket = $@"
                    select a.TICKET 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    where a.codigo_filial = '{codigoFilial}' and b.numero_fiscal_venda = '{nfnumero}' 
                        and b.serie_nf_saida = '{nfserie}'";
            if (EspecieSerie.Trim() == "59" && _manager.Config.TabelaSat)
            {
                queryticket = $@"
                    select a.TICKET 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    join LOJA_CF_SAT c (nolock) on c.guid_venda_sat = b.guid_venda_sat
                    where a.codigo_filial = '{codigoFilial}' and c.ID_LOJA_CF_SAT = '{nfnumero}' and c.codigo_filial = '{codigoFilial}'";
            }

            // The resolved ticket is escaped because it is reused in the delete and in every
            // statement of the update batch.
            var ticket = EscapeSql(_manager.SqlQueryUniq(queryticket));
            var queryDataVenda = $@"
                    select a.DATA_VENDA 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    where a.codigo_filial = '{codigoFilial}' and b.numero_fiscal_venda = '{nfnumero}' 
                        and b.serie_nf_saida = '{nfserie}'";
            if (EspecieSerie.Trim() == "59" && _manager.Config.TabelaSat)
            {
                // Uses the same join and filter as the SAT ticket query above, so ticket and date
                // come from the same row set.
                queryDataVenda = $@"
                    select a.DATA_VENDA 
                    from LOJA_VENDA a (nolock)
                    join LOJA_VENDA_PGTO b (nolock) on a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA and a.terminal = b.terminal
                    join LOJA_CF_SAT c (nolock) on c.guid_venda_sat = b.guid_venda_sat
                    where a.codigo_filial = '{codigoFilial}' and c.ID_LOJA_CF_SAT = '{nfnumero}' and c.codigo_filial = '{codigoFilial}'";
            }

            var hex = _manager.SqlQueryUniq(queryDataVenda);

            // When no ticket is found nothing is changed and the method still returns true.
            if (!string.IsNullOrEmpty(ticket))
            {
                // The date text from SqlQueryUniq is parsed with ToDateTime and written back with
                // ToSqlString so the delete compares DATA_VENDA in that format.
                var vendaDate = hex.ToDateTime().ToSqlString();
                var querydelete = $@"delete from LOJA_HISTORICO_VENDA where CODIGO_FILIAL = '{codigoFilial}' and TICKET = '{ticket}' and DATA_VENDA = '{vendaDate}'";

                var queryCount = _manager.SqlExecute(querydelete);

                // One batch, because @LancamentoCaixa and @terminal live only inside the batch
                // that declares them. In a SQL Server UPDATE every right-hand side sees the row's
                // old values, so valor_cancelado = valor_tiket keeps the amount that the same
                // statement sets to 0. The same holds for QTDE_CANCELADA = QTDE and
                // VALOR_CANCELADO = VALOR. The LX_STATUS_PEDIDO branch runs when sys.columns has a
                // column of that name; the check names no table.
                var query = $@"update loja_venda set valor_tiket = 0, comissao = 0, qtde_total = 0, valor_venda_bruta = 0, valor_troca = 0, desconto = 0,
                                        qtde_troca_total = 0, valor_cancelado = valor_tiket, total_qtde_cancelada = qtde_total, data_hora_cancelamento = getdate(),
                                        valor_pago = 0 where ticket = '{ticket}' and codigo_filial = '{codigoFilial}'

                                        declare @LancamentoCaixa char(7)
                                        select @LancamentoCaixa = (select top 1  LANCAMENTO_CAIXA from LOJA_VENDA where ticket = '{ticket}' and codigo_filial = '{codigoFilial}')
                                        declare @terminal char(3)
                                        select @terminal = (select top 1  terminal from LOJA_VENDA where ticket = '{ticket}' and codigo_filial = '{codigoFilial}')

                                        update LOJA_VENDA_PRODUTO set QTDE = 0, QTDE_CANCELADA = QTDE where ticket = '{ticket}' and codigo_filial = '{codigoFilial}'
                                        update LOJA_VENDA_PGTO set TOTAL_VENDA = 0, VALOR_CANCELADO = TOTAL_VENDA where LANCAMENTO_CAIXA = @LancamentoCaixa and CODIGO_FILIAL = '{codigoFilial}' and terminal = @terminal
                                        update LOJA_VENDA_PARCELAS set VALOR = 0, VALOR_CANCELADO = VALOR where LANCAMENTO_CAIXA = @LancamentoCaixa and CODIGO_FILIAL = '{codigoFilial}' and terminal = @terminal
                                        update loja_venda_troca set QTDE_CANCELADA = QTDE, QTDE = 0  where ticket = '{ticket}' and codigo_filial = '{codigoFilial}'
                                        --Cancelamento do pedido origem

                                        if
                                        (exists(
                                        select 0 from sys.columns where name = 'LX_STATUS_PEDIDO') )
                                        begin 
                                        update a set a.cancelado = 1, a.LX_STATUS_PEDIDO = '0' from loja_pedido a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{codigoFilial}'
                                        end
                                        else
                                        begin
                                        update a set a.cancelado = 1 from loja_pedido a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{codigoFilial}'
                                        end
 
                                         update a set a.cancelado = 1 from LOJA_PEDIDO_PRODUTO a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{codigoFilial}'
                                                            ";

                // Returns true when SqlExecute's result for the batch is greater than zero.
                return _manager.SqlExecute(query) > 0;
            }

            return true;
        }

        /// <summary>
        /// Cancels a sale of the configured store by ticket with the same update batch as
        /// CancelarVendaByNF, without touching LOJA_HISTORICO_VENDA. A null or empty ticket throws
        /// before any SQL is built.
        /// </summary>
        public bool CancelarVendaByTicket(string ticket, DateTime emissao, string motivo)
        {
            if (string.IsNullOrEmpty(ticket))
            {
                throw new Exception("Erro ao cancelar venda, o ticket não foi encontrado");
            }

            ticket = EscapeSql(ticket);

            // Payments and parcels are found through the LANCAMENTO_CAIXA and terminal of the
            // first LOJA_VENDA row with this ticket, read after the header update, which leaves
            // those two columns unchanged.
            var query = $@"update loja_venda set valor_tiket = 0, comissao = 0, qtde_total = 0, valor_venda_bruta = 0, valor_troca = 0,  desconto = 0,
                                        qtde_troca_total = 0, valor_cancelado = valor_tiket, total_qtde_cancelada = qtde_total, data_hora_cancelamento = getdate(),
                                        valor_pago = 0 where ticket = '{ticket}' and codigo_filial = '{_manager.Config.CodLoja}'

                                        declare @LancamentoCaixa char(7)
                                        select @LancamentoCaixa = (select top 1  LANCAMENTO_CAIXA from LOJA_VENDA where ticket = '{ticket}' and codigo_filial = '{_manager.Config.CodLoja}')
                                        declare @terminal char(3)
                                        select @terminal = (select top 1  terminal from LOJA_VENDA where ticket = '{ticket}' and codigo_filial = '{_manager.Config.CodLoja}')

                                        update LOJA_VENDA_PRODUTO set QTDE = 0, QTDE_CANCELADA = QTDE where ticket = '{ticket}' and codigo_filial = '{_manager.Config.CodLoja}'
                                        update LOJA_VENDA_PGTO set TOTAL_VENDA = 0, VALOR_CANCELADO = TOTAL_VENDA where LANCAMENTO_CAIXA = @LancamentoCaixa and CODIGO_FILIAL = '{_manager.Config.CodLoja}' and terminal = @terminal
                                        update LOJA_VENDA_PARCELAS set VALOR = 0, VALOR_CANCELADO = VALOR where LANCAMENTO_CAIXA = @LancamentoCaixa and CODIGO_FILIAL = '{_manager.Config.CodLoja}' and terminal = @terminal
                                        update loja_venda_troca set QTDE_CANCELADA = QTDE, QTDE = 0  where ticket = '{ticket}' and codigo_filial = '{_manager.Config.CodLoja}'
                                        --Cancelamento do pedido origem
                                        

                                        if
                                        (exists(
                                        select 0 from sys.columns where name = 'LX_STATUS_PEDIDO') )
                                        begin 
                                        update a set a.cancelado = 1, a.LX_STATUS_PEDIDO = '0' from loja_pedido a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{_manager.Config.CodLoja}'
                                        end
                                        else
                                        begin
                                        update a set a.cancelado = 1 from loja_pedido a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{_manager.Config.CodLoja}'
                                        end
 
                                         update a set a.cancelado = 1 from LOJA_PEDIDO_PRODUTO a join loja_pedido_venda b on 
                                        a.PEDIDO = b.PEDIDO and a.CODIGO_FILIAL_ORIGEM = b.CODIGO_FILIAL_ORIGEM
                                         where TICKET = '{ticket}' and b.CODIGO_FILIAL_ORIGEM = '{_manager.Config.CodLoja}'
                                                            ";

            return _manager.SqlExecute(query) > 0;
        }

        /// <summary>
        /// Deletes every loja_venda_vendedores row of the ticket in the configured store, not just
        /// one seller's row.
        /// </summary>
        public void RemoveVendorItem(entities.Venda venda)
        {
            var query = @"delete from loja_venda_vendedores where ticket = '" + EscapeSql(venda.Ticket) + "' and codigo_filial = '" + _manager.Config.CodLoja + "'";
            _manager.SqlExecute(query);
        }
        /// <summary>
        /// Sets the sale header's vendedor and then the Caixa_vendedor of the payment rows joined
        /// to that sale by filial, terminal and caixa; both statements run in one SqlExecute call.
        /// </summary>
        public void ChangeVendor(entities.Venda venda, entities.Vendedor vendedor)
        {
            var query = "update loja_venda set  vendedor = '" + EscapeSql(vendedor.Codigo) + "' where ticket = '" + EscapeSql(venda.Ticket) + @"'
                        update  b set Caixa_vendedor = '" + EscapeSql(vendedor.Codigo) + @"' 
	                        from LOJA_VENDA as a
		                         join LOJA_VENDA_PGTO as b on a.CODIGO_FILIAL = b.CODIGO_FILIAL
			                        and a.TERMINAL = b.TERMINAL and a.LANCAMENTO_CAIXA = b.LANCAMENTO_CAIXA 
	                        where TICKET = '" + EscapeSql(venda.Ticket) + @"'
                        ";
            _manager.SqlExecute(query);
        }
        /// <summary>
        /// Moves one product line to another seller. When the seller is already on the ticket, the
        /// line gets that seller's existing id_vendedor. Otherwise a new LOJA_VENDA_VENDEDORES row
        /// is inserted first and the line is pointed at its id.
        /// </summary>
        public void ChangeVendorItem(entities.Venda venda, ItemVenda itemVenda, entities.Vendedor vendedor)
        {
            var ticket = EscapeSql(venda.Ticket);
            var codigoVendedor = EscapeSql(vendedor.Codigo);
            var item = EscapeSql(itemVenda.Item);

            var query = "select COUNT(0) as contador from loja_venda_vendedores where ticket='" + ticket + "' and vendedor = '" + codigoVendedor + "'";
            var resultado = _manager.SqlQueryUniq(query).ToInt32();
            // resultado is the number of rows this seller already has on the ticket; zero means
            // the seller has to be added.
            if (resultado == 0)
            {
                // The new id is the count of distinct sellers on the ticket plus one: with two
                // sellers present it becomes 3.
                var queryCount = "select COUNT(0) + 1 from (select distinct(vendedor)from loja_venda_vendedores where ticket = '" + ticket + "') as sub";
                resultado = _manager.SqlQueryUniq(queryCount).ToInt32();
                // Inserts the seller with tipo_vendedor '1', ausente '0' and the sale's Emissao as
                // data_venda in yyyyMMdd HH:mm:ss. The line update then runs in the same batch, so
                // it sees the new id.
                query = $@" INSERT INTO loja_venda_vendedores (codigo_filial, ticket, id_vendedor, tipo_vendedor, ausente, data_venda, vendedor) VALUES ('{_manager.Config.CodLoja}', '{ticket}', 
                            {resultado}, '1', '0', '{venda.Emissao.ToString("yyyyMMdd HH:mm:ss")}', '{codigoVendedor}');
                        UPDATE loja_venda_produto SET id_vendedor = {resultado} WHERE ticket = '{ticket}' and item = '{item}'";
            }
            else
            {
                // top(1) picks one id when the seller appears more than once on the ticket.
                query = "UPDATE loja_venda_produto set id_vendedor = (select top(1)id_vendedor from loja_venda_vendedores where ticket ='" + ticket + "' and vendedor = '" + codigoVendedor + "') where ticket = '" + ticket + "' and item = '" + item + "'";
            }
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Na retaguarda a venda é localizada pela nota, série e filial; o equipamento SAT não entra na busca.
        /// </summary>
        public bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial, string idEquipamento = null)
        {
            // Overload resolution picks the three-parameter method, which needs no omitted
            // optional argument, so this forwards there instead of calling itself; idEquipamento
            // plays no part in the lookup.
            return CancelarVendaByNF(nfnumero, nfserie, codigoFilial);
        }
    }
}
