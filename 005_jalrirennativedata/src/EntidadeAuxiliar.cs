/*
 * Reads and writes auxiliary registers (card brands, payment terms and types, states, reasons,
 * sectors, carriers, card operators and product fiscal data) for the native database through one
 * shared Manager. Each read sends SQL to `_manager.SqlQuery` and maps the rows of the returned
 * DataTable to entity lists, mostly trimming trailing spaces from text columns. Queries reused in
 * several places (payment terms, card brands, carriers) are kept as private string properties.
 * Callers wrap them in `select * from (...) as sub` to add their own filter and order, and a
 * matching private Convert method does the mapping. Writes build UPDATE or INSERT statements with
 * DataQuery and run them one row at a time through `_manager.SqlExecute`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    /// <summary>
    /// Cadastros auxiliares (administradoras, condições e tipos de pagamento, estados, motivos,
    /// setores, transportadoras) lidos das tabelas e visões da base nativa.
    /// </summary>
    public class EntidadeAuxiliar : IEntidadeAuxiliar
    {
        #region "Atributos"

        /// <summary>
        /// Every query and command in this class goes through this Manager, including
        /// `Config.CodOperacao`, which filters payment terms.
        /// </summary>
        private Manager _manager;

        #endregion

        #region "Construtores"

        /// <summary>
        /// Creates a Manager of its own, so calls made through this instance do not share the
        /// caller's Manager.
        /// </summary>
        public EntidadeAuxiliar()
        {
            _manager = new Manager();
        }

        /// <summary>
        /// Uses the caller's Manager, which lets this class work on the same connection and
        /// configuration the caller already holds.
        /// </summary>
        public EntidadeAuxiliar(Manager pManager)
        {
            _manager = pManager;
        }

        #endregion

        /// <summary>
        /// Returns every cancellation reason, in the order the database gives them, since the query
        /// has no ORDER BY.
        /// </summary>
        public List<MotivoCancelamento> GetAllMotivoCancelamento()
        {
            string sql = "select MOTIVO_CANCELAMENTO, DESC_MOTIVO from LOJA_MOTIVOS_CANCELAMENTOS";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new MotivoCancelamento
                    {
                        Codigo = item["MOTIVO_CANCELAMENTO"]?.ToString().TrimEnd(),
                        Nome = item["DESC_MOTIVO"]?.ToString().TrimEnd()
                    }).ToList();
        }

        private string QueryCondicaoPagamento
        {
            get
            {
                return @"select
                        [Codigo] = a1.code,
                        [Nome] = a1.name,
                        [NFe] = isnull(a.IsPreSale, 0)
                    from [PaymentTerm] a (nolock)
                        join [Object] a1 (nolock) on a1.ID = a.ID
                        join [COperacaoVendaCondicaoPagamentoPermitida] b (nolock) on b.[CondicaoPagamento.ID] = a.ID
                    where b.[OperacaoVenda.Codigo] = @codigoOperacao
                    union
                    select
                        [Codigo] = a1.code,
                        [Nome] = a1.name,
                        [NFe] = isnull(a.IsPreSale, 0)
                    from [PaymentTerm] a (nolock)
                        join [Object] a1 (nolock) on a1.ID = a.ID
                    where a1.code = '##'";
            }
        }

        /// <summary>
        /// Maps rows shaped like QueryCondicaoPagamento (Codigo, Nome, NFe) to CondicaoPagamento.
        /// </summary>
        private List<CondicaoPagamento> ConvertCondicaoPagamento(TableControl source)
        {
            return (from item in source.DataTable.Select().ToList()
                    select new CondicaoPagamento
                    {
                        Codigo = item["Codigo"]?.ToString().TrimEnd(),
                        Nome = item["Nome"]?.ToString().TrimEnd(),
                        NFe = item["NFe"].ToBoolean()
                    }).ToList();
        }

        /// <summary>
        /// Any failure is rethrown as DataAccessLayerException carrying only the original message,
        /// so the stack trace of the original exception is lost.
        /// </summary>
        public List<CondicaoPagamento> GetAllCondicaoPagamento()
        {
            try
            {
                // ORDER BY is not allowed inside a derived table, so the UNION is wrapped as a
                // subquery and sorted by name outside it.
                var sql = $"select * from ({QueryCondicaoPagamento}) as sub order by [Nome]";
                return ConvertCondicaoPagamento(_manager.SqlQuery(sql, new PairColumnValue("@codigoOperacao", _manager.Config.CodOperacao)));
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Runs the same query as GetAllCondicaoPagamento, but lets exceptions pass through
        /// unwrapped.
        /// </summary>
        public List<CondicaoPagamento> GetAllCondicaoPagamentoConfig()
        {
            var sql = $"select * from ({QueryCondicaoPagamento}) as sub order by [Nome]";
            return ConvertCondicaoPagamento(_manager.SqlQuery(sql, new PairColumnValue("@codigoOperacao", _manager.Config.CodOperacao)));
        }

        /// <summary>
        /// Only active payment types (INATIVO = 0) are read, so Ativo is true on every returned
        /// item.
        /// </summary>
        public List<TipoPagamento> GetAllTipoPagamento()
        {
            var sql = "select * from tipos_pgto where INATIVO = 0 order by DESC_TIPO_PGTO";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new TipoPagamento
                    {
                        // These columns use Trim, not TrimEnd, so leading spaces are removed as
                        // well.
                        Codigo = item["TIPO_PGTO"].ToString().Trim(),
                        Nome = item["DESC_TIPO_PGTO"].ToString().Trim(),
                        Ativo = !item["INATIVO"].ToBoolean(),
                        AVista = item["TIPO_A_VISTA"].ToBoolean(),
                        Devolucao = item["DEVOLUCAO"].ToInt32(0),
                        Credito = item["CREDITO"].ToBoolean()
                    }).ToList();
        }

        /// <summary>
        /// The MAX aggregate returns a single row even when PRODUTOS_TAMANHOS is empty, so the loop
        /// runs once and `result` takes that row's value.
        /// </summary>
        public int GetConfiguraçãoTamanho()
        {
            var sql = "select max(TAMANHOS_DIGITADOS) as TAMANHOS_DIGITADOS from PRODUTOS_TAMANHOS";

            int result = 0;
            foreach (DataRow row in _manager.SqlQuery(sql).DataTable.Select().ToList())
                result = row["TAMANHOS_DIGITADOS"].ToInt32(0);

            return result;
        }

        /// <summary>
        /// Updates only DEVOLUCAO and CREDITO for each payment type, matched by TIPO_PGTO. Codes
        /// with no row in the table change nothing, and an empty list runs no command.
        /// </summary>
        public void SaveTipoPagamento(List<TipoPagamento> tiposPagamento)
        {
            foreach (var item in tiposPagamento)
            {
                var dq = new DataQuery("tipos_pgto");
                dq.AddColumnItem(new PairColumnValue("DEVOLUCAO", item.Devolucao));
                dq.AddColumnItem(new PairColumnValue("CREDITO", item.Credito));
                dq.AddWhereItem(new PairColumnValue("TIPO_PGTO", item.Codigo), Conditional.Equal, Logical.And);
                _manager.SqlExecute(dq.UpdateString());
            }
        }

        /// <summary>
        /// Writes the Devolucao and Credito of each CondicaoPagamento into tipos_pgto, matching its
        /// Codigo against TIPO_PGTO, one UPDATE per item.
        /// </summary>
        public void SaveFormaPagamento(List<CondicaoPagamento> tiposPagamento)
        {
            foreach (var item in tiposPagamento)
            {
                var dq = new DataQuery("tipos_pgto");
                dq.AddColumnItem(new PairColumnValue("DEVOLUCAO", item.Devolucao));
                dq.AddColumnItem(new PairColumnValue("CREDITO", item.Credito));
                dq.AddWhereItem(new PairColumnValue("TIPO_PGTO", item.Codigo), Conditional.Equal, Logical.And);
                _manager.SqlExecute(dq.UpdateString());
            }
        }

        /// <summary>
        /// Reads active card brands only, with the columns ConvertAdministradora and the filtered
        /// GetAllAdministradora overload rely on.
        /// </summary>
        private string QueryAdministradora
        {
            get
            {
                return @"select [ID], [Codigo], [Nome], [IndicaDebito], [QuantidadeMaximaParcelas], [AceitaParcelamento], [Rede.Codigo]
                    from [CBandeiraCartao] (nolock)
                    where [Ativo] = 1";
            }
        }

        /// <summary>
        /// Credito is filled from the IndicaDebito column. UrlImg, IndicaCarteiraDigital and
        /// IndicaAtiva are fixed values and are not read from the row.
        /// </summary>
        private List<Administradora> ConvertAdministradora(TableControl source)
        {
            return (from item in source.DataTable.Select().ToList()
                    select new Administradora
                    {
                        ID = item["ID"].ToGuid(),
                        Codigo = item["Codigo"]?.ToString().TrimEnd(),
                        Nome = item["Nome"]?.ToString().TrimEnd(),
                        Credito = item["IndicaDebito"].ToInt32(0),
                        Limite_Parcelas = item["QuantidadeMaximaParcelas"].ToInt32(0),
                        UrlImg = "",
                        IndicaCarteiraDigital = false,
                        IndicaAtiva = true
                    }).ToList();
        }

        /// <summary>
        /// Returns every active card brand, sorted by name.
        /// </summary>
        public List<Administradora> GetAllAdministradora()
        {
            var sql = $"select * from ({QueryAdministradora}) as sub order by [Nome]";
            return ConvertAdministradora(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// All four filters must match. The network is matched as a substring, while the brand code
        /// and the two flags must be equal.
        /// </summary>
        public List<Administradora> GetAllAdministradora(string rede, int parcelas, string nomebandeira, string tipopagamento)
        {
            var sql = $@"select * from ({QueryAdministradora}) as sub
                where [Rede.Codigo] like @rede
                    and [IndicaDebito] = @indicaDebito
                    and [AceitaParcelamento] = @aceitaParcelamento
                    and [Codigo] = @codigo
                order by [Nome]";

            // For example, rede "ABC", parcelas 3 and tipopagamento "C" give @rede "%ABC%",
            // @indicaDebito 0 and @aceitaParcelamento 1. With parcelas 1 only brands that do not
            // accept installments match, and only "D" selects debit brands. A null rede becomes
            // "%%", which matches any non-null network.
            return ConvertAdministradora(_manager.SqlQuery(sql,
                new PairColumnValue("@rede", "%" + rede?.Trim() + "%"),
                new PairColumnValue("@indicaDebito", tipopagamento == "D" ? 1 : 0),
                new PairColumnValue("@aceitaParcelamento", parcelas == 1 ? 0 : 1),
                new PairColumnValue("@codigo", nomebandeira?.Trim())));
        }

        /// <summary>
        /// Filters the active brands on the debit flag alone, stored as 1 for true and 0 for false.
        /// </summary>
        public List<Administradora> GetAllAdministradora(bool indicaDebito)
        {
            var sql = $"select * from ({QueryAdministradora}) as sub where [IndicaDebito] = @indicaDebito order by [Nome]";
            return ConvertAdministradora(_manager.SqlQuery(sql, new PairColumnValue("@indicaDebito", indicaDebito ? 1 : 0)));
        }

        /// <summary>
        /// Only the name is loaded, sorted by name.
        /// </summary>
        public List<TipoCliente> GetAllTipoCliente()
        {
            var sql = "select [Nome] from [CTipoCliente] (nolock) order by [Nome]";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new TipoCliente
                    {
                        Nome = item["Nome"]?.ToString().TrimEnd()
                    }).ToList();
        }

        /// <summary>
        /// Returns the states sorted by their abbreviation, not by name.
        /// </summary>
        public List<Estado> GetAllEstado()
        {
            var sql = "select [Sigla], [Nome] from [CEstado] (nolock) order by [Sigla]";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new Estado
                    {
                        Sigla = item["Sigla"]?.ToString().TrimEnd(),
                        Nome = item["Nome"]?.ToString().TrimEnd()
                    }).ToList();
        }

        /// <summary>
        /// Builds sectors from the distinct LocalName and DepartmentName pairs found in inventory.
        /// </summary>
        public List<Setor> GetAllSetor()
        {
            // One LocalName with two department names gives two Setor items that share the same
            // Codigo.
            var sql = "select distinct LocalName, DepartmentName from inventory where LocalName is not null";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new Setor
                    {
                        Codigo = item["LocalName"]?.ToString().TrimEnd(),
                        Nome = item["DepartmentName"]?.ToString().TrimEnd()
                    }).ToList();
        }

        /// <summary>
        /// The LEFT JOIN keeps carriers that have no ship-to address, and their Linha columns come
        /// back as DBNull.
        /// </summary>
        private string QueryTransportadora
        {
            get
            {
                return @"select
                        [ID] = b.ID,
                        [Codigo] = b1.Code,
                        [Nome] = b1.Name,
                        [NomeCompleto] = b.FullName,
                        [CNPJ] = b.FederalIdentity,
                        [IE] = b.RegionalIdentity,
                        [Linha1] = ad.Line1,
                        [Linha2] = ad.Line2,
                        [Linha3] = ad.Line3
                    from [CTransportadora] a (nolock)
                        join [BusinessPartner] b (nolock) on b.ID = a.[Empresa.ID]
                        join [Object] b1 (nolock) on b1.ID = b.ID
                        left join [Address] ad (nolock) on b.ShipToID = ad.ID";
            }
        }

        /// <summary>
        /// The address lines are not trimmed, unlike the other text fields. DBNull.ToString gives
        /// an empty string, so a missing address yields empty lines, not null.
        /// </summary>
        private List<Transportadora> ConvertTransportadora(TableControl source)
        {
            return (from item in source.DataTable.Select().ToList()
                    select new Transportadora
                    {
                        ID = item["ID"].ToGuid(),
                        Codigo = item["Codigo"]?.ToString().TrimEnd(),
                        Nome = item["Nome"]?.ToString().TrimEnd(),
                        NomeCompleto = item["NomeCompleto"]?.ToString().TrimEnd(),
                        CNPJ = item["CNPJ"]?.ToString().TrimEnd(),
                        IE = item["IE"]?.ToString().TrimEnd(),
                        Endereco = new Endereco
                        {
                            Linha1 = item["Linha1"]?.ToString(),
                            Linha2 = item["Linha2"]?.ToString(),
                            Linha3 = item["Linha3"]?.ToString()
                        }
                    }).ToList();
        }

        /// <summary>
        /// Leaves out carriers whose name is null or empty.
        /// </summary>
        public List<Transportadora> GetAllTransportadora()
        {
            var sql = $"select * from ({QueryTransportadora}) as sub where isnull([Nome], '') <> ''";
            return ConvertTransportadora(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Matches the exact name and returns the first carrier found, or null when none matches.
        /// </summary>
        public Transportadora GetTransportadora(string nome)
        {
            var sql = $"select * from ({QueryTransportadora}) as sub where [Nome] = @nome";
            return ConvertTransportadora(_manager.SqlQuery(sql, new PairColumnValue("@nome", nome))).FirstOrDefault();
        }

        /// <summary>
        /// Reads the discount percentage set for the payment term within the sale operation.
        /// </summary>
        public double GetPaymentOperationDiscount(string codForma, string tipoPgto, string operacao)
        {
            var sql = @"select [PercentualDesconto]
                    from [COperacaoVendaCondicaoPagamentoPermitida] (nolock)
                    where [CondicaoPagamento.Codigo] = @codForma
                        and [OperacaoVenda.Codigo] = @operacao";

            // Stays 0.0 when no row matches. If several rows match, the value from the last row
            // read is returned.
            double result = 0.0;
            var ds = _manager.SqlQuery(sql,
                new PairColumnValue("@codForma", codForma),
                new PairColumnValue("@operacao", operacao));
            foreach (DataRow row in ds.DataTable.Select().ToList())
                result = row["PercentualDesconto"].ToDouble(0);

            return result;
        }

        /// <summary>
        /// Looks up the product by code and returns null when it does not exist. NCM
        /// (Fisco.NCM.Codigo) becomes ClassificacaoFiscal.
        /// </summary>
        public ItemFiscal GetItemFiscal(string codigo)
        {
            var sql = @"select [Codigo], [Nome], [Unidade], [Fisco.NCM.Codigo]
                    from [CProduto] (nolock)
                    where [Codigo] = @codigo";

            return (from item in _manager.SqlQuery(sql, new PairColumnValue("@codigo", codigo)).DataTable.Select().ToList()
                    select new ItemFiscal
                    {
                        Codigo = item["Codigo"]?.ToString().Trim(),
                        Descricao = item["Nome"]?.ToString().Trim(),
                        Unidade = item["Unidade"]?.ToString().Trim(),
                        ClassificacaoFiscal = item["Fisco.NCM.Codigo"]?.ToString().Trim()
                    }).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same CProduto lookup as GetItemFiscal but loads only unit and NCM, trimming
        /// only the trailing spaces. Returns null for an unknown product.
        /// </summary>
        public ConsumivelSefaz GetConsumivelDados(string produto)
        {
            var sql = @"select [Unidade], [Fisco.NCM.Codigo]
                    from [CProduto] (nolock)
                    where [Codigo] = @codigo";

            return (from item in _manager.SqlQuery(sql, new PairColumnValue("@codigo", produto)).DataTable.Select().ToList()
                    select new ConsumivelSefaz
                    {
                        ClassificacaoFiscal = item["Fisco.NCM.Codigo"]?.ToString().TrimEnd(),
                        Unidade = item["Unidade"]?.ToString().TrimEnd()
                    }).FirstOrDefault();
        }

        #region "Operadora de Cartao"

        /// <summary>
        /// Returns the whole OperadoraCartao table, with no filter and no order.
        /// </summary>
        public List<OperadoraCartao> GetAllOperadoraCartao()
        {
            var sql = "select * from [OperadoraCartao]";

            return (from item in _manager.SqlQuery(sql).DataTable.Select().ToList()
                    select new OperadoraCartao
                    {
                        Id = item["ID"].ToGuid(),
                        CodigoOperadora = item["CodigoOperadora"]?.ToString().TrimEnd(),
                        CodigoRede = item["CodigoRede"]?.ToString().TrimEnd(),
                        CodigoBandeira = item["CodigoBandeira"]?.ToString().TrimEnd(),
                        TipoCartao = item["TipoCartao"].ToInt32(0),
                        AceitaParcelamento = item["AceitaParcelamento"].ToBoolean(),
                        CriadoEm = item["CriadoEm"].ToDateTime()
                    }).ToList();
        }

        /// <summary>
        /// Substitui o cadastro de operadoras pela lista recebida.
        /// </summary>
        public void SaveOperadoraCartao(List<OperadoraCartao> operadora)
        {
            // Every existing row is deleted first, so an empty list leaves the table empty.
            _manager.SqlExecute("delete from [OperadoraCartao]");
            foreach (var item in operadora)
            {
                var dq = new DataQuery("OperadoraCartao");
                dq.AddColumnItem(new PairColumnValue("ID", item.Id));
                dq.AddColumnItem(new PairColumnValue("CodigoOperadora", item.CodigoOperadora));
                dq.AddColumnItem(new PairColumnValue("CodigoRede", item.CodigoRede));
                dq.AddColumnItem(new PairColumnValue("CodigoBandeira", item.CodigoBandeira));
                dq.AddColumnItem(new PairColumnValue("TipoCartao", item.TipoCartao));
                dq.AddColumnItem(new PairColumnValue("AceitaParcelamento", item.AceitaParcelamento));
                // CriadoEm is set to the time of saving, whatever value the item carried.
                dq.AddColumnItem(new PairColumnValue("CriadoEm", DateTime.Now));
                // Each operator gets its own INSERT, with the ID taken from the item.
                _manager.SqlExecute(dq.InsertString());
            }
        }
        #endregion
    }
}
