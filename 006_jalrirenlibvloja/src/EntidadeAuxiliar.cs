/*
 * Reads and writes store lookup data, such as payment forms and types, card administrators,
 * customer types, states, sectors, carriers and fiscal items, by building SQL text and running it
 * through one shared Manager. Each read method sends a single query with SqlQuery, walks the rows
 * of the returned DataTable and maps each row to an entity, trimming text columns as it goes. The
 * save methods send UPDATE, DELETE or INSERT text through the same call. Queries about payment
 * forms also read the current sales operation and store codes from the Manager's Config, so that
 * configuration must be loaded before they are called.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class EntidadeAuxiliar : IEntidadeAuxiliar
    {
        #region "Atributos"

        /// <summary>
        /// Every query and command in this class goes through this Manager, and its Config supplies
        /// the sales operation and store codes that the payment-form queries put into their SQL.
        /// </summary>
        private Manager _manager;

        #endregion

        #region "Construtores"

        //Construtor normal
        public EntidadeAuxiliar()
        {
            // A Manager built here belongs to this instance alone.
            _manager = new Manager();
        }

        //Construtor utilizado por facades
        public EntidadeAuxiliar(Manager pManager)
        {
            // Passing in an existing Manager lets several classes share one instance and its
            // configuration.
            _manager = pManager;
        }

        #endregion

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, for example
        /// a'b becomes a''b. A null input gives null back. LIKE wildcards such as % and _ pass
        /// through unchanged.
        /// </summary>
        private static string EscaparSql(string valor)
        {
            return valor?.Replace("'", "''");
        }

        public List<MotivoCancelamento> GetAllMotivoCancelamento()
        {
            // No WHERE or ORDER BY, so every cancellation reason comes back in whatever order the
            // database returns.
            string sql = "SELECT MOTIVO_CANCELAMENTO, DESC_MOTIVO FROM LOJA_MOTIVOS_CANCELAMENTOS";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new MotivoCancelamento
                         {
                             Codigo = item["MOTIVO_CANCELAMENTO"]?.ToString().TrimEnd(),
                             Nome = item["DESC_MOTIVO"]?.ToString().TrimEnd()
                         }).ToList();

            return lista;
        }
        public List<CondicaoPagamento> GetAllCondicaoPagamento()
        {
            // The first half of the UNION keeps the distinct payment forms tied to the configured
            // sales operation that are inside their activation window and have at least one
            // installment row whose payment type is in the listed set. The second half adds the
            // form with code '##' when it is active. UNION also drops duplicates, and the whole
            // result is ordered by form name.
            var sql = "Select Distinct  LO.Cod_forma_pgto,  LF.Forma_Pgto, isnull( lf.NFE, 0 ) as NFE, LF.devolucao, LF.credito " +
            "from loja_operacoes_pgtos  LO " +
            "Join Loja_formas_pgto LF on " +
            "LO.Cod_forma_pgto = LF.Cod_forma_pgto and " +
            "(GetDate() >= Ativar_em or ativar_em is null) and " +
            "(GetDate() <= Desativar_em or desativar_em is null) " +
            "Join loja_formas_parcelas LP on " +
            "LO.Cod_forma_pgto = LP.Cod_forma_pgto " +
            "Where Operacao_venda = '" + this._manager.Config.CodOperacao + "' and LP.Tipo_pgto in " +
            "('A','B','E','C','D','P','F','V','X','J', 'R','T', 'M', '|', 'K', 'I', 'Q', '+') " +
            "Union " +
            "Select LF.Cod_forma_pgto, LF. Forma_Pgto,  isnull( lf.NFE, 0 ) as NFE, LF.devolucao, LF.credito " +
            "  From Loja_formas_pgto LF " +
            "Where Cod_forma_pgto = '##' and " +
            "(GetDate() >= Ativar_em or ativar_em is null) and " +
            "(GetDate() <= Desativar_em or desativar_em is null)  " +
            " order by forma_pgto";

            // Any failure in the query or in the mapping is rethrown as DataAccessLayerException,
            // and only the original message is carried over.
            try
            {
                var lista = (from item in this._manager.SqlQuery(sql).DataTable.Select().ToList()
                             select new CondicaoPagamento
                             {
                                 Codigo = item["cod_forma_pgto"]?.ToString().TrimEnd(),
                                 Nome = item["forma_pgto"]?.ToString().TrimEnd(),
                                 NFe = bool.Parse(item["NFe"]?.ToString().TrimEnd()),
                                 Devolucao = item["DEVOLUCAO"].ToInt32(0),
                                 Credito = item["CREDITO"] == null ? false : item["CREDITO"].ToBoolean()
                             }).ToList();

                return lista;

            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }


        }
        public List<CondicaoPagamento> GetAllCondicaoPagamentoConfig()
        {

            // The first half matches GetAllCondicaoPagamento but also needs the form to be linked
            // to the configured store in filiais_tipos_pgto, and its type list differs: it has '¨'
            // and lacks 'T', 'K' and 'I'. The second half returns every active form, but only when
            // the '##' row of the configured sales operation has Pgtos_em_aberto equal to 1.
            // Otherwise it adds nothing.
            string sql = "Select Distinct  LO.Cod_forma_pgto,  LF. Forma_Pgto, LF.Devolucao, LF.Credito " +
                         "from loja_operacoes_pgtos  LO " +
                         "Join Loja_formas_pgto LF on " +
                         "LO.Cod_forma_pgto = LF.Cod_forma_pgto and " +
                         "(GetDate() >= Ativar_em or ativar_em is null) and " +
                         "(GetDate() <= Desativar_em or desativar_em is null) " +
                         "Join loja_formas_parcelas LP on " +
                         "LO.Cod_forma_pgto = LP.Cod_forma_pgto " +
                         "Join filiais_tipos_pgto ftp on " +
                         "LP.Cod_forma_pgto = ftp.forma_pgto " +
                         "and  ftp.codigo_filial = '" + this._manager.Config.CodLoja + "' " +
                         "Where Operacao_venda = '" + this._manager.Config.CodOperacao + "' and LP.Tipo_pgto in " +
                         "('A','B','E','C','D','P','F','V','X','J', 'R', 'M', '|', '¨', 'Q', '+') " +
                         "Union " +
                         "Select LF.Cod_forma_pgto, LF. Forma_Pgto, LF.Devolucao, LF.Credito " +
                         "From Loja_formas_pgto LF " +
                         "Where " +
                         "(GetDate() >= Ativar_em or ativar_em is null) and " +
                         "(GetDate() <= Desativar_em or desativar_em is null) and " +
                         "(Select Pgtos_em_aberto From Loja_operacoes_venda Where Cod_forma_pgto = '##' and Operacao_venda = '" + this._manager.Config.CodOperacao + "') = 1 " +
                         "order by forma_pgto";

            // This method has no try/catch, so database or mapping errors reach the caller as they
            // are raised.
            var lista = (from item in this._manager.SqlQuery(sql).DataTable.Select().ToList()
                         select new CondicaoPagamento
                         {
                             Codigo = item["cod_forma_pgto"]?.ToString().TrimEnd(),
                             Nome = item["forma_pgto"]?.ToString().TrimEnd(),
                             Devolucao = item["Devolucao"].ToInt32(0),
                             Credito = item["Credito"].ToBoolean()
                         }).ToList();

            return lista;
        }
        public List<TipoPagamento> GetAllTipoPagamento()
        {
            // Only listed, non-inactive payment types are returned, ordered by description.
            var sql = "SELECT * FROM TIPOS_PGTO " +
                      "WHERE TIPO_PGTO IN ('A','B','E','P','C','D','F','V','X','J','R','T', 'M', 'W', '|', '¨', 'Q', 'K', 'I', '+') " +
                      "AND INATIVO = 0 " +
                      "ORDER BY DESC_TIPO_PGTO";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new TipoPagamento
                         {
                             Codigo = item["TIPO_PGTO"].ToString().Trim(),
                             Nome = item["DESC_TIPO_PGTO"].ToString().Trim(),
                             Ativo = !Convert.ToBoolean(item["INATIVO"].ToString()),
                             AVista = Convert.ToBoolean(item["TIPO_A_VISTA"].ToString()),
                             Devolucao = item["DEVOLUCAO"].ToInt32(0),
                             Credito = item["CREDITO"] == null ? false : item["CREDITO"].ToBoolean()
                         }).ToList();

            return lista;
        }
        public int GetConfiguraçãoTamanho()
        {
            // MAX gives a single row, and its value is null when the table is empty.
            var sql = "select max(TAMANHOS_DIGITADOS) as TAMANHOS_DIGITADOS  from PRODUTOS_TAMANHOS";

            var ds = this._manager.SqlQuery(sql);

            // The result starts at 0 and is set from each returned row in turn, so the last row
            // wins. The aggregate above yields one row.
            int result = 0;
            foreach (DataRow row in ds.DataTable.Select().ToList())
                result = row["TAMANHOS_DIGITADOS"].ToInt32(0);

            return result;
        }
        public void SaveTipoPagamento(List<TipoPagamento> tiposPagamento)
        {
           
            // Each item gets its own UPDATE and its own database call, with no transaction around
            // them. If one call fails, the updates already sent stay applied, and an empty list
            // sends nothing.
            foreach (var item in tiposPagamento)
            {
                // Devolucao and Credito are formatted as text, so a bool goes into the SQL as
                // 'True' or 'False'. Only the code is passed through EscaparSql.
                var sql = string.Format(@"UPDATE loja_formas_pgto SET devolucao = '{0}', credito = '{1}' WHERE cod_forma_pgto = '{2}'", item.Devolucao, item.Credito, EscaparSql(item.Codigo));

                this._manager.SqlQuery(sql);
            }
        }
        public void SaveFormaPagamento(List<CondicaoPagamento> tiposPagamento)
        {

            foreach (var item in tiposPagamento)
            {
                // Same pattern as SaveTipoPagamento, one UPDATE per item matched by code, with
                // Credito written as the text 'True' or 'False'.
                var sql = string.Format(@"UPDATE tipos_pgto SET devolucao = '{0}', credito = '{1}' WHERE tipo_pgto = '{2}'", item.Devolucao, item.Credito, EscaparSql(item.Codigo));

                this._manager.SqlQuery(sql);
            }
        }
        public List<Administradora> GetAllAdministradora()
        {
            // All active administrators, ordered by name. Tipo_Cartao goes to Credito as an
            // integer.
            var sql = "Select Codigo_administradora, Administradora, Tipo_Cartao, Cartao_Pre_Parcelas from Administradoras_Cartao Where Inativo = '0' order by Administradora";

            var lista = (from item in this._manager.SqlQuery(sql).DataTable.Select().ToList()
                         select new Administradora
                         {
                             Codigo = item["Codigo_Administradora"]?.ToString().TrimEnd(),
                             Nome = item["Administradora"]?.ToString().TrimEnd(),
                             Credito = item["Tipo_Cartao"].ToInt32(0),
                             Limite_Parcelas = item["Cartao_Pre_Parcelas"].ToInt32(0),
                             UrlImg = "",
                             IndicaCarteiraDigital = false
                         }).ToList();

            return lista;
        }
        /// <summary>
        /// Narrows the active administrators by network, card kind, installment support and
        /// administrator code. rede and lxcodadministradora are trimmed before use, so a null for
        /// either throws before any query runs.
        /// </summary>
        public List<Administradora> GetAllAdministradora(string rede, int parcelas, string lxcodadministradora, string tipoPagamento)
        {
            // rede is matched as a substring with LIKE '%...%'. tipoPagamento "D" selects
            // Tipo_Cartao 1 and any other value selects 0. parcelas equal to 1 requires
            // ACEITA_PARCELAMENTO = 0, and any other count, 0 included, requires 1. For example,
            // parcelas 3 with tipoPagamento "C" gives Tipo_Cartao '0' and ACEITA_PARCELAMENTO = 1.
            var sql = @"Select Codigo_administradora, Administradora, Tipo_Cartao, Cartao_Pre_Parcelas from Administradoras_Cartao  (nolock)
                             Where Inativo = '0' and  COD_REDE_CONTROLADORA like '%" + EscaparSql(rede.Trim()) + "%' and Tipo_Cartao = '" + (tipoPagamento == "D" ? "1" : "0") + @"' and 
         ACEITA_PARCELAMENTO = " + (parcelas == 1 ? "0" : "1") + " and LX_COD_ADMINISTRADORA  =  '" + EscaparSql(lxcodadministradora.Trim()) + "' order by Administradora";

            var lista = (from item in this._manager.SqlQuery(sql).DataTable.Select().ToList()
                         select new Administradora
                         {
                             Codigo = item["Codigo_Administradora"]?.ToString().TrimEnd(),
                             Nome = item["Administradora"]?.ToString().TrimEnd(),
                             Credito = item["Tipo_Cartao"].ToInt32(0),
                             Limite_Parcelas = item["Cartao_Pre_Parcelas"].ToInt32(0),
                         }).ToList();

            return lista;
        }
        public List<Administradora> GetAllAdministradora(bool indicaDebito)
        {
            // indicaDebito true puts the char '1' into the literal and false puts '0', and the
            // query keeps only active administrators of that card kind.
            var sql = "Select Codigo_administradora, Administradora, Tipo_Cartao from Administradoras_Cartao Where Inativo = '0' and Tipo_cartao = '" + (indicaDebito ? '1' : '0') + "' order by Administradora";

            var lista = (from item in this._manager.SqlQuery(sql).DataTable.Select().ToList()
                         select new Administradora
                         {
                             Codigo = item["Codigo_Administradora"]?.ToString().TrimEnd(),
                             Nome = item["Administradora"]?.ToString().TrimEnd(),
                             Credito = item["Tipo_Cartao"].ToInt32(0),
                         }).ToList();

            return lista;
        }
        public List<TipoCliente> GetAllTipoCliente()
        {
            // Customer types only have a name column, so Nome is the only property set.
            var sql = "SELECT TIPO_VAREJO FROM CLIENTE_VAR_TIPOS ORDER BY TIPO_VAREJO";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new TipoCliente
                         {
                             Nome = item["TIPO_VAREJO"]?.ToString().TrimEnd()
                         }).ToList();

            return lista;
        }
        public List<Estado> GetAllEstado()
        {
            // The table supplies only the UF code, so Sigla and Nome both get the same trimmed
            // value.
            var sql = "Select UF From Unidades_federacao order by UF";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new Estado
                         {
                             Sigla = item["UF"]?.ToString().TrimEnd(),
                             Nome = item["UF"]?.ToString().TrimEnd()
                         }).ToList();

            return lista;
        }
        public List<Setor> GetAllSetor()
        {
            // DISTINCT collapses repeated LOCAL and NOME_SETOR pairs from the inventory
            // configuration into one sector each.
            var sql = @"SELECT distinct LOCAL, NOME_SETOR  FROM INVENTARIO_CONFIGURACAO";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new Setor
                         {
                             Nome = item["NOME_SETOR"]?.ToString().TrimEnd(),
                             Codigo = item["LOCAL"]?.ToString().TrimEnd()
                         }).ToList();

            return lista;
        }
        public List<Transportadora> GetAllTransportadora()
        {
            // NUMERO is selected as an empty literal, so Linha2 of every address comes back empty.
            // Rows with a null or empty carrier name are left out by the isnull test.
            var sql = "select " +
                                "CODIGO_TRANSP,\r\n" +
                                "TRANSPORTADORA,\r\n" +
                                "RAZAO_SOCIAL,\r\n" +
                                "CGC,\r\n" +
                                "INSCRICAO,\r\n" +
                                "EMAIL,\r\n" +
                                "DDD,\r\n" +
                                "TELEFONE,\r\n" +
                                "CEP,\r\n" +
                                "ENDERECO,\r\n" +
                                "'' as NUMERO,\r\n" +
                                "COMPLEMENTO,\r\n" +
                                "BAIRRO,\r\n" +
                                "CIDADE,\r\n" +
                                "UF" +
                             " from TRANSPORTADORAS where isnull(transportadora, '') <> '' ";

            var ds = this._manager.SqlQuery(sql);

            var lista = (from item in ds.DataTable.Select().ToList()
                         select new Transportadora
                         {
                             // Values here are not trimmed, so any padding stored in the columns
                             // is kept.
                             CNPJ = item["CGC"].ToString(),
                             Codigo = item["CODIGO_TRANSP"].ToString(),
                             Email = item["EMAIL"].ToString(),
                             Endereco = new Endereco
                             {
                                 Linha1 = item["ENDERECO"].ToString(),
                                 Linha2 = item["NUMERO"].ToString(),
                                 Linha3 = item["COMPLEMENTO"].ToString()
                             },
                             IE = item["INSCRICAO"].ToString(),
                             Nome = item["TRANSPORTADORA"].ToString(),
                             NomeCompleto = item["RAZAO_SOCIAL"].ToString(),
                             Telefone = new Telefone
                             {
                                 Numero = item["TELEFONE"].ToString(),
                                 DDD = item["DDD"].ToString()
                             }
                         }).ToList();

            return lista;
        }
        public Transportadora GetTransportadora(string nome)
        {
            // Same column list as GetAllTransportadora, but filtered by an exact match on the
            // carrier name, with the name passed through EscaparSql.
            var sql = string.Format(@"select " +
                                                    "CODIGO_TRANSP,\r\n" +
                                                    "TRANSPORTADORA,\r\n" +
                                                    "RAZAO_SOCIAL,\r\n" +
                                                    "CGC,\r\n" +
                                                    "INSCRICAO,\r\n" +
                                                    "EMAIL,\r\n" +
                                                    "DDD,\r\n" +
                                                    "TELEFONE,\r\n" +
                                                    "CEP,\r\n" +
                                                    "ENDERECO,\r\n" +
                                                    "'' as NUMERO,\r\n" +
                                                    "COMPLEMENTO,\r\n" +
                                                    "BAIRRO,\r\n" +
                                                    "CIDADE,\r\n" +
                                                    "UF" +
                                                " from TRANSPORTADORAS where TRANSPORTADORA = '{0}'", EscaparSql(nome));

            var ds = this._manager.SqlQuery(sql);

            // FirstOrDefault gives null when no carrier has that name. If several match, the first
            // row returned wins, and with no ORDER BY that order is up to the database.
            var row = (from item in ds.DataTable.Select().ToList()
                       select new Transportadora
                       {
                           CNPJ = item["CGC"].ToString(),
                           Codigo = item["CODIGO_TRANSP"].ToString(),
                           Email = item["EMAIL"].ToString(),
                           Endereco = new Endereco
                           {
                               Linha1 = item["ENDERECO"].ToString(),
                               Linha2 = item["NUMERO"].ToString(),
                               Linha3 = item["COMPLEMENTO"].ToString()
                           },
                           IE = item["INSCRICAO"].ToString(),
                           Nome = item["TRANSPORTADORA"].ToString(),
                           NomeCompleto = item["RAZAO_SOCIAL"].ToString(),
                           Telefone = new Telefone
                           {
                               Numero = item["TELEFONE"].ToString(),
                               DDD = item["DDD"].ToString()
                           }
                       }).ToList().FirstOrDefault();
            return row;
        }
        public double GetPaymentOperationDiscount(string codForma, string tipoPgto, string operacao)
        {
            // The IF runs the DESCONTO select only when a row exists for that payment form,
            // payment type and sales operation. The ELSE branch is commented out inside the SQL,
            // so no fallback query runs. All three arguments pass through EscaparSql.
            string sql = string.Format(
                   @"
                                            if((SELECT COUNT(0) FROM LOJA_OPERACOES_TIPOS_PGTOS WHERE COD_FORMA_PGTO = '{0}' AND COD_TIPO_PGTO = '{1}' AND OPERACAO_VENDA = '{2}') > 0)
                                            begin
	                                            SELECT DESCONTO FROM LOJA_OPERACOES_TIPOS_PGTOS WHERE COD_FORMA_PGTO = '{0}' AND COD_TIPO_PGTO = '{1}' AND OPERACAO_VENDA = '{2}'
                                            end
                                            --else
                                            --begin
	                                            --SELECT DESCONTO_PGTO as DESCONTO FROM LOJA_OPERACOES_PGTOS WHERE COD_FORMA_PGTO = '{0}' AND OPERACAO_VENDA = '{2}'
                                            --end"
                       , EscaparSql(codForma), EscaparSql(tipoPgto), EscaparSql(operacao));

            // The discount starts at 0.0 and only a returned row changes it. If several rows
            // match, the last one read is returned.
            double result = 0.0;
            var ds = this._manager.SqlQuery(sql);
            foreach (DataRow row in ds.DataTable.Select().ToList())
                result = row["Desconto"].ToDouble(0);

            return result;
        }
        public ItemFiscal GetItemFiscal(string codigo)
        {
            // Looks up one fiscal item by code, with SELECT * so every column used below must
            // exist in the table.
            var sql = string.Format("SELECT * from CADASTRO_ITEM_FISCAL WHERE CODIGO_ITEM = '{0}'", EscaparSql(codigo));

            var ds = this._manager.SqlQuery(sql);

            // Returns null when no item has that code. Text fields are trimmed, except
            // RateioFilial, which keeps its padding.
            return (from item in ds.DataTable.Select().ToList()
                    select new ItemFiscal
                    {
                        Codigo = item["CODIGO_ITEM"].ToString().Trim(),
                        Descricao = item["ITEM_DESCRICAO"].ToString().Trim(),
                        Unidade = item["UNIDADE"].ToString().Trim(),
                        ItemGrupoFiscal = item["ITEM_FISCAL_GRUPO"].ToString().Trim(),
                        ClassificacaoFiscal = item["CLASSIF_FISCAL"].ToString().Trim(),
                        PrecoUnitario = item["PRECO_UNITARIO"].ToDouble(0),
                        ContaContabil = item["CONTA_CONTABIL"].ToString().Trim(),
                        IndicadorCFOP = item["INDICADOR_CFOP"].ToInt32(0),
                        RateioCentroCusto = item["RATEIO_CENTRO_CUSTO"].ToString().Trim(),
                        RateioFilial = item["RATEIO_FILIAL"].ToString(),
                        ComissaoItem = item["COMISSAO_ITEM"].ToDouble(0),
                        ComissaoItemGerente = item["COMISSAO_ITEM_GERENTE"].ToDouble(0),
                        ExcecaoGrupo = item["ID_EXCECAO_GRUPO"].ToInt32(0),
                        TributoOrigem = item["TRIBUT_ORIGEM"].ToString().Trim()
                    }).ToList().FirstOrDefault();
        }
        public ConsumivelSefaz GetConsumivelDados(string produto)
        {
            // TRIBUT_ICMS and PESO are selected as null literals, so they always come back as
            // DBNull.
            string sql = string.Format(
            @"select null as TRIBUT_ICMS, CLASSIF_FISCAL, UNIDADE, null as PESO, INDICADOR_CFOP from CADASTRO_ITEM_FISCAL where CODIGO_ITEM = '{0}'", EscaparSql(produto));

            TableControl tableControl = this._manager.SqlQuery(sql);

            return (from item in tableControl.DataTable.Select().ToList()
                    select new ConsumivelSefaz
                    {
                        // DBNull turns into an empty string here, so TributIcms and Peso are
                        // always empty. CFOP holds INDICADOR_CFOP as text.
                        TributIcms = item["TRIBUT_ICMS"].ToString().TrimEnd(),
                        ClassificacaoFiscal = item["CLASSIF_FISCAL"]?.ToString().TrimEnd(),
                        Unidade = item["UNIDADE"]?.ToString().TrimEnd(),
                        Peso = item["PESO"]?.ToString().TrimEnd(),
                        CFOP = item["INDICADOR_CFOP"]?.ToString().TrimEnd()
                    }).ToList().FirstOrDefault();
        }


        #region "Operadora de Cartao"

        public List<OperadoraCartao> GetAllOperadoraCartao()
        {

            // Reads every row of ADMINISTRADORAS_CARTAO with no filter or ordering.
            var sql = string.Format(@"select *  from ADMINISTRADORAS_CARTAO ");

            var ds = this._manager.SqlQuery(sql);

            return (from item in ds.DataTable.Select().ToList()
                    select new OperadoraCartao
                    {
                        // The mapping expects the columns Id, CodigoOperadora, CodigoRede,
                        // CodigoBandeira and CriadoEm alongside Tipo_Cartao and
                        // ACEITA_PARCELAMENTO, and converts Id to a Guid and CriadoEm to a
                        // DateTime.
                        Id = item["Id"].ToGuid(),
                        CodigoOperadora = item["CodigoOperadora"]?.ToString().TrimEnd(),
                        CodigoRede = item["CodigoRede"]?.ToString().TrimEnd(),
                        CodigoBandeira = item["CodigoBandeira"]?.ToString().TrimEnd(),
                        TipoCartao = item["Tipo_Cartao"].ToInt32(0),
                        AceitaParcelamento = item["ACEITA_PARCELAMENTO"].ToBoolean(),
                        CriadoEm = item["CriadoEm"].ToDateTime()
                    }).ToList();
        }

        public void SaveOperadoraCartao(List<OperadoraCartao> operadora)
        {
            // All INSERT statements are gathered into one text first, so the whole save goes to
            // the database in a single call.
            var values = new StringBuilder();
            foreach (var item in operadora)
            {
                // CriadoEm is written from DateTime.Now at save time, not from the item's own
                // value. AceitaParcelamento is written as 'True' or 'False' text, and only the
                // three code strings pass through EscaparSql.
                values.AppendLine(

                     string.Format(@"INSERT INTO  Administradoras(ID,CodigoOperadora,CodigoRede,CodigoBandeira,TipoCartao,AceitaParcelamento,CriadoEm) 
                                        VALUES ('{0}', '{1}','{2}','{3}','{4}','{5}','{6}')", item.Id,
                                        EscaparSql(item.CodigoOperadora),
                                        EscaparSql(item.CodigoRede),
                                        EscaparSql(item.CodigoBandeira),
                                        item.TipoCartao, item.AceitaParcelamento,
                                        DateTime.Now.ToSqlString())
                                        );
            }

            // The batch opens a transaction, deletes every row of ADMINISTRADORAS_CARTAO, runs the
            // gathered inserts and commits. An empty list still sends the DELETE, with no inserts
            // after it.
            var sql = string.Format(@"
                    BEGIN TRAN
                        DELETE FROM ADMINISTRADORAS_CARTAO
						"+ values.ToString() + @"       
                    COMMIT
                    ");

            this._manager.SqlQuery(sql);
        }
        #endregion
    }
}
