/*
 * Reads the taxes and payments of a fiscal note or SAT coupon from the database and maps the rows
 * into entity lists. It also sets the sent and cancellation-sent flags of a coupon and copies
 * three-level tax rates onto an item. Each method builds SQL text, puts caller values inside '...'
 * literals after passing them through SqlText, and runs it through _manager. When there is no HTTP
 * session, the store code and the SAT-table flag come from Config parameters; otherwise they come
 * from _manager.Config. That flag decides whether reads and updates use the LOJA_CF_SAT tables or
 * the fiscal-note tables.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
namespace jalriren.libvloja
{
    public partial class NotaFiscal : INotaFiscal
    {
        /// <summary>
        /// Doubles every single quote so the value stays inside one SQL string literal, e.g. D'AGUA
        /// becomes D''AGUA. Null stays null, and string.Format renders a null argument as empty
        /// text, which gives ''.
        /// </summary>
        private static string SqlText(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Returns one entry per tax row of a single printed item and size sub-item. Each entry has
        /// the rate, base and value stored for the item, the tax type's nominal rate and name, the
        /// CST from the item's tax exception and the CBS/IBS reduction.
        /// </summary>
        public List<ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf, string item_impressao, int sub_item_tamanho ,string idcfsat)
        {
            
            string codloja = "";
            bool lerTabelaSat = true;
            // Without a session the store code and flag come from stored parameters. The flag is
            // true only when the parameter, trimmed and uppercased, equals ".T.", so " .t. " gives
            // true and "S" or "F" gives false.
            if(System.Web.HttpContext.Current.Session == null)
            {
                codloja = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
                string tipo = new Config().GetParametro("TabelaSat").ValorAtual;
                lerTabelaSat = tipo.ToUpper().Trim() == ".T." ? true : false;
            }
            else
            {
                // Inside a session, the configuration held by _manager supplies both values.
                codloja = _manager.Config.CodLoja;
                lerTabelaSat = _manager.Config.TabelaSat;
            }
            // Default query on the fiscal-note tax table, filtered by note number, store, series,
            // printed item and sub-item. The left join with isnull makes the reduction 0 when the
            // item has no matching exception row for that tax. sub_item_tamanho is an int, so it
            // goes in without quote doubling.
            string query = string.Format(@"SELECT a.*, d.SITUACAO_TRIBUTARIA,   b.aliquota, b.imposto, b.nome_tecnico,  isnull(d.red_aliquota_cbs_ibs,0) red_aliquota_cbs_ibs
                    FROM loja_nota_fiscal_imposto a (nolock)
						join ctb_lx_imposto_tipo b (nolock) on a.id_imposto = b.id_imposto
                        join loja_nota_fiscal_item c  (nolock) on c.nf_numero = a.NF_NUMERO and c.SERIE_NF = a.SERIE_NF and c.CODIGO_FILIAL = a.CODIGO_FILIAL and c.ITEM_IMPRESSAO = a.ITEM_IMPRESSAO		
						left join CTB_EXCECAO_IMPOSTO_ITEM d  (nolock) on d.ID_EXCECAO_IMPOSTO = c.ID_EXCECAO_IMPOSTO and d.ID_IMPOSTO = a.ID_IMPOSTO 
                    WHERE a.NF_NUMERO = '{0}' 
                        AND a.CODIGO_FILIAL = '{1}'
						AND a.SERIE_NF = '{2}'
						AND a.ITEM_IMPRESSAO = '{3}'
						and a.sub_item_tamanho = '{4}'", SqlText(nf_numero), SqlText(codloja), SqlText(serie_nf), SqlText(item_impressao), sub_item_tamanho);

            // Series "59", or "CFE" in any case and with surrounding spaces, switches to the SAT
            // coupon tables when SAT reading is on. The number then matches either the coupon id
            // or the coupon number converted to int. The store condition sits inside an SQL
            // comment, so the value formatted into {1} does not filter this query.
            if((serie_nf == "59"  || serie_nf.ToUpper().Trim() == "CFE" ) & lerTabelaSat)
                query = string.Format(@"SELECT a.*, d.SITUACAO_TRIBUTARIA,  b.aliquota, b.imposto, b.nome_tecnico,  isnull(d.red_aliquota_cbs_ibs,0) red_aliquota_cbs_ibs
                    FROM LOJA_CF_SAT_IMPOSTO a (nolock)
                        join LOJA_CF_SAT x (nolock) on a.ID_LOJA_CF_SAT = x.ID_LOJA_CF_SAT and a.CODIGO_FILIAL = x.CODIGO_FILIAL
						join ctb_lx_imposto_tipo b (nolock) on a.id_imposto = b.id_imposto
						join LOJA_CF_SAT_ITEM c  (nolock) on c.ID_LOJA_CF_SAT = a.ID_LOJA_CF_SAT  and c.CODIGO_FILIAL = a.CODIGO_FILIAL		
						left join CTB_EXCECAO_IMPOSTO_ITEM d  (nolock) on d.ID_EXCECAO_IMPOSTO = c.ID_EXCECAO_IMPOSTO and d.ID_IMPOSTO = a.ID_IMPOSTO
                    WHERE (A.ID_LOJA_CF_SAT = '{0}' or x.cf_numero = convert(int, '{0}'))
                       -- AND a.CODIGO_FILIAL = '{1}'
						AND a.ITEM_IMPRESSAO = '{2}'
						and a.sub_item_tamanho = '{3}'", SqlText(nf_numero), SqlText(codloja), SqlText(item_impressao), sub_item_tamanho);

            // Runs the chosen text; the result exposes its rows through DataTable.
            var res = _manager.SqlQuery(query);

            // Each DataRow becomes one entry. Entry Aliquota is the item's own rate
            // (TAXA_IMPOSTO), while Imposto.Aliquota is the tax type's rate. When the left join
            // finds no exception, SITUACAO_TRIBUTARIA is DBNull, whose ToString gives an empty
            // CST.
            var impostos = res.DataTable.Select().ToList()
                .Select(item =>new ImpostoItemNotaFiscal
                {
                    Imposto = new Imposto { Codigo = item["ID_IMPOSTO"].ToInt32(), Nome = item["NOME_TECNICO"]?.ToString()?.TrimEnd(), Aliquota = item["ALIQUOTA"].ToSingle(), ReducaoAliquota = item["red_aliquota_cbs_ibs"].ToSingle() },
                    CST = item["SITUACAO_TRIBUTARIA"].ToString(),
                    Aliquota = item["TAXA_IMPOSTO"].ToSingle(),
                    BaseCalculo = item["BASE_IMPOSTO"].ToDecimal(),
                    Valor = item["VALOR_IMPOSTO"].ToDecimal()
                }).ToList();
            return impostos;

        }

        /// <summary>
        /// Returns note-level totals per tax. Rows are grouped by tax id, name and rate and
        /// VALOR_IMPOSTO is summed, so two items with 1.50 and 2.25 of the same tax give one entry
        /// of 3.75. The store code is read from _manager.Config with no session check.
        /// </summary>
        public List<ImpostoItemNotaFiscal> GetImpostos(string nf_numero, string serie_nf)
        {
            string query = string.Format(@"SELECT lnfi.ID_IMPOSTO, clit.ALIQUOTA, clit.IMPOSTO, clit.aliquota, VALOR_IMPOSTO = sum(lnfi.VALOR_IMPOSTO) FROM LOJA_NOTA_FISCAL_IMPOSTO lnfi  (nolock)
			            INNER JOIN CTB_LX_IMPOSTO_TIPO clit (nolock) ON clit.ID_IMPOSTO = lnfi.id_imposto	
                    WHERE NF_NUMERO = '{0}' 
                        AND CODIGO_FILIAL = '{1}'
						AND SERIE_NF = '{2}'
                    GROUP BY lnfi.ID_IMPOSTO, clit.IMPOSTO, clit.ALIQUOTA", SqlText(nf_numero), SqlText(_manager.Config.CodLoja), SqlText(serie_nf));

            var res = _manager.SqlQuery(query);

            // Only code, name, nominal rate and summed value are filled; CST, item rate and base
            // keep their defaults.
            var impostos = res.DataTable.Select().ToList()
                .Select(item => new ImpostoItemNotaFiscal
                {
                    Imposto = new Imposto { Codigo = item["ID_IMPOSTO"].ToInt32(), Nome = item["IMPOSTO"]?.ToString()?.TrimEnd(), Aliquota = item["ALIQUOTA"].ToSingle() },
                    Valor = item["VALOR_IMPOSTO"].ToDecimal()
                }).ToList();
            return impostos;

        }

        /// <summary>
        /// Sets CFEEnviado = 1 for the matching row. With TabelaSat on, the row is in LOJA_CF_SAT
        /// and is matched by CF_NUMERO; with it off, it is in loja_nota_fiscal and matched by
        /// NF_NUMERO. Both forms also match series and store.
        /// </summary>
        public void UpdateEnviadoCfe(string numero, string serie, string codigofilial)
        {
            string query = @"
                            update LOJA_CF_SAT set CFEEnviado = 1 where cF_NUMERO = '" + SqlText(numero) + "' and SERIE_NF = '" + SqlText(serie) + "' and CODIGO_FILIAL = '" + SqlText(codigofilial) + "'";
            // The flag comes only from _manager.Config here, with no session fallback to
            // parameters.
            if (!_manager.Config.TabelaSat)
                query = @"
                            update loja_nota_fiscal set CFEEnviado = 1 where NF_NUMERO = '" + SqlText(numero) + "' and SERIE_NF = '" + SqlText(serie) + "' and CODIGO_FILIAL = '" + SqlText(codigofilial) + "'";

            // Runs the update; no row count is checked, so a number that matches nothing changes
            // nothing silently.
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Same table choice as UpdateEnviadoCfe, but it sets CFECancelamentoEnviado, which records
        /// that the cancellation was sent.
        /// </summary>
        public void UpdateCancelamentoEnviadoCfe(string numero, string serie, string codigofilial)
        {
            string query = @"
                            update LOJA_CF_SAT set CFECancelamentoEnviado = 1 where CF_NUMERO = '" + SqlText(numero) + "' and SERIE_NF = '" + SqlText(serie) + "' and CODIGO_FILIAL = '" + SqlText(codigofilial) + "'";

            if(!_manager.Config.TabelaSat)
                query = @"
                            update loja_nota_fiscal set CFECancelamentoEnviado = 1 where NF_NUMERO = '" + SqlText(numero) + "' and SERIE_NF = '" + SqlText(serie) + "' and CODIGO_FILIAL = '" + SqlText(codigofilial) + "'";
            // Runs the chosen update without checking how many rows changed.
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Copies municipal, state and federal rates onto itemNota and returns the same object. The
        /// rates come from the rate-table row for the product's NCM, with dots removed from
        /// CLASSIF_FISCAL, the state of the store's registered client/supplier, and validity
        /// covering the current date. The item is matched by store, note number, series and
        /// ITEM_NFE.
        /// </summary>
        public ItemNotaFiscal GetImpostosTresNiveis(string numero, string serie, string filial, string item, ItemNotaFiscal itemNota)
        {
            string query = @"select 
                                taii.ALIQ_MUNICIPAL, taii.ALIQ_ESTADUAL, taii.ALIQNAC_FEDERAL
                                from LOJA_NOTA_FISCAL_ITEM lni  (nolock)
                                join PRODUTOS p (nolock) on p.PRODUTO = lni.CODIGO_ITEM
                                join LOJAS_VAREJO lv (nolock)  on lv.CODIGO_FILIAL = lni.CODIGO_FILIAL
                                join CADASTRO_CLI_FOR ccf (nolock) on ccf.NOME_CLIFOR = lv.FILIAL
                                join TABELA_ALIQUOTA_IMPOSTO_ITEM taii (nolock) on taii.NCM_NBS = replace(p.CLASSIF_FISCAL,'.','') and taii.UF = ccf.UF
                                where 
                                lni.CODIGO_FILIAL = '" + SqlText(filial) + @"'
                                and
                                 lni.NF_NUMERO='" + SqlText(numero) + @"' 
                                and lni.SERIE_NF = '" + SqlText(serie) + @"' 
                                and lni.ITEM_NFE = '" + SqlText(item) + @"'
                                and getdate() between taii.INICIO_VIGENCIA and taii.FIM_VIGENCIA
                                and ccf.UF = taii.uf 
                                order by taii.VERSAO desc";
            var lista = _manager.SqlQuery(query);
            // Each returned row overwrites the three fields, so the values kept are those of the
            // last row in VERSAO-descending order. With no rows the fields keep whatever the
            // caller had set.
            foreach (var item1 in lista.DataTable.Select().ToList())
            {
                itemNota.ImpostoMunicipal = item1["ALIQ_MUNICIPAL"].ToDecimal();
                itemNota.ImpostoEstadual = item1["ALIQ_ESTADUAL"].ToDecimal();
                itemNota.ImpostoFederal = item1["ALIQNAC_FEDERAL"].ToDecimal();
            }
            return itemNota;
        }

        /// <summary>
        /// SAT form of GetImpostosTresNiveis: the item comes from loja_cf_sat_item by coupon id and
        /// printed item. CLASSIF_FISCAL is compared to NCM_NBS as stored, without removing dots.
        /// </summary>
        public ItemNotaFiscal GetImpostosTresNiveisSAT(string numero, string serie, string filial, string item, ItemNotaFiscal itemNota)
        {
            string query = @"select 
                                taii.ALIQ_MUNICIPAL, taii.ALIQ_ESTADUAL, taii.ALIQNAC_FEDERAL
                                from loja_cf_sat_item lni (nolock)
                                join PRODUTOS p (nolock) on p.PRODUTO = lni.CODIGO_ITEM
                                join LOJAS_VAREJO lv (nolock)  on lv.CODIGO_FILIAL = lni.CODIGO_FILIAL
                                join CADASTRO_CLI_FOR ccf (nolock) on ccf.NOME_CLIFOR = lv.FILIAL
                                join TABELA_ALIQUOTA_IMPOSTO_ITEM taii (nolock) on taii.NCM_NBS = p.CLASSIF_FISCAL and taii.UF = ccf.UF
                                where 
                                lni.CODIGO_FILIAL = '" + SqlText(filial) + @"'
                                and
                                 lni.id_loja_cf_sat ='" + SqlText(numero) + @"' 
                                and lni.item_impressao = '" + SqlText(item) + @"'
                                and getdate() between taii.INICIO_VIGENCIA and taii.FIM_VIGENCIA
                                and ccf.UF = taii.uf 
                                order by taii.VERSAO desc
                                ";
            var lista = _manager.SqlQuery(query);
            // As in the note version, later rows overwrite earlier ones, and no rows leave
            // itemNota as passed in.
            foreach (var item1 in lista.DataTable.Select().ToList())
            {
                itemNota.ImpostoMunicipal = item1["ALIQ_MUNICIPAL"].ToDecimal();
                itemNota.ImpostoEstadual = item1["ALIQ_ESTADUAL"].ToDecimal();
                itemNota.ImpostoFederal = item1["ALIQNAC_FEDERAL"].ToDecimal();
            }
            return itemNota;
        }

        /// <summary>
        /// Builds the payment query for a note. The first part lists each installment from
        /// loja_venda_parcelas, reached through loja_venda_pgto by store, terminal and cash entry.
        /// The union all part adds one synthetic row per sale with VALOR_TROCA &gt; 0: parcel '99',
        /// type 'T', description 'Troca'. A sale paid 100 by card plus 30 in trade-in gives two
        /// rows, 100 and 30.
        /// </summary>
        private string GetQueryPagamentos(string nf_numero, string serie_nf)
        {
            string codloja = "";
            // Same session rule as GetImpostos for choosing where the store code comes from.
            if (System.Web.HttpContext.Current.Session == null)
            {
                codloja = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
            }
            else
                codloja = _manager.Config.CodLoja;
            return string.Format(@"
                select x.TICKET, x.CODIGO_FILIAL, x.DATA_VENDA, b.PARCELA, b.TIPO_PGTO, b.VALOR, b.VENCIMENTO, b.NUMERO_TITULO, b.BANCO, b.AGENCIA, b.CONTA_CORRENTE,
                    b.CODIGO_ADMINISTRADORA, b.NUMERO_APROVACAO_CARTAO, b.PARCELAS_CARTAO, b.VALOR_CANCELADO, c.ADMINISTRADORA, d.DESC_TIPO_PGTO
	                    from 
                            LOJA_VENDA x (nolock) join 
                            loja_venda_pgto a (nolock) on x.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = x.TERMINAL and a.CODIGO_FILIAL = x.CODIGO_FILIAL
		                    join loja_venda_parcelas b (nolock) on a.codigo_filial = b.codigo_filial and a.terminal = b.terminal and a.lancamento_caixa = b.lancamento_caixa
		                    left join administradoras_cartao c (nolock) on b.codigo_administradora = c.codigo_administradora
                            left join tipos_pgto d on b.tipo_pgto = d.tipo_pgto
	                    where
	                     a.codigo_filial = '{0}'
		                    and a.numero_fiscal_venda = '{1}'
		                    and a.serie_nf_saida = '{2}'
		            union all
		                select a.TICKET, a.CODIGO_FILIAL, a.DATA_VENDA,
		                    '99' as parcela,
		                    'T' as TIPO_PGTO, a.VALOR_TROCA as VALOR, a.DATA_VENDA as VENCIMENTO, '' as NUMERO_TITULO,'' banco,'' agencia,'' conta_corrente
		                    ,'' CODIGO_ADMINISTRADORA,''NUMERO_APROVACAO_CARTAO,0 PARCELAS_CARTAO,0 VALOR_CANCELADO,'' ADMINISTRADORA,'Troca' DESC_TIPO_PGTO
		                    from LOJA_VENDA a (nolock)
		                join loja_venda_pgto c (nolock) on c.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = c.TERMINAL and a.CODIGO_FILIAL = c.CODIGO_FILIAL
		                    where
	                        c.codigo_filial = '{0}'
		                    and c.numero_fiscal_venda = '{1}'
		                    and c.serie_nf_saida = '{2}'
                            and a.VALOR_TROCA > 0", SqlText(codloja), SqlText(nf_numero), SqlText(serie_nf));
        }

        /// <summary>
        /// When tabelaSat is false, returns the two-argument query unchanged. When it is true, it
        /// returns a variant with the same filters and trade-in row, but with left joins from
        /// LOJA_VENDA to loja_venda_pgto and a nolock hint on tipos_pgto.
        /// </summary>
        private string GetQueryPagamentos(string nf_numero, string serie_nf,bool tabelaSat)
        {
            string codloja = "";
            if (System.Web.HttpContext.Current.Session == null)
            {
                codloja = new Config().GetParametro("PKT_LOJA_VENDA").ValorAtual;
            }
            else
                codloja = _manager.Config.CodLoja;
            // Built before the flag test, so the session lookup for the store code runs in both
            // branches.
            string oldQuery = this.GetQueryPagamentos(nf_numero, serie_nf);
            if (!tabelaSat)
                return oldQuery;
            return string.Format(@"
                select x.TICKET, x.CODIGO_FILIAL, x.DATA_VENDA, b.PARCELA, b.TIPO_PGTO, b.VALOR, b.VENCIMENTO, b.NUMERO_TITULO, b.BANCO, b.AGENCIA, b.CONTA_CORRENTE,
                    b.CODIGO_ADMINISTRADORA, b.NUMERO_APROVACAO_CARTAO, b.PARCELAS_CARTAO, b.VALOR_CANCELADO, c.ADMINISTRADORA, d.DESC_TIPO_PGTO
	                    from 
                            LOJA_VENDA x (nolock) left join 
                             loja_venda_pgto a (nolock) on x.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = x.TERMINAL and a.CODIGO_FILIAL = x.CODIGO_FILIAL
		                    join loja_venda_parcelas b (nolock) on a.codigo_filial = b.codigo_filial and a.terminal = b.terminal and a.lancamento_caixa = b.lancamento_caixa
		                    left join administradoras_cartao c (nolock) on b.codigo_administradora = c.codigo_administradora
                            left join tipos_pgto d (nolock) on b.tipo_pgto = d.tipo_pgto
	                    where
	                     a.codigo_filial = '{0}'
		                    and
		                    (  (a.numero_fiscal_venda = '{1}'
		                      and a.serie_nf_saida = '{2}'))
		                    union all
		                    select a.TICKET, a.CODIGO_FILIAL, a.DATA_VENDA,
		                     '99' as parcela,
		                     'T' as TIPO_PGTO, a.VALOR_TROCA as VALOR, a.DATA_VENDA as VENCIMENTO, '' as NUMERO_TITULO,'' banco,'' agencia,'' conta_corrente
		                     ,'' CODIGO_ADMINISTRADORA,''NUMERO_APROVACAO_CARTAO,0 PARCELAS_CARTAO,0 VALOR_CANCELADO,'' ADMINISTRADORA,'Troca' DESC_TIPO_PGTO
		                     from LOJA_VENDA a (nolock)
		                    left join loja_venda_pgto c   (nolock) on c.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = c.TERMINAL and a.CODIGO_FILIAL = c.CODIGO_FILIAL
		                      where
	                          c.codigo_filial = '{0}' and
		                     ((c.numero_fiscal_venda = '{1}'
		                      and c.serie_nf_saida = '{2}'))
                                and a.VALOR_TROCA > 0
                ", SqlText(codloja), SqlText(nf_numero), SqlText(serie_nf));
        }

        /// <summary>
        /// Payment query for one SAT coupon, linking payments to the coupon through GUID_VENDA_SAT
        /// and ID_LOJA_CF_SAT instead of note number, series and store. Like the note queries, it
        /// adds a 'Troca' row when VALOR_TROCA is above zero.
        /// </summary>
        public string GetQueryPagamentosSAT(string idCFSAT)
        {
            return string.Format(@"
               select x.TICKET, x.CODIGO_FILIAL, x.DATA_VENDA, b.PARCELA, b.TIPO_PGTO, b.VALOR, b.VENCIMENTO, b.NUMERO_TITULO, b.BANCO, b.AGENCIA, b.CONTA_CORRENTE,
                    b.CODIGO_ADMINISTRADORA, b.NUMERO_APROVACAO_CARTAO, b.PARCELAS_CARTAO, b.VALOR_CANCELADO, c.ADMINISTRADORA, d.DESC_TIPO_PGTO
	                    from 
                            LOJA_VENDA x (nolock) left join 
                             loja_venda_pgto a (nolock) on x.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = x.TERMINAL and a.CODIGO_FILIAL = x.CODIGO_FILIAL
		                    join loja_venda_parcelas b (nolock) on a.codigo_filial = b.codigo_filial and a.terminal = b.terminal and a.lancamento_caixa = b.lancamento_caixa
		                    left join administradoras_cartao c (nolock) on b.codigo_administradora = c.codigo_administradora
                            left join tipos_pgto d (nolock) on b.tipo_pgto = d.tipo_pgto
                            join LOJA_CF_SAT e (nolock) on e.GUID_VENDA_SAT = a.GUID_VENDA_SAT and e.ID_LOJA_CF_SAT = '{0}'
		                    union all
		                    select a.TICKET, a.CODIGO_FILIAL, a.DATA_VENDA,
		                     '99' as parcela,
		                     'T' as TIPO_PGTO, a.VALOR_TROCA as VALOR, a.DATA_VENDA as VENCIMENTO, '' as NUMERO_TITULO,'' banco,'' agencia,'' conta_corrente
		                     ,'' CODIGO_ADMINISTRADORA,''NUMERO_APROVACAO_CARTAO,0 PARCELAS_CARTAO,0 VALOR_CANCELADO,'' ADMINISTRADORA,'Troca' DESC_TIPO_PGTO
		                     from LOJA_VENDA a (nolock)
		                     join loja_venda_pgto c (nolock) on c.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA and a.TERMINAL = c.TERMINAL and a.CODIGO_FILIAL = c.CODIGO_FILIAL
		                     join LOJA_CF_SAT d (nolock) on d.GUID_VENDA_SAT = c.GUID_VENDA_SAT and d.ID_LOJA_CF_SAT = '{0}'
		                      where
                                 a.VALOR_TROCA > 0
                ", SqlText(idCFSAT));
        }


        /// <summary>
        /// Resolves the SAT flag, picks the matching query and maps each row to a Pagamento with
        /// Confirmado set to true. The flag is resolved by the same session rule and ".T."
        /// comparison as GetImpostos.
        /// </summary>
        public List<entities.Pagamento> GetPagamentos(string nf_numero, string serie_nf, string idEquipamento = null)
        {
            

            bool lerTabelaSat = true;
            // Only the flag is resolved here; the store code is resolved again inside
            // GetQueryPagamentos.
            if (System.Web.HttpContext.Current.Session == null)
            {
                string tipo = new Config().GetParametro("TabelaSat").ValorAtual;
                lerTabelaSat = tipo.ToUpper().Trim() == ".T." ? true : false;
            }
            else
                lerTabelaSat = _manager.Config.TabelaSat;
            var query = this.GetQueryPagamentos(nf_numero, serie_nf, lerTabelaSat);
            var res = _manager.SqlQuery(query);
            // NUMERO_TITULO feeds the title number, the cheque number and the card code alike, and
            // CMC7 is always empty. Emissao goes through DateTime.Parse on the trimmed DATA_VENDA
            // text, so it depends on the current culture's date format. Vencimento passes
            // DateTime.Today as the argument to ToDateTime.
            var pagamentos = res.DataTable.Select().ToList()
                .Select(item => new entities.Pagamento
                {
                    Venda = new entities.Venda { Ticket = item["TICKET"]?.ToString()?.TrimEnd(), Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd() }, Emissao = DateTime.Parse(item["DATA_VENDA"]?.ToString()?.TrimEnd()) },
                    Parcela = item["PARCELA"]?.ToString()?.TrimEnd(),
                    Tipo = new TipoPagamento { Codigo = item["TIPO_PGTO"]?.ToString()?.TrimEnd(), Nome = item["DESC_TIPO_PGTO"]?.ToString()?.TrimEnd() },
                    Valor = item["VALOR"].ToDecimal(),
                    Vencimento = item["VENCIMENTO"].ToDateTime(DateTime.Today),
                    Titulo = new TituloPagamento { Numero = item["NUMERO_TITULO"]?.ToString()?.TrimEnd() },
                    Cheque = new ChequePagamento { Banco = item["BANCO"]?.ToString()?.TrimEnd(), Agencia = item["AGENCIA"]?.ToString()?.TrimEnd(), ContaCorrente = item["CONTA_CORRENTE"]?.ToString()?.TrimEnd(),CMC7 = string.Empty, Numero = item["NUMERO_TITULO"]?.ToString()?.TrimEnd() },
                    Cartao = new CartaoPagamento { Administradora = new Administradora { Codigo = item["CODIGO_ADMINISTRADORA"]?.ToString()?.TrimEnd(), Nome = item["ADMINISTRADORA"]?.ToString()?.TrimEnd() }, Codigo = item["NUMERO_TITULO"]?.ToString()?.TrimEnd(), Autorizacao = item["NUMERO_APROVACAO_CARTAO"]?.ToString()?.TrimEnd(), NumeroParcelas = item["PARCELAS_CARTAO"].ToInt32() },
                    ValorCancelado = item["VALOR_CANCELADO"].ToDecimal(),
                    Confirmado = true
                }).ToList();

            return pagamentos;
        }
    }
}
