/*
 * Reads and writes a store's orders (pre-sales) in back-office SQL tables through a shared
 * Manager, which supplies parameterized query execution, configuration, the logged-in user, the
 * current customer and the current payment. Every order read starts from one base select
 * (GetQuery) that derives quantities, subtotals, exchange values, amount paid and a status code
 * per order. That select is wrapped by filtered, paged and counting queries, and ConvertData and
 * ConvertDataItem map the rows into entity objects. The terminal's open order is kept in PedNumber
 * and IdSaler. OpenOrder or AbrirPedidoExterno take a number and insert the header, OpenOrderSaler
 * registers the seller, and each item insertion goes through ValidaPreco and the PedidoItem helper
 * and is followed by a totals refresh. CloseOrder, CancelOrder and TransformaPedidoEmPreVenda
 * clear that state, and billing is handed to a stored procedure in GerarVenda.
 */
using jalriren.data;
using jalriren.data.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;

namespace jalriren.libvloja
{
    /// <summary>
    /// Pedido (pré-venda) da loja nas tabelas da retaguarda: LOJA_PEDIDO, LOJA_PEDIDO_PRODUTO,
    /// LOJA_PEDIDO_VENDEDOR e LOJA_PEDIDO_PRODUTO_OMNI. O pedido corrente do terminal fica em PedNumber.
    /// </summary>
    public class Pedido : IPedido
    {
        /// <summary>
        /// Shared gateway to SQL execution, configuration (store code, terminal, seller,
        /// operation), the current customer and the payment. The same instance is handed to
        /// PedidoItem, PedidoTotal, Cliente and PedidoProduto, so all of them work on one terminal
        /// context.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Number of the open order, kept as text. It is null when no order is open, which is what
        /// OpenedPed tests. GetNextPed produces negative numbers, while a custom slip number given
        /// to OpenOrder is stored exactly as typed.
        /// </summary>
        private string _mPedNumber;
        /// <summary>
        /// ID_VENDEDOR of the current seller's row in LOJA_PEDIDO_VENDEDOR, kept as text.
        /// OpenOrderSaler and ReOpenOrder set it, and CleanOrder clears it. AbrirPedidoExterno
        /// writes it into every item it inserts.
        /// </summary>
        private string _mIdSaler;
        /// <summary>
        /// Quantity that validEstoque subtracts from the computed balance. validEstoque resets it
        /// to 0 right after using it, so a value set by a caller affects only the next stock check.
        /// </summary>
        private int _mPesquisaEstoqueLoja;
        /// <summary>
        /// Helper that performs the item inserts, removals and cancellations. Its Item must be
        /// assigned before it is used, because validEstoque reads the product, color and size from
        /// that same Item. ValidaPreco, RemoveItem and the public validEstoque overload all assign
        /// it.
        /// </summary>
        private PedidoItem _pItemPed;

        /// <summary>
        /// Builds its own Manager from HttpContext.Current, so this constructor only has a context
        /// to work with while inside an ASP.NET request.
        /// </summary>
        public Pedido() : this(new Manager(HttpContext.Current))
        {
        }

        /// <summary>
        /// No order is open after construction. The item helper and the totals object are created
        /// over the same manager as this instance.
        /// </summary>
        public Pedido(Manager pManager)
        {
            _manager = pManager;
            PedNumber = null;

            _pItemPed = new PedidoItem(pManager);
            TotPed = new PedidoTotal(pManager);
        }

        /// <summary>
        /// Store code from configuration. Every write uses it as CODIGO_FILIAL_ORIGEM unless a
        /// method receives an explicit store. As a result, reads and writes are scoped to this one
        /// store.
        /// </summary>
        private string CodLoja => _manager.Config.CodLoja;

        /// <summary>Código da loja como parâmetro (@CODIGO_FILIAL_LOJA), filtro de GetQuery e das consultas do pedido.</summary>
        private PairColumnValue Loja => new PairColumnValue("CODIGO_FILIAL_LOJA", CodLoja);

        #region Consultas

        /// <summary>
        /// Maps each row of the GetQuery select into an entities.Pedido. Text columns are trimmed,
        /// and conversions fall back to defaults: DATA_DIGITACAO to today, STATUS to Aberto and
        /// TIPO_PEDIDO to Loja. Cliente is null when CODIGO_CLIENTE is blank. Filial, Vendedor,
        /// Operador, OperacaoVenda, TabelaPreco, CondicaoPagamento and Venda are always created,
        /// even when their code is null. The rows must carry GetQuery's column names, because a
        /// DataRow throws on a missing column. That is why GetVendedorPedido does its own mapping.
        /// </summary>
        private List<entities.Pedido> ConvertData(TableControl source)
        {
            // Qtde comes from QTDE_VENDA, which counts positive quantities only, not from the
            // stored QTDE_TOTAL. Exchanged units and their value are reported separately in
            // QtdeTroca and ValorTroca.
            return source.DataTable.Select().ToList().Select(item => new entities.Pedido
            {
                Numero = item["PEDIDO"]?.ToString()?.Trim(),
                Emissao = item["DATA"].ToDateTime(),
                CriadoEm = item["DATA_DIGITACAO"].ToDateTime(DateTime.Today),
                Status = item["STATUS"].ToEnum(entities.StatusPedido.Aberto),
                TipoPedido = item["TIPO_PEDIDO"].ToEnum(entities.TipoPedido.Loja),
                Terminal = item["TERMINAL"]?.ToString()?.TrimEnd(),
                TerminalPedido = new entities.Terminal { Codigo = item["TERMINAL"]?.ToString()?.TrimEnd() },
                Qtde = item["QTDE_VENDA"].ToInt32(),
                QtdeTroca = item["QTDE_TROCA"].ToInt32(),
                ValorTroca = item["VALOR_TROCA"].ToDecimal(),
                Subtotal = item["SUBTOTAL"].ToDecimal(),
                Desconto = item["DESCONTO"].ToDecimal(),
                Acrescimo = item["ACRESCIMO"].ToDecimal(),
                DescontoCondicaoPagamento = item["DESCONTO_PGTO"].ToDecimal(),
                DescontoFidelidade = item["DESCONTO_FIDELIDADE"].ToDecimal(),
                Total = item["VALOR_TOTAL"].ToDecimal(),
                Pago = item["PAGO"].ToDecimal(),
                Observacao = item["OBS"]?.ToString()?.TrimEnd(),
                SequencialPreVenda = item["SEQUENCIAL_PRE_VENDA"]?.ToString()?.TrimEnd(),
                SlipDesconto = item["SLIPDESCONTO"]?.ToString()?.TrimEnd(),
                PinCode = item["PINCODE"]?.ToString()?.TrimEnd(),
                PedidoOMNI = item["PEDIDO_OMNI"]?.ToString()?.TrimEnd(),
                ImportadoOMNI = item["IMPORTADOOMNI"].ToBoolean(),
                FilialOMNI = item["FILIAL_DESTINO"]?.ToString()?.TrimEnd(),
                CodigoOperador = item["OPERADOR"]?.ToString()?.TrimEnd(),
                Filial = new entities.Filial { Codigo = item["CODIGO_FILIAL_ORIGEM"]?.ToString()?.TrimEnd(), Nome = item["FILIAL"]?.ToString()?.TrimEnd() },
                Cliente = string.IsNullOrWhiteSpace(item["CODIGO_CLIENTE"]?.ToString()) ? null : new entities.Cliente
                {
                    Codigo = item["CODIGO_CLIENTE"]?.ToString()?.TrimEnd(),
                    Nome = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                    CPF = item["CPF_CGC"]?.ToString()?.TrimEnd()
                },
                Vendedor = new entities.Vendedor { Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(), Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd() },
                Operador = new entities.Vendedor { Codigo = item["OPERADOR"]?.ToString()?.TrimEnd() },
                OperacaoVenda = new entities.OperacaoVenda { Codigo = item["OPERACAO_VENDA"]?.ToString()?.TrimEnd() },
                TabelaPreco = new entities.TabelaPreco { Codigo = item["CODIGO_TAB_PRECO"]?.ToString()?.TrimEnd() },
                CondicaoPagamento = new entities.CondicaoPagamento { Codigo = item["COD_FORMA_PGTO"]?.ToString()?.TrimEnd() },
                Venda = new entities.Venda { Ticket = item["TICKET_VENDA"]?.ToString()?.TrimEnd() }
            }).ToList();
        }

        private string GetQuery()
        {
            // The STATUS cases are checked in order: cancelled wins over billed (TICKET_VENDA
            // set), billed over suspended, and suspended over concluded. A pre-sale made by
            // TransformaPedidoEmPreVenda sets both SUSPENSO and DIGITACAO_ENCERRADA, so it reads
            // as Suspenso. The enum values are written into the SQL as integers, so the STATUS
            // filter and ConvertData's ToEnum use the same numbers.
            return $@"select
                        lp.PEDIDO, lp.CODIGO_FILIAL_ORIGEM, lv.FILIAL, lp.DATA, lp.DATA_DIGITACAO, lp.TIPO_PEDIDO, lp.TERMINAL,
                        lp.CODIGO_CLIENTE, cv.CLIENTE_VAREJO, cv.CPF_CGC, lp.VENDEDOR, v.VENDEDOR_APELIDO, lp.OPERADOR,
                        lp.OPERACAO_VENDA, lp.CODIGO_TAB_PRECO, lp.COD_FORMA_PGTO, lp.QTDE_TOTAL, lp.VALOR_TOTAL,
                        DESCONTO = isnull(lp.DESCONTO, 0), ACRESCIMO = isnull(lp.ACRESCIMO, 0), DESCONTO_PGTO = isnull(lp.DESCONTO_PGTO, 0),
                        DESCONTO_FIDELIDADE = isnull(lp.DESCONTO_FIDELIDADE, 0),
                        lp.OBS, lp.SEQUENCIAL_PRE_VENDA, lp.SLIPDESCONTO, lp.PINCODE, lp.PEDIDO_OMNI, lp.IMPORTADOOMNI, lp.IMPRESSO_OMNI, lp.FILIAL_DESTINO,
                        lp.TICKET_VENDA, lp.CANCELADO, lp.SUSPENSO, lp.DIGITACAO_ENCERRADA,
                        QTDE_VENDA = isnull((select sum(p.QTDE) from LOJA_PEDIDO_PRODUTO p where p.PEDIDO = lp.PEDIDO and p.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM and p.CANCELADO = 0 and p.QTDE > 0), 0),
                        QTDE_TROCA = isnull((select sum(abs(p.QTDE)) from LOJA_PEDIDO_PRODUTO p where p.PEDIDO = lp.PEDIDO and p.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM and p.CANCELADO = 0 and p.QTDE < 0), 0),
                        SUBTOTAL = isnull((select sum(p.QTDE * p.PRECO_LIQUIDO) from LOJA_PEDIDO_PRODUTO p where p.PEDIDO = lp.PEDIDO and p.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM and p.CANCELADO = 0 and p.QTDE > 0), 0),
                        VALOR_TROCA = isnull((select sum(abs(p.QTDE) * p.PRECO_LIQUIDO) from LOJA_PEDIDO_PRODUTO p where p.PEDIDO = lp.PEDIDO and p.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM and p.CANCELADO = 0 and p.QTDE < 0), 0),
                        PAGO = isnull((select sum(pg.VALOR) from LOJA_PEDIDO_PGTO pg where pg.PEDIDO = lp.PEDIDO and pg.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM), 0),
                        STATUS = case
                                    when lp.CANCELADO = 1 then {(int)entities.StatusPedido.Cancelado}
                                    when lp.TICKET_VENDA is not null then {(int)entities.StatusPedido.Faturado}
                                    when lp.SUSPENSO = 1 then {(int)entities.StatusPedido.Suspenso}
                                    when lp.DIGITACAO_ENCERRADA = 1 then {(int)entities.StatusPedido.Concluido}
                                    else {(int)entities.StatusPedido.Aberto}
                                 end
                    from LOJA_PEDIDO lp (nolock)
                        left join LOJAS_VAREJO lv (nolock) on lv.CODIGO_FILIAL = lp.CODIGO_FILIAL_ORIGEM
                        left join CLIENTES_VAREJO cv (nolock) on cv.CODIGO_CLIENTE = lp.CODIGO_CLIENTE
                        left join LOJA_VENDEDORES v (nolock) on v.VENDEDOR = lp.VENDEDOR
                    where lp.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA";
        }

        /// <summary>
        /// Busca filtrada; os valores dos filtros vão em parametros (@nome), junto com @CODIGO_FILIAL_LOJA.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI, List<PairColumnValue> parametros)
        {
            // Wraps GetQuery as the subquery "sub" so filters can reach its derived columns, such
            // as STATUS, CLIENTE_VAREJO and PAGO. Each active filter appends an "and" clause and
            // adds its parameter to the caller's list. The caller must pass a fresh list and then
            // hand that same list to the SQL call. The final "where 1 = 1" lets every clause start
            // with "and".
            var where = string.Empty;
            // Always added first, because the inner GetQuery refers to @CODIGO_FILIAL_LOJA even
            // when no filter is set.
            parametros.Add(Loja);
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                where += " and (convert(varchar(20), PEDIDO) + coalesce(CODIGO_CLIENTE, '') + coalesce(CLIENTE_VAREJO, '') + coalesce(CPF_CGC, '')) like @CHAVES";
                // One free-text key is matched with LIKE against the order number, customer code,
                // customer name and CPF concatenated together, so a fragment of any of them
                // matches. Doubled single quotes in the built key are reduced to one, because the
                // key travels as a parameter and not inside the SQL text.
                parametros.Add(new PairColumnValue("CHAVES", chaves.ToSqlSearchKey().Replace("''", "'")));
            }
            if (!string.IsNullOrWhiteSpace(cpf))
            {
                where += " and replace(replace(replace(CPF_CGC, '.', ''), '-', ''), '/', '') = @CPF_CGC";
                // Both sides are reduced to digits: the column loses dots, dashes and slashes, and
                // the input keeps digits only. For example, "123.456.789-09" and "12345678909"
                // compare as equal.
                parametros.Add(new PairColumnValue("CPF_CGC", Regex.Replace(cpf, @"[^\d]", "")));
            }
            // Compares against the STATUS computed in GetQuery, not the stored LX_STATUS_PEDIDO
            // column.
            if (status.HasValue)
            {
                where += " and STATUS = @STATUS";
                parametros.Add(new PairColumnValue("STATUS", status.Value));
            }
            // Both emission bounds are inclusive and independent, so either one may be given
            // alone.
            if (emissaoDe.HasValue)
            {
                where += " and DATA >= @EMISSAO_DE";
                parametros.Add(new PairColumnValue("EMISSAO_DE", emissaoDe.Value));
            }
            if (emissaoAte.HasValue)
            {
                where += " and DATA <= @EMISSAO_ATE";
                parametros.Add(new PairColumnValue("EMISSAO_ATE", emissaoAte.Value));
            }
            // The total bounds test the stored VALOR_TOTAL, which AtualizaTotais writes, not the
            // derived SUBTOTAL.
            if (totalDe.HasValue)
            {
                where += " and VALOR_TOTAL >= @TOTAL_DE";
                parametros.Add(new PairColumnValue("TOTAL_DE", totalDe.Value));
            }
            if (totalAte.HasValue)
            {
                where += " and VALOR_TOTAL <= @TOTAL_ATE";
                parametros.Add(new PairColumnValue("TOTAL_ATE", totalAte.Value));
            }
            // The seller filter tests OPERADOR, the user recorded when the order was keyed, not
            // the VENDEDOR column.
            if (!string.IsNullOrWhiteSpace(codigoVendedor))
            {
                where += " and OPERADOR = @CODIGO_VENDEDOR";
                parametros.Add(new PairColumnValue("CODIGO_VENDEDOR", codigoVendedor));
            }
            if (!string.IsNullOrWhiteSpace(codigoTerminal))
            {
                where += " and TERMINAL = @TERMINAL";
                parametros.Add(new PairColumnValue("TERMINAL", codigoTerminal));
            }
            // With VendedorVenda enabled, only orders keyed by the logged-in user are returned,
            // whatever other filters are set. If codigoVendedor is also given, both conditions
            // must hold.
            if (_manager.Config.VendedorVenda)
            {
                where += " and OPERADOR = @USUARIO_LOGADO";
                parametros.Add(new PairColumnValue("USUARIO_LOGADO", _manager.UsuarioLogadoId));
            }
            // Either OMNI filter limits results to orders that have PEDIDO_OMNI. tipoOMNI adds no
            // condition beyond this one.
            if (tipoOMNI.HasValue || statusOmni.HasValue)
                where += " and PEDIDO_OMNI is not null";
            // Requires at least one OMNI item with the requested status. A null STATUSOMNI counts
            // as 0.
            if (statusOmni.HasValue)
            {
                where += " and exists (select 1 from LOJA_PEDIDO_PRODUTO_OMNI o where o.PEDIDO = sub.PEDIDO and o.CODIGO_FILIAL_ORIGEM = sub.CODIGO_FILIAL_ORIGEM and isnull(o.STATUSOMNI, 0) = @STATUSOMNI)";
                parametros.Add(new PairColumnValue("STATUSOMNI", (int)statusOmni.Value));
            }

            // The outer select is built as text, but every filter value reaches the database as a
            // parameter.
            return $"select * from ({GetQuery()}) as sub where 1 = 1 {where}";
        }

        /// <summary>
        /// Single order by number within the current store. Returns null when there is no match.
        /// </summary>
        public entities.Pedido Get(string pedido)
        {
            var query = $"select * from ({GetQuery()}) as sub where PEDIDO = @PEDIDO";
            return ConvertData(_manager.SqlQuery(query, Loja, new PairColumnValue("PEDIDO", pedido))).FirstOrDefault();
        }

        /// <summary>
        /// Matches either the external OMNI number or the local number compared as text. It returns
        /// the first row returned and applies no ordering.
        /// </summary>
        public entities.Pedido GetOmni(string pedido)
        {
            var query = $"select * from ({GetQuery()}) as sub where PEDIDO_OMNI = @PEDIDO or convert(varchar(20), PEDIDO) = @PEDIDO";
            return ConvertData(_manager.SqlQuery(query, Loja, new PairColumnValue("PEDIDO", pedido))).FirstOrDefault();
        }

        /// <summary>
        /// Counts rows from both item tables, excluding cancelled ones. Each row counts once,
        /// whatever its quantity.
        /// </summary>
        public int CountPedidoValidItens(string pedido)
        {
            return GetItens(pedido).Count(c => !c.Cancelado);
        }

        /// <summary>
        /// Unpaged form of the filtered search. It returns every match.
        /// </summary>
        public List<entities.Pedido> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            var parametros = new List<PairColumnValue>();
            return ConvertData(_manager.SqlQuery(GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, statusOmni, tipoOMNI, parametros), parametros.ToArray()));
        }

        /// <summary>
        /// Paged form. skip and take are handed to the manager, with DATA_DIGITACAO desc given as
        /// the default sort expression.
        /// </summary>
        public List<entities.Pedido> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string sortexpression, int skip, int take, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            var parametros = new List<PairColumnValue>();
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, statusOmni, tipoOMNI, parametros);
            // Uses the same parameter list that GetQueryAll filled. The trailing arguments are
            // fixed values for this manager overload.
            return ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("DATA_DIGITACAO desc"), skip, take, parametros, 0, 0, null));
        }

        /// <summary>
        /// Counts over the same filtered query and parameters as GetAll, so the pager's total
        /// agrees with the rows it pages.
        /// </summary>
        public int Count(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            var parametros = new List<PairColumnValue>();
            var query = $"select count(0) from ({GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, statusOmni, tipoOMNI, parametros)}) as subcount";
            return _manager.SqlQueryUniq(query, parametros.ToArray()).ToInt32();
        }

        /// <summary>
        /// Maps item rows. QTDE is stored signed, and a negative value marks an exchange.
        /// Quantidade is the absolute value, PrecoOriginal is the net price plus the unit discount,
        /// and PercentualDesconto is the discount over the original price, or 0 when the original
        /// is 0. Example: PRECO_LIQUIDO 90, DESCONTO_ITEM 10 and QTDE -2 give PrecoOriginal 100,
        /// 10%, Quantidade 2, Total 180 and Troca true. The omni argument only records which table
        /// the row came from.
        /// </summary>
        private List<entities.ItemPedido> ConvertDataItem(TableControl source, bool omni)
        {
            // STATUSOMNI falls back to Pendente when it cannot be converted.
            return source.DataTable.Select().ToList().Select(item => new entities.ItemPedido
            {
                PedidoNumero = item["PEDIDO"]?.ToString()?.Trim(),
                Item = item["ITEM"].ToInt32(),
                CodigoBarras = item["CODIGO_BARRA"]?.ToString()?.Trim(),
                Produto = new entities.Produto
                {
                    Codigo = item["PRODUTO"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_PRODUTO"]?.ToString()?.TrimEnd(),
                    Unidade = item["UNIDADE"]?.ToString()?.TrimEnd()
                },
                Cor = item["COR_PRODUTO"]?.ToString()?.Trim(),
                DescricaoCor = item["DESC_COR_PRODUTO"]?.ToString()?.Trim(),
                Tamanho = item["TAMANHO"]?.ToString()?.Trim(),
                Grade = item["GRADE"]?.ToString()?.Trim(),
                Quantidade = Math.Abs(item["QTDE"].ToInt32()),
                PrecoOriginal = item["PRECO_LIQUIDO"].ToDecimal() + item["DESCONTO_ITEM"].ToDecimal(),
                PrecoLiquido = item["PRECO_LIQUIDO"].ToDecimal(),
                DescontoUnitario = item["DESCONTO_ITEM"].ToDecimal(),
                PercentualDesconto = (item["PRECO_LIQUIDO"].ToDecimal() + item["DESCONTO_ITEM"].ToDecimal()) == 0 ? 0 :
                    (double)(item["DESCONTO_ITEM"].ToDecimal() * 100 / (item["PRECO_LIQUIDO"].ToDecimal() + item["DESCONTO_ITEM"].ToDecimal())),
                Total = item["PRECO_LIQUIDO"].ToDecimal() * Math.Abs(item["QTDE"].ToInt32()),
                Cancelado = item["CANCELADO"].ToBoolean(),
                Troca = item["QTDE"].ToInt32() < 0,
                ValeProduto = item["VALEPRODUTO"].ToBoolean(),
                NumeroCartao = item["NUMERO_VALE_PRODUTO"]?.ToString()?.TrimEnd(),
                ItemOMNI = omni,
                importadoOMNI = item["IMPORTADOOMNI"].ToBoolean(),
                status = item["STATUSOMNI"].ToEnum(entities.StatusOMNI.Pendente),
                Vendedor = new entities.Vendedor
                {
                    Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(),
                    Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd()
                }
            }).ToList();
        }

        /// <summary>Itens do pedido @PEDIDO da loja @CODIGO_FILIAL_LOJA (parâmetros de ParametrosItens).</summary>
        private string GetQueryItens(string tabela, bool omni)
        {
            // Both item tables share this select. Columns a table lacks are replaced with
            // constants so ConvertDataItem always sees the same column set. OMNI rows get
            // VALEPRODUTO 0, NUMERO_VALE_PRODUTO null and IMPORTADOOMNI 0, and regular rows get
            // STATUSOMNI 0. GRADE is the first barcode row found for the product, color and size.
            // The seller comes through ID_VENDEDOR in LOJA_PEDIDO_VENDEDOR. The table name is
            // inserted into the text, and callers pass only the two fixed names.
            return $@"select a.PEDIDO, a.ITEM, a.CODIGO_BARRA, a.PRODUTO, p.DESC_PRODUTO, p.UNIDADE, a.COR_PRODUTO, pc.DESC_COR_PRODUTO, a.TAMANHO,
                        GRADE = (select top 1 pb.GRADE from PRODUTOS_BARRA pb where pb.PRODUTO = a.PRODUTO and pb.COR_PRODUTO = a.COR_PRODUTO and pb.TAMANHO = a.TAMANHO),
                        a.QTDE, a.PRECO_LIQUIDO, DESCONTO_ITEM = isnull(a.DESCONTO_ITEM, 0), a.CANCELADO,
                        VALEPRODUTO = {(omni ? "0" : "isnull(a.VALEPRODUTO, 0)")}, NUMERO_VALE_PRODUTO = {(omni ? "null" : "a.NUMERO_VALE_PRODUTO")},
                        IMPORTADOOMNI = {(omni ? "0" : "isnull(a.IMPORTADOOMNI, 0)")}, STATUSOMNI = {(omni ? "isnull(a.STATUSOMNI, 0)" : "0")},
                        pv.VENDEDOR, v.VENDEDOR_APELIDO
                    from {tabela} a (nolock)
                        left join PRODUTOS p (nolock) on p.PRODUTO = a.PRODUTO
                        left join PRODUTO_CORES pc (nolock) on pc.PRODUTO = a.PRODUTO and pc.COR_PRODUTO = a.COR_PRODUTO
                        left join LOJA_PEDIDO_VENDEDOR pv (nolock) on pv.PEDIDO = a.PEDIDO and pv.CODIGO_FILIAL_ORIGEM = a.CODIGO_FILIAL_ORIGEM and pv.ID_VENDEDOR = a.ID_VENDEDOR
                        left join LOJA_VENDEDORES v (nolock) on v.VENDEDOR = pv.VENDEDOR
                    where a.PEDIDO = @PEDIDO and a.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA
                    order by a.ITEM";
        }

        /// <summary>
        /// Parameter pair for GetQueryItens: the current store and the order number.
        /// </summary>
        private PairColumnValue[] ParametrosItens(string pedido)
        {
            return new[] { Loja, new PairColumnValue("PEDIDO", pedido) };
        }

        /// <summary>
        /// Regular items come first, then OMNI items, each list ordered by ITEM. The same item
        /// number can appear in both lists.
        /// </summary>
        public List<entities.ItemPedido> GetItens(string pedido)
        {
            // The false and true flags must match the table name, because they switch the constant
            // columns in GetQueryItens.
            var itens = ConvertDataItem(_manager.SqlQuery(GetQueryItens("LOJA_PEDIDO_PRODUTO", false), ParametrosItens(pedido)), false);
            itens.AddRange(ConvertDataItem(_manager.SqlQuery(GetQueryItens("LOJA_PEDIDO_PRODUTO_OMNI", true), ParametrosItens(pedido)), true));
            return itens;
        }

        /// <summary>
        /// Returns one entry per distinct pair of order and seller, so an order with two sellers
        /// appears twice. Only the number, date and seller are filled in. The date range is
        /// inclusive (between).
        /// </summary>
        private List<entities.Pedido> GetVendedorPedido(string terminal, DateTime dataInicio, DateTime dataFim)
        {
            var query = $@"select distinct lp.PEDIDO, lp.DATA, pv.VENDEDOR, v.VENDEDOR_APELIDO
                    from LOJA_PEDIDO lp (nolock)
                        join LOJA_PEDIDO_VENDEDOR pv (nolock) on pv.PEDIDO = lp.PEDIDO and pv.CODIGO_FILIAL_ORIGEM = lp.CODIGO_FILIAL_ORIGEM
                        left join LOJA_VENDEDORES v (nolock) on v.VENDEDOR = pv.VENDEDOR
                    where lp.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA
                        and lp.DATA between @DATA_INICIO and @DATA_FIM
                        {(string.IsNullOrWhiteSpace(terminal) ? "" : "and lp.TERMINAL = @TERMINAL")}";

            // @TERMINAL is always passed, even null, but the SQL references it only when a
            // terminal was given.
            return _manager.SqlQuery(query, Loja, new PairColumnValue("DATA_INICIO", dataInicio), new PairColumnValue("DATA_FIM", dataFim),
                new PairColumnValue("TERMINAL", terminal)).DataTable.Select().ToList().Select(item => new entities.Pedido
            {
                Numero = item["PEDIDO"]?.ToString()?.Trim(),
                Emissao = item["DATA"].ToDateTime(DateTime.Today),
                Vendedor = new entities.Vendedor
                {
                    Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(),
                    Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd()
                }
            }).ToList();
        }

        /// <summary>
        /// Covers midnight 30 days ago through 23:59:59 today. Example: on day D, the range is D-30
        /// 00:00:00 to D 23:59:59.
        /// </summary>
        public List<entities.Pedido> GetVendedorPedido(string terminal)
        {
            return GetVendedorPedido(terminal, DateTime.Today.AddDays(-30), DateTime.Today.AddDays(1).AddSeconds(-1));
        }

        /// <summary>
        /// Uses whole days: the start is truncated to midnight and the end moves to 23:59:59 of the
        /// end date, so times passed in are ignored.
        /// </summary>
        public List<entities.Pedido> GetVendedorPedidoPersonalizado(string codigoTerminal, DateTime dtInicio, DateTime dtFIm)
        {
            return GetVendedorPedido(codigoTerminal, dtInicio.Date, dtFIm.Date.AddDays(1).AddSeconds(-1));
        }

        /// <summary>
        /// Suspended orders through the same filtered search with only the status set. The
        /// VendedorVenda restriction in GetQueryAll still applies.
        /// </summary>
        public List<entities.Pedido> GetVendasSuspensas()
        {
            var parametros = new List<PairColumnValue>();
            var query = GetQueryAll(null, null, (int)entities.StatusPedido.Suspenso, null, null, null, null, null, null, null, null, parametros);
            return ConvertData(_manager.SqlQuery($"select * from ({query}) so order by PEDIDO desc", parametros.ToArray()));
        }

        public DateTime RetornaDataPedido(string pedido)
        {
            return _manager.SqlQueryUniq("select DATA from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", pedido)).ToDateTime();
        }

        public DateTime RetornaDataPedido()
        {
            return RetornaDataPedido(PedNumber);
        }

        /// <summary>
        /// QTDE_TOTAL is the stored quantity that AtualizaTotais writes as sold minus exchanged
        /// units. The result is 0 when nothing can be converted.
        /// </summary>
        public int GetPedQtty()
        {
            return _manager.SqlQueryUniq("select QTDE_TOTAL from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", PedNumber)).ToInt32(0);
        }

        public string GetFilialDestino(string pedido)
        {
            return _manager.SqlQueryUniq("select FILIAL_DESTINO from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", pedido))?.TrimEnd();
        }

        /// <summary>
        /// Not limited to the current store. When several stores have this number, it returns the
        /// store code of the most recently keyed one.
        /// </summary>
        public string GetFilialCriacaoPedido(string pedido)
        {
            return _manager.SqlQueryUniq("select top 1 CODIGO_FILIAL_ORIGEM from LOJA_PEDIDO where PEDIDO = @PEDIDO order by DATA_DIGITACAO desc", new PairColumnValue("PEDIDO", pedido))?.TrimEnd();
        }

        /// <summary>
        /// True when OPERACAO_VENDA_ORIGINAL is filled, which AlterarOperacaoVenda does when it
        /// swaps the operation.
        /// </summary>
        public bool GetOperacaoVendaOriginal(string pedido)
        {
            var original = _manager.SqlQueryUniq("select OPERACAO_VENDA_ORIGINAL from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", pedido));
            return !string.IsNullOrWhiteSpace(original);
        }

        public bool GetParamBloqueiaReabertura()
        {
            return _manager.Config.BloqueiaReabertura;
        }

        /// <summary>
        /// Looks up the pairing of the customer's retail type with the configured sale operation.
        /// Returns null when that pairing has no row. INATIVO is read as 0 when the operation's
        /// flag is null.
        /// </summary>
        public entities.LojaOperacaoCliente GetLojaOperacaoCliente(string tipovarejo)
        {
            var query = $@"select ot.OPERACAO_VENDA, ot.DESCONTO, INATIVO = isnull(ov.OPERACAO_INATIVA, 0), ot.TIPO_VAREJO
                    from LOJA_OPERACOES_TIPOS_VAREJO ot (nolock)
                        join LOJA_OPERACOES_VENDA ov (nolock) on ov.OPERACAO_VENDA = ot.OPERACAO_VENDA
                    where ot.TIPO_VAREJO = @TIPO_VAREJO and ot.OPERACAO_VENDA = @OPERACAO_VENDA";

            var tbControl = _manager.SqlQuery(query, new PairColumnValue("TIPO_VAREJO", tipovarejo), new PairColumnValue("OPERACAO_VENDA", _manager.Config.CodOperacao));
            if (!tbControl.HasRows)
                return null;

            var item = tbControl.DataTable.Rows[0];
            return new entities.LojaOperacaoCliente
            {
                OperacaodeVenda = item["OPERACAO_VENDA"].ToInt32(),
                DescontoVenda = item["DESCONTO"].ToDouble(),
                Inativo = item["INATIVO"].ToBoolean(),
                TipoVenda = item["TIPO_VAREJO"]?.ToString()?.TrimEnd()
            };
        }

        /// <summary>
        /// Installment rules for a payment type and card administrator. The list is empty when none
        /// exist.
        /// </summary>
        public List<entities.RegraPagamento> GetRegraPagamento(string tipo, string codigoAdm)
        {
            var query = $@"select VALOR_MINIMO, MAXIMO_PARCELAS
                    from LOJA_REGRA_PARCELAMENTO (nolock)
                    where TIPO_PGTO = @TIPO_PGTO and CODIGO_ADMINISTRADORA = @CODIGO_ADMINISTRADORA";

            return _manager.SqlQuery(query, new PairColumnValue("TIPO_PGTO", tipo), new PairColumnValue("CODIGO_ADMINISTRADORA", codigoAdm)).DataTable.Select().ToList().Select(item => new entities.RegraPagamento
            {
                ValorMinimo = item["VALOR_MINIMO"].ToDecimal(),
                MaximoParcelas = item["MAXIMO_PARCELAS"].ToInt32()
            }).ToList();
        }

        /// <summary>
        /// Highest VALOR_MINIMO among rows for the payment code, or 0 when there is none.
        /// </summary>
        public decimal GetMinPayment(string codPgto, string tipoPgto)
        {
            var query = "select coalesce(max(VALOR_MINIMO), 0) from LOJA_FORMAS_PGTO (nolock) where COD_FORMA_PGTO = @COD_FORMA_PGTO";
            return _manager.SqlQueryUniq(query, new PairColumnValue("COD_FORMA_PGTO", codPgto)).ToDecimal(0m);
        }

        /// <summary>
        /// Returns the raw LIMITE_NFCE text for the state. No conversion is applied.
        /// </summary>
        public string ValidaLimiteNota(string uf)
        {
            return _manager.SqlQueryUniq("select LIMITE_NFCE from LCF_LX_UF where UF = @UF", new PairColumnValue("UF", uf));
        }

        /// <summary>
        /// Finds an order left in progress on this terminal: the most recently keyed one that is
        /// not closed, cancelled, suspended or billed.
        /// </summary>
        public string ValidaVendaSuspensa()
        {
            // With TerminalUnico the current terminal is used, otherwise the configured one. A
            // null result stops the method with an exception.
            string terminal = _manager.Config.TerminalUnico ? _manager.Config.TerminalCorrente : _manager.Config.Terminal;

            if (terminal == null)
                throw new Exception("Não foi possível localizar o terminal configurado");

            var query = $@"select top 1 PEDIDO
                    from LOJA_PEDIDO (nolock)
                    where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA
                        and TERMINAL = @TERMINAL
                        and isnull(DIGITACAO_ENCERRADA, 0) = 0 and isnull(CANCELADO, 0) = 0 and isnull(SUSPENSO, 0) = 0
                        and TICKET_VENDA is null
                    order by DATA_DIGITACAO desc";

            return _manager.SqlQueryUniq(query, Loja, new PairColumnValue("TERMINAL", terminal));
        }

        /// <summary>
        /// Orders of this store with at least one pending, non-cancelled OMNI item. Their Itens are
        /// filled with all of the order's OMNI-table items, not only the pending ones, through one
        /// query per order.
        /// </summary>
        public List<entities.Pedido> GetItensOMNI()
        {
            var query = $@"select * from ({GetQuery()}) as sub
                    where exists (select 1 from LOJA_PEDIDO_PRODUTO_OMNI o where o.PEDIDO = sub.PEDIDO and o.CODIGO_FILIAL_ORIGEM = sub.CODIGO_FILIAL_ORIGEM and isnull(o.STATUSOMNI, 0) = {(int)entities.StatusOMNI.Pendente} and o.CANCELADO = 0)";

            var pedidos = ConvertData(_manager.SqlQuery(query, Loja));
            // Only the OMNI table is read here, so regular items are left out of Itens.
            foreach (var pedido in pedidos)
                pedido.Itens = ConvertDataItem(_manager.SqlQuery(GetQueryItens("LOJA_PEDIDO_PRODUTO_OMNI", true), ParametrosItens(pedido.Numero)), true);
            return pedidos;
        }

        /// <summary>
        /// terminal is a comma-separated list. Each entry is trimmed of spaces and single quotes,
        /// empty entries are dropped, and each remaining entry gets its own parameter, TERMINAL0,
        /// TERMINAL1 and so on. Example: "'01', 02" becomes two parameters holding 01 and 02,
        /// tested with IN. A null or empty list applies no terminal filter.
        /// </summary>
        public List<entities.Pedido> GetPedidosImpressaoOMNI(string terminal)
        {
            var terminais = (terminal ?? "").Split(',').Select(t => t.Trim().Trim('\'')).Where(t => t.Length > 0).Select((t, i) => new PairColumnValue("TERMINAL" + i, t)).ToList();
            var query = $@"select * from ({GetQuery()}) as sub
                    where sub.PEDIDO_OMNI is not null and isnull(sub.IMPRESSO_OMNI, 0) = 0
                        {(terminais.Count == 0 ? "" : "and sub.TERMINAL in (" + string.Join(", ", terminais.Select(t => t.ParameterName)) + ")")}";

            // Loja is appended because the inner GetQuery needs it alongside the terminal
            // parameters.
            var pedidos = ConvertData(_manager.SqlQuery(query, terminais.Concat(new[] { Loja }).ToArray()));
            foreach (var pedido in pedidos)
            {
                // Each order gets both item tables and, when it has a customer, that customer's
                // address from Cliente.Get. This costs extra queries per order.
                pedido.Itens = GetItens(pedido.Numero);
                if (pedido.Cliente != null)
                    pedido.Cliente.Endereco = new Cliente(_manager).Get(pedido.Cliente.Codigo)?.Endereco;
            }
            return pedidos;
        }

        /// <summary>
        /// Gathers data to reference a sale in an exchange. The NF-e key of the ticket in that
        /// store is read first, filtered by STATUS_NFE = 5. If no row is found, chaveReferencia and
        /// ticketOrigem stay unset. Then the net price of the barcode's first positive-quantity
        /// sale line is returned as text.
        /// </summary>
        public entities.RetornoPedido GetPrecoChavePedido(string ticket, string filial, string codigobarra, string cpf)
        {
            var retorno = new entities.RetornoPedido();

            var query = $@"select top 1 CHAVE = isnull(i.CHAVE_NFE, '')
                    from LOJA_VENDA a (nolock)
                        join LOJA_VENDA_PGTO d (nolock) on d.CODIGO_FILIAL = a.CODIGO_FILIAL and d.TERMINAL = a.TERMINAL and d.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA
                        join LOJA_NOTA_FISCAL i (nolock) on d.CODIGO_FILIAL = i.CODIGO_FILIAL and d.NUMERO_FISCAL_VENDA = i.NF_NUMERO and d.SERIE_NF_SAIDA = i.SERIE_NF
                    where a.TICKET = @TICKET and a.CODIGO_FILIAL = @CODIGO_FILIAL and i.STATUS_NFE = 5";

            var items = _manager.SqlQuery(query, new PairColumnValue("TICKET", ticket), new PairColumnValue("CODIGO_FILIAL", filial));
            if (items.HasRows)
            {
                retorno.chaveReferencia = items.GetColumn("CHAVE");
                retorno.ticketOrigem = ticket;
            }

            // Only sale lines with a positive quantity are used, so exchange lines on the original
            // ticket are skipped.
            var queryPreco = $@"select top 1 vp.PRECO_LIQUIDO
                    from LOJA_VENDA_PRODUTO vp (nolock)
                    where vp.TICKET = @TICKET and vp.CODIGO_FILIAL = @CODIGO_FILIAL
                        and vp.CODIGO_BARRA = @CODIGO_BARRA and vp.QTDE > 0";
            var parametrosPreco = new[] { new PairColumnValue("TICKET", ticket), new PairColumnValue("CODIGO_FILIAL", filial), new PairColumnValue("CODIGO_BARRA", codigobarra) };
            retorno.precoProduto = _manager.SqlQueryUniq(queryPreco, parametrosPreco);

            // When the ticket has no priced line and is numeric, the same parameters are reused
            // against pre-sale items. @TICKET is then taken as the order number and @CODIGO_FILIAL
            // as the origin store.
            if (string.IsNullOrWhiteSpace(retorno.precoProduto) && int.TryParse(ticket, out _))
            {
                queryPreco = $@"select top 1 pp.PRECO_LIQUIDO
                        from LOJA_PEDIDO_PRODUTO pp (nolock)
                        where pp.PEDIDO = @TICKET and pp.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL
                            and pp.CODIGO_BARRA = @CODIGO_BARRA and pp.QTDE > 0 and pp.CANCELADO = 0";
                retorno.precoProduto = _manager.SqlQueryUniq(queryPreco, parametrosPreco);
            }

            return retorno;
        }

        /// <summary>
        /// Exchange lines of an order (negative, not cancelled), with their origin ticket, store
        /// and NF-e reference. A null filial means the current store.
        /// </summary>
        public List<entities.ItemReferencia> GetItensComReferenciaTroca(string pedido, string filial)
        {
            var query = $@"select REFNFE, TICKETTROCAORIGEM, FILIALTROCAORIGEM, CODIGO_BARRA
                    from LOJA_PEDIDO_PRODUTO (nolock)
                    where PEDIDO = @PEDIDO and CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_ORIGEM
                        and CANCELADO = 0 and QTDE < 0";

            return _manager.SqlQuery(query, new PairColumnValue("PEDIDO", pedido), new PairColumnValue("CODIGO_FILIAL_ORIGEM", filial ?? CodLoja)).DataTable.Select().ToList().Select(item => new entities.ItemReferencia
            {
                CodigoFilial = item["FILIALTROCAORIGEM"]?.ToString()?.TrimEnd(),
                TicketOrigem = item["TICKETTROCAORIGEM"]?.ToString()?.TrimEnd(),
                REFNFE = item["REFNFE"]?.ToString()?.TrimEnd(),
                CodigoBarra = item["CODIGO_BARRA"]?.ToString()?.TrimEnd()
            }).ToList();
        }

        #endregion

        #region Pedido corrente

        /// <summary>
        /// Write-only setter that passes the request context through to the manager.
        /// </summary>
        public HttpContext Context
        {
            set { _manager.Context = value; }
        }

        public string PedNumber
        {
            get { return _mPedNumber; }
            set { _mPedNumber = value; }
        }

        /// <summary>
        /// Returns the open order's number without its sign. Example: "-123" is shorter than 6
        /// characters, so it becomes "000123". "-1234567" becomes "1234567". The length test counts
        /// the minus sign, so "-12345" gives "12345" without padding. Zero, positive and null
        /// numbers are returned unchanged, and a non-numeric number makes Convert.ToInt32 throw.
        /// </summary>
        public string PedPositiveNumber
        {
            get
            {
                if (Convert.ToInt32(_mPedNumber) < 0)
                {
                    if (_mPedNumber.Length < 6)
                        return (Convert.ToInt32(_mPedNumber) * (-1)).ToString().PadLeft(6, '0');
                    return (Convert.ToInt32(_mPedNumber) * (-1)).ToString();
                }
                return _mPedNumber;
            }
        }

        /// <summary>
        /// An order counts as open whenever a number is set, whether or not its header exists.
        /// </summary>
        public bool OpenedPed
        {
            get { return !string.IsNullOrEmpty(_mPedNumber); }
        }

        public string IdSaler
        {
            get { return _mIdSaler; }
            set { _mIdSaler = value; }
        }

        /// <summary>
        /// See _mPesquisaEstoqueLoja: the value is consumed and reset by the next stock check.
        /// </summary>
        public int PesquisaEstoqueLoja
        {
            get { return _mPesquisaEstoqueLoja; }
            set { _mPesquisaEstoqueLoja = value; }
        }

        /// <summary>
        /// OpenOrder replaces this with a new instance. AtualizaTotais, CancelOrder and the TEF
        /// variant call SetTotPed or SetTotPedTEF on it before reading its fields.
        /// </summary>
        public IPedidoTotal TotPed { get; set; }

        /// <summary>
        /// Próximo número de pedido pelo sequencial LOJA_PEDIDO.PEDIDOPOCKET (negativo, como nos pedidos
        /// gerados pela consignação e pela reserva).
        /// </summary>
        private string GetNextPed()
        {
            // Runs as one SQL batch. It increments the SEQUENCIAIS row, left-pads it with zeros to
            // TAMANHO, stores it back and negates it. It repeats while that negative number
            // already exists in this store. Example: SEQUENCIA 000041 with TAMANHO 6 stores 000042
            // and yields -42, or -43 if -42 exists. Every value it probes is consumed. A missing
            // sequence row raises an error.
            var sql = $@"
                DECLARE @SEQUENCIAL VARCHAR(20), @PEDIDO INT, @I INT
                SET @I = 0
                WHILE (@I = 0)
                BEGIN
                    SELECT @SEQUENCIAL = RIGHT(REPLICATE('0', TAMANHO) + CONVERT(VARCHAR(20), CONVERT(INT, SEQUENCIA) + 1), TAMANHO)
                        FROM SEQUENCIAIS WHERE TABELA_COLUNA = 'LOJA_PEDIDO.PEDIDOPOCKET'
                    IF(@SEQUENCIAL IS NULL)
                    BEGIN
                        RAISERROR('Não foi possível calcular o número do novo pedido de venda. Sequencial não existe.', 16, 1)
                        RETURN
                    END
                    UPDATE SEQUENCIAIS SET SEQUENCIA = @SEQUENCIAL WHERE TABELA_COLUNA = 'LOJA_PEDIDO.PEDIDOPOCKET'
                    SET @PEDIDO = CONVERT(INT, @SEQUENCIAL) * -1
                    IF(NOT EXISTS(SELECT 1 FROM LOJA_PEDIDO WHERE CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA AND PEDIDO = @PEDIDO))
                        SET @I = 1
                END
                SELECT @PEDIDO";
            try
            {
                // The final SELECT @PEDIDO is the single value returned as the order number.
                return _manager.SqlQueryUniq(sql, Loja);
            }
            catch (Exception ex)
            {
                // The failure is rethrown as DataAccessLayerException with only the original
                // message.
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Returns true when no order is open. Otherwise it throws when the order's DATA is earlier
        /// than today minus fatorDia. Example with fatorDia 1 on day D: an order dated D-1 passes
        /// and one dated D-2 throws. It never returns false.
        /// </summary>
        public bool ValidaData(int fatorDia)
        {
            if (!OpenedPed)
                return true;

            var dataPedido = RetornaDataPedido();
            if (dataPedido.Date < DateTime.Today.AddDays(-fatorDia))
                throw new BusinessException("Não é permitido alterar pedidos de datas anteriores.");
            return true;
        }

        /// <summary>
        /// A custom slip number must not already be an order or a sale ticket in this store. Each
        /// case throws its own AlreadyExistsException.
        /// </summary>
        public void validateBoleta(string pBoleta)
        {
            if (_manager.SqlQueryUniq("select count(0) from LOJA_PEDIDO (nolock) where PEDIDO = @PEDIDO and CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA", Loja, new PairColumnValue("PEDIDO", pBoleta)).ToInt32() > 0)
                throw new AlreadyExistsException("Esta númeração de boleta já foi utilizada em pré-venda.");

            if (_manager.SqlQueryUniq("select count(0) from LOJA_VENDA (nolock) where TICKET = @TICKET and CODIGO_FILIAL = @CODIGO_FILIAL_LOJA", Loja, new PairColumnValue("TICKET", pBoleta)).ToInt32() > 0)
                throw new AlreadyExistsException("Esta númeração de boleta já foi utilizada em ticket.");
        }

        /// <summary>
        /// The steps run in a fixed order: fresh totals, then a number (from the sequence, or the
        /// validated slip), then the customer check, then the header insert. A blank slip means the
        /// sequence is used.
        /// </summary>
        public bool OpenOrder(string pBoleta)
        {
            TotPed = new PedidoTotal(_manager);
            TotPed.SetTotPed();

            bool seq = string.IsNullOrWhiteSpace(pBoleta);

            if (seq)
                PedNumber = GetNextPed();
            else
            {
                validateBoleta(pBoleta);
                PedNumber = pBoleta;
            }

            // Selling without a customer depends on PermiteVendaSemCliente.
            if (_manager.Cliente == null && !_manager.Config.PermiteVendaSemCliente)
                throw new BusinessException("Cliente não foi definido. Tente novamente.");

            // The configured seller becomes the order's seller, and no OMNI number or destination
            // store is set.
            InsertPedido(PedNumber, _manager.Cliente?.Codigo, _manager.Config.CodVendedor, null, null);
            return true;
        }

        /// <summary>
        /// Resets the configured operation discount, rejects a number that already exists in this
        /// store, and writes the header. The header gets zero totals, status Aberto, every flag
        /// false, and the terminal, operator, operation and price table from configuration. It then
        /// clears IdSaler and registers the seller. Errors inside the try arrive as
        /// DataAccessLayerException.
        /// </summary>
        private void InsertPedido(string numero, string codigoCliente, string vendedor, string pedidoOmni, string filialDestino)
        {
            _manager.Config.DescOperacao = 0;

            // The duplicate check sits outside the try, so AlreadyExistsException reaches the
            // caller with its own type.
            if (_manager.SqlQueryUniq("select count(0) from LOJA_PEDIDO (nolock) where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", numero)).ToInt32() > 0)
                throw new AlreadyExistsException($"Já existe um prevenda  relacionada a  ticket {numero} .");

            try
            {
                var dq = new DataQuery("LOJA_PEDIDO");
                dq.AddColumnItem(new PairColumnValue("PEDIDO", numero.ToInt32(), true));
                dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja, true));
                dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL_RETIRADA", CodLoja));
                dq.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", codigoCliente));
                // DATA holds only the date, which ValidaData and the emission filters test.
                // DATA_DIGITACAO holds the full time, which drives the default sort and the "most
                // recent" lookups.
                dq.AddColumnItem(new PairColumnValue("DATA", DateTime.Today.ToSqlString()));
                dq.AddColumnItem(new PairColumnValue("DATA_DIGITACAO", DateTime.Now.ToSqlString()));
                dq.AddColumnItem(new PairColumnValue("TIPO_PEDIDO", (int)entities.TipoPedido.Loja));
                dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)entities.StatusPedido.Aberto));
                dq.AddColumnItem(new PairColumnValue("TERMINAL", _manager.Config.Terminal));
                dq.AddColumnItem(new PairColumnValue("VENDEDOR", vendedor));
                dq.AddColumnItem(new PairColumnValue("OPERADOR", _manager.Config.CodVendedor));
                dq.AddColumnItem(new PairColumnValue("OPERACAO_VENDA", _manager.Config.CodOperacao));
                dq.AddColumnItem(new PairColumnValue("CODIGO_TAB_PRECO", _manager.Config.TabPreco?.Codigo));
                dq.AddColumnItem(new PairColumnValue("COD_FORMA_PGTO", "##"));
                dq.AddColumnItem(new PairColumnValue("USUARIO", _manager.Config.UserId));
                dq.AddColumnItem(new PairColumnValue("DIGITACAO_ENCERRADA", false));
                dq.AddColumnItem(new PairColumnValue("SUSPENSO", false));
                dq.AddColumnItem(new PairColumnValue("CANCELADO", false));
                dq.AddColumnItem(new PairColumnValue("QTDE_TOTAL", 0));
                dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", 0));
                dq.AddColumnItem(new PairColumnValue("DESCONTO", 0));
                dq.AddColumnItem(new PairColumnValue("ACRESCIMO", 0));
                dq.AddColumnItem(new PairColumnValue("PEDIDO_OMNI", pedidoOmni));
                dq.AddColumnItem(new PairColumnValue("FILIAL_DESTINO", filialDestino));
                dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
                _manager.SqlExecute(dq.InsertString());

                // Cleared so that OpenOrderSaler resolves the seller ID for the new number instead
                // of keeping the previous order's ID.
                IdSaler = null;
                OpenOrderSaler(vendedor);
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Garante o vendedor do terminal em LOJA_PEDIDO_VENDEDOR e guarda o seu ID_VENDEDOR, com que os
        /// itens são gravados.
        /// </summary>
        public bool OpenOrderSaler()
        {
            // Uses the configured seller. ValidaPreco treats a false result as an error.
            return OpenOrderSaler(_manager.Config.CodVendedor);
        }

        private bool OpenOrderSaler(string vendedor)
        {
            // Uses this instance's number when an order is open, else the manager's current
            // Pedido. Returns false when neither has a number or no seller is given.
            var pedido = OpenedPed ? PedNumber : _manager.Pedido?.PedNumber;
            if (string.IsNullOrWhiteSpace(pedido) || string.IsNullOrWhiteSpace(vendedor))
                return false;

            // GarantirVendedor reuses or creates the seller's row and returns its ID.
            IdSaler = GarantirVendedor(pedido, vendedor);
            // When the manager's current Pedido is another object on the same order, the ID is
            // copied to it so both insert items under the same seller.
            if (_manager.Pedido != null && !ReferenceEquals(_manager.Pedido, this) && _manager.Pedido.PedNumber == pedido)
                _manager.Pedido.IdSaler = IdSaler;
            return true;
        }

        /// <summary>
        /// ID_VENDEDOR do vendedor no pedido, incluindo-o em LOJA_PEDIDO_VENDEDOR quando ainda não está.
        /// </summary>
        private string GarantirVendedor(string pedido, string vendedor)
        {
            // Looks up the seller's existing ID in this order. If there is none, the new ID is the
            // highest ID in the order plus one, starting at 1. Example: existing IDs 1 and 2 give
            // 3. The new row records the manager's current customer.
            var where = "PEDIDO = @PEDIDO and CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA";
            var id = _manager.SqlQueryUniq($"select ID_VENDEDOR from LOJA_PEDIDO_VENDEDOR where {where} and VENDEDOR = @VENDEDOR",
                Loja, new PairColumnValue("PEDIDO", pedido), new PairColumnValue("VENDEDOR", vendedor));

            if (string.IsNullOrWhiteSpace(id))
            {
                // isnull makes an order without sellers start at 1.
                id = (_manager.SqlQueryUniq($"select isnull(max(ID_VENDEDOR), 0) from LOJA_PEDIDO_VENDEDOR where {where}", Loja, new PairColumnValue("PEDIDO", pedido)).ToInt32(0) + 1).ToString();

                var dq = new DataQuery("LOJA_PEDIDO_VENDEDOR");
                dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja, true));
                dq.AddColumnItem(new PairColumnValue("PEDIDO", pedido.ToInt32(), true));
                dq.AddColumnItem(new PairColumnValue("ID_VENDEDOR", id.ToInt32(), true));
                dq.AddColumnItem(new PairColumnValue("VENDEDOR", vendedor));
                dq.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", _manager.Cliente?.Codigo));
                dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
                _manager.SqlExecute(dq.InsertString());
            }

            // Returned trimmed because callers compare it and convert it to an integer.
            return id.Trim();
        }

        /// <summary>
        /// Clears only the in-memory state. The database rows are not touched.
        /// </summary>
        private void CleanOrder()
        {
            PedNumber = null;
            IdSaler = null;
        }

        /// <summary>
        /// Reopens a closed or suspended order on this terminal. It refuses billed orders and, when
        /// BloqueiaPedidoRetroativo is set and the call is not a cancellation, orders older than
        /// one day. It clears the closed and suspended flags, sets status Aberto, moves DATA to
        /// today and the terminal to this one, and takes the order's lowest seller ID.
        /// </summary>
        public void ReOpenOrder(string numeroPedido, bool cancelarPedido)
        {
            try
            {
                // Set first, because ValidaData reads the order through PedNumber.
                PedNumber = numeroPedido;

                if (_manager.Config.BloqueiaPedidoRetroativo && !cancelarPedido)
                    ValidaData(1);

                var where = "PEDIDO = @PEDIDO and CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA";

                // Billing is detected by TICKET_VENDA, the same test GetQuery uses for Faturado.
                if (_manager.SqlQueryUniq($"select count(0) from LOJA_PEDIDO where {where} and TICKET_VENDA is not null", Loja, new PairColumnValue("PEDIDO", numeroPedido)).ToInt32() > 0)
                    throw new DataAccessLayerException("Esta pré-venda não pode ser reaberta, pois já foi faturada.");

                var dq = new DataQuery("LOJA_PEDIDO");
                dq.AddColumnItem(new PairColumnValue("DIGITACAO_ENCERRADA", false));
                dq.AddColumnItem(new PairColumnValue("SUSPENSO", false));
                dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)entities.StatusPedido.Aberto));
                // Moving DATA to today means the order then passes later ValidaData checks and the
                // daily stock reservation filter.
                dq.AddColumnItem(new PairColumnValue("DATA", DateTime.Today.ToSqlString()));
                dq.AddColumnItem(new PairColumnValue("TERMINAL", _manager.Config.Terminal));
                dq.AddWhereItem(new PairColumnValue("PEDIDO", numeroPedido.ToInt32()), Conditional.Equal, Logical.And);
                dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
                _manager.SqlExecute(dq.UpdateString());

                // The lowest seller ID becomes the current seller. When the order has no seller
                // row the result is null.
                IdSaler = _manager.SqlQueryUniq($"select min(ID_VENDEDOR) from LOJA_PEDIDO_VENDEDOR where {where}", Loja, new PairColumnValue("PEDIDO", numeroPedido))?.Trim();
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Writes only the given status through UpdateStatus. It does not do ReOpenOrder's billing
        /// and date checks or its DATA and TERMINAL changes.
        /// </summary>
        public void Reopen(string pedido, entities.StatusPedido statuspedido)
        {
            UpdateStatus(pedido, statuspedido);
        }

        /// <summary>
        /// Cancels the open order and clears the in-memory state only if the overload reports
        /// success.
        /// </summary>
        public bool CancelOrder()
        {
            if (CancelOrder(PedNumber, null))
            {
                CleanOrder();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Recalculates the totals, clears the manager's current payments and payment code, and
        /// marks the header cancelled with the manager code given. Item rows are left as they are.
        /// GetQuery then reports Cancelado for the order. Errors arrive as
        /// DataAccessLayerException.
        /// </summary>
        public bool CancelOrder(string pPedNumber, string gerente)
        {
            try
            {
                TotPed.SetTotPed();

                // The payment state cleared is the manager's, whichever order number is passed in.
                _manager.Payment.CleanPayments("");
                _manager.Payment.CodPgto = "";

                var dq = new DataQuery("LOJA_PEDIDO");
                dq.AddColumnItem(new PairColumnValue("CANCELADO", true));
                dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)entities.StatusPedido.Cancelado));
                dq.AddColumnItem(new PairColumnValue("CANCELADO_PELO_GERENTE", gerente));
                dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
                dq.AddWhereItem(new PairColumnValue("PEDIDO", pPedNumber.ToInt32()), Conditional.Equal, Logical.And);
                dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
                _manager.SqlExecute(dq.UpdateString());

                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Stores totals computed by TotPed after SetTotPed. QTDE_TOTAL is sold minus exchanged
        /// units, and VALOR_TOTAL is the net total minus the payment-method discount. Example:
        /// QtdeTotal 5, QtdeTroca 1, ValorTotLiq 200 and ValorDescForma 10 give QTDE_TOTAL 4,
        /// VALOR_TOTAL 190 and DESCONTO_PGTO 10.
        /// </summary>
        private void AtualizaTotais(string pedido)
        {
            TotPed.SetTotPed();

            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddColumnItem(new PairColumnValue("QTDE_TOTAL", (int)(TotPed.QtdeTotal - TotPed.QtdeTroca)));
            dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", (decimal)(TotPed.ValorTotLiq - TotPed.ValorDescForma)));
            dq.AddColumnItem(new PairColumnValue("ACRESCIMO", (decimal)TotPed.ValorAcresOper));
            dq.AddColumnItem(new PairColumnValue("DESCONTO_PGTO", (decimal)TotPed.ValorDescForma));
            dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Refreshes the totals of the order numbered in the manager's current Pedido, not
        /// necessarily this instance's PedNumber.
        /// </summary>
        public void UpdateTotOrder(bool updatepgto = true)
        {
            AtualizaTotais(_manager.Pedido.PedNumber);
        }

        /// <summary>
        /// Same as AtualizaTotais but for an explicit order, with TotPed computed by SetTotPedTEF.
        /// It does not write ACRESCIMO or DATA_PARA_TRANSFERENCIA.
        /// </summary>
        public void UpdateTotOrderTEF(bool updatepgto, string pedido)
        {
            TotPed.SetTotPedTEF(pedido);

            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddColumnItem(new PairColumnValue("QTDE_TOTAL", (int)(TotPed.QtdeTotal - TotPed.QtdeTroca)));
            dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", (decimal)(TotPed.ValorTotLiq - TotPed.ValorDescForma)));
            dq.AddColumnItem(new PairColumnValue("DESCONTO_PGTO", (decimal)TotPed.ValorDescForma));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Marks the open order closed with status Concluido and the customer's CPF, refreshes its
        /// totals, then clears the in-memory state.
        /// </summary>
        public bool CloseOrder(string cpf)
        {
            try
            {
                // Only digits are kept. A blank CPF is written as given.
                if (!string.IsNullOrWhiteSpace(cpf))
                    cpf = Regex.Replace(cpf, @"[^\d]", "");

                var dq = new DataQuery("LOJA_PEDIDO");
                dq.AddColumnItem(new PairColumnValue("DIGITACAO_ENCERRADA", true));
                dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)entities.StatusPedido.Concluido));
                dq.AddColumnItem(new PairColumnValue("CPF_CGC", cpf));
                dq.AddWhereItem(new PairColumnValue("PEDIDO", PedNumber.ToInt32()), Conditional.Equal, Logical.And);
                dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
                _manager.SqlExecute(dq.UpdateString());

                // Clearing comes after this step because UpdateTotOrder reads the number from the
                // manager's current Pedido, which may be this same instance.
                UpdateTotOrder();
                CleanOrder();

                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Takes the next pre-sale sequential, stores it on the manager's current order and marks
        /// that order suspended and closed with status Suspenso. It then clears this instance's
        /// state and returns the sequential.
        /// </summary>
        public string TransformaPedidoEmPreVenda(int id)
        {
            // The store counter is advanced here, before the order update, so the number is taken
            // even if the update fails.
            var sequencial = GetNextSequencialPreVenda(id);

            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddColumnItem(new PairColumnValue("SEQUENCIAL_PRE_VENDA", sequencial));
            dq.AddColumnItem(new PairColumnValue("SUSPENSO", true));
            dq.AddColumnItem(new PairColumnValue("DIGITACAO_ENCERRADA", true));
            dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)entities.StatusPedido.Suspenso));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", _manager.Pedido.PedNumber.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);

            try
            {
                _manager.SqlExecute(dq.UpdateString());
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }

            CleanOrder();
            return sequencial;
        }

        public string TransformaPedidoEmPreVenda2()
        {
            return TransformaPedidoEmPreVenda(0);
        }

        public string GetNextSequencialPreVenda()
        {
            return GetNextSequencialPreVenda(0);
        }

        /// <summary>
        /// Sequencial de pré-venda da loja (LOJAS_VAREJO.SEQUENCIA_PRE_VENDA), saltando os já usados.
        /// </summary>
        private string GetNextSequencialPreVenda(int id)
        {
            // Reads the store's counter (null counts as 0) and adds 1. Numbers already used by
            // orders of the store are skipped. The result is stored back and returned as 10
            // zero-padded digits. Example: counter 0000000007 with 0000000008 already used gives
            // 0000000009. Calling the public overload also advances the counter.
            int sequencial = _manager.SqlQueryUniq("select isnull(SEQUENCIA_PRE_VENDA, '0') from LOJAS_VAREJO where CODIGO_FILIAL = @CODIGO_FILIAL_LOJA", Loja).ToInt32(0) + 1;

            // Existing values are compared in the same 10-digit padded form that is written.
            while (!string.IsNullOrEmpty(_manager.SqlQueryUniq("select SEQUENCIAL_PRE_VENDA from LOJA_PEDIDO where SEQUENCIAL_PRE_VENDA = @SEQUENCIAL_PRE_VENDA and CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA",
                Loja, new PairColumnValue("SEQUENCIAL_PRE_VENDA", sequencial.ToString().PadLeft(10, '0')))))
                sequencial++;

            // The counter is updated only for this store's row.
            var dq = new DataQuery("LOJAS_VAREJO");
            dq.AddColumnItem(new PairColumnValue("SEQUENCIA_PRE_VENDA", sequencial.ToString().PadLeft(10, '0')));
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL", CodLoja));
            _manager.SqlExecute(dq.UpdateString());

            return sequencial.ToString().PadLeft(10, '0');
        }

        #endregion

        #region Itens

        /// <summary>
        /// Registers the seller for the open order, throwing when that is impossible. It hands the
        /// item to the helper before any stock check reads it, and rejects items with a zero price.
        /// </summary>
        private bool ValidaPreco(IPedidoProduto pItem)
        {
            if (!OpenOrderSaler())
                throw new DataAccessLayerException("Erro ao inserir o vendedor para o item do Pedido!");

            _pItemPed.Item = pItem;

            if (pItem.PrecoProduto == 0)
                throw new DataAccessLayerException("Não é possível inserir o produto! O produto está sem preço.");
            return true;
        }

        /// <summary>
        /// Adds an item. Unless it is an exchange, the stock is checked first for one unit when
        /// BloqueiaEstoque is on. After the helper inserts the item, the order totals are stored
        /// again. Every error, including business ones, reaches the caller as
        /// DataAccessLayerException with its message.
        /// </summary>
        public bool InsertItem(IPedidoProduto pItem, bool pTroca)
        {
            try
            {
                ValidaPreco(pItem);

                bool retorno;
                // Exchanges return stock, so they skip the availability check.
                if (_manager.Config.BloqueiaEstoque && !pTroca)
                {
                    if (!validEstoque(1, false))
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                }
                // The helper works on the Item that ValidaPreco assigned.
                retorno = _pItemPed.InsertItem(pTroca);

                // The totals are stored after each insertion, so QTDE_TOTAL and VALOR_TOTAL follow
                // the items.
                UpdateTotOrder();
                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as InsertItem, with the gift flag passed on to the helper.
        /// </summary>
        public bool InsertItem(IPedidoProduto pItem, bool pTroca, bool brinde)
        {
            try
            {
                ValidaPreco(pItem);

                if (_manager.Config.BloqueiaEstoque && !pTroca)
                {
                    if (!validEstoque(1, false))
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                }
                var retorno = _pItemPed.InsertItem(pTroca, brinde);

                UpdateTotOrder();
                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Item autorizado pelo gerente: entra sem a verificação de estoque.
        /// </summary>
        public bool InsertItemGerenteValidado(IPedidoProduto pItem, bool gerenteValidado, bool pTroca)
        {
            // When gerenteValidado is false, this behaves like InsertItem.
            try
            {
                ValidaPreco(pItem);

                // The stock check is skipped when the manager authorized the item, when
                // BloqueiaEstoque is off, or when the item is an exchange.
                if (!gerenteValidado && _manager.Config.BloqueiaEstoque && !pTroca && !validEstoque(1, false))
                    throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");

                var retorno = _pItemPed.InsertItem(pTroca);

                UpdateTotOrder();
                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Product vouchers skip the stock check. The price check and the totals refresh still
        /// apply.
        /// </summary>
        public bool InsertValeProdutoItem(IPedidoProduto pItem, bool pTroca, bool brinde)
        {
            try
            {
                ValidaPreco(pItem);

                var retorno = _pItemPed.InsertValeProdutoItem(pTroca);

                UpdateTotOrder();
                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// OMNI items skip the stock check and go through the helper's OMNI insert.
        /// </summary>
        public bool InsertItemOMNI(IPedidoProduto pItem, bool pTroca)
        {
            try
            {
                ValidaPreco(pItem);

                var retorno = _pItemPed.InsertItemOMNI(pTroca);

                UpdateTotOrder();
                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Removal assigns the helper's Item directly, without the seller and price checks, and
        /// then stores the totals again.
        /// </summary>
        public void RemoveItem(IPedidoProduto pItem)
        {
            try
            {
                _pItemPed.Item = pItem;
                _pItemPed.RemoveItem();

                UpdateTotOrder();
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Passes the edited fields to the helper. Totals are not refreshed here.
        /// </summary>
        public void UpdateItem(entities.ItemPedido item)
        {
            try
            {
                _pItemPed.UpdateItem(item.Item, item.Produto?.Codigo, item.Quantidade, item.PercentualDesconto, item.PrecoOriginal, item.DescontoUnitario);
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Cancels an item by number and refreshes totals through the manager's current Pedido.
        /// </summary>
        public void Cancel(string pItem)
        {
            try
            {
                // The number is parsed as a 16-bit integer. Non-numeric text or values above 32767
                // throw and arrive as DataAccessLayerException.
                _pItemPed.Cancel(Convert.ToInt16(pItem));
                _manager.Pedido.UpdateTotOrder();
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Saldo do tamanho em ESTOQUE_PRODUTOS menos o que está em pedidos do dia ainda não faturados.
        /// </summary>
        private bool validEstoque(double qtde, bool excludeCurrentOrder)
        {
            // Computes the stock balance for the item's product, color and size. The result is the
            // sum of the store's ES{size} column, minus positive, non-cancelled quantities on
            // today's unbilled and uncancelled orders of this store (optionally leaving the
            // current order out), minus PesquisaEstoqueLoja. It returns whether that balance
            // covers qtde.
            var tamanho = _pItemPed.Item.TamProduto.ToInt32(0);
            // A size outside 1 to 48 counts as no stock. Only integers in that range are placed
            // into the column name.
            if (tamanho < 1 || tamanho > 48)
                return false;

            // When the current order is included, its own items already count as reserved.
            var query = $@"
                    select isnull((select sum(ep.ES{tamanho})
                                from ESTOQUE_PRODUTOS ep (nolock)
                                    join LOJAS_VAREJO lv (nolock) on lv.FILIAL = ep.FILIAL
                                where lv.CODIGO_FILIAL = @CODIGO_FILIAL_LOJA
                                    and ep.PRODUTO = @PRODUTO
                                    and ep.COR_PRODUTO = @COR_PRODUTO), 0)
                         - isnull((select sum(pp.QTDE)
                                from LOJA_PEDIDO_PRODUTO pp (nolock)
                                    join LOJA_PEDIDO lp (nolock) on lp.PEDIDO = pp.PEDIDO and lp.CODIGO_FILIAL_ORIGEM = pp.CODIGO_FILIAL_ORIGEM
                                where pp.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA
                                    and pp.PRODUTO = @PRODUTO
                                    and pp.COR_PRODUTO = @COR_PRODUTO
                                    and pp.TAMANHO = @TAMANHO
                                    and pp.CANCELADO = 0 and pp.QTDE > 0
                                    and lp.TICKET_VENDA is null and lp.CANCELADO = 0
                                    and lp.DATA = @DATA
                                    {(excludeCurrentOrder ? "and pp.PEDIDO <> @PEDIDO" : string.Empty)}), 0)";

            // Example: ES stock 5, 3 units reserved today and PesquisaEstoqueLoja 1 give 1, so a
            // request for one unit passes.
            int estoque = _manager.SqlQueryUniq(query, Loja, new PairColumnValue("PRODUTO", _pItemPed.Item.Produto), new PairColumnValue("COR_PRODUTO", _pItemPed.Item.CorProduto),
                new PairColumnValue("TAMANHO", tamanho), new PairColumnValue("DATA", DateTime.Today), new PairColumnValue("PEDIDO", PedNumber)).ToInt32(0) - PesquisaEstoqueLoja;

            // Reset so that an adjustment applies to a single check.
            PesquisaEstoqueLoja = 0;

            return estoque >= qtde;
        }

        /// <summary>
        /// Replaces the helper's Item with the given product before checking, which affects later
        /// helper calls.
        /// </summary>
        public bool validEstoque(int v1, bool v2, IPedidoProduto numero)
        {
            _pItemPed.Item = numero;
            return validEstoque((double)v1, v2);
        }

        /// <summary>
        /// Flags every line of that order and store that carries the barcode, not just one line.
        /// </summary>
        public void SetMarcadoTroca(string pedido, string filial, string codigobarra)
        {
            var dq = new DataQuery("LOJA_PEDIDO_PRODUTO");
            dq.AddColumnItem(new PairColumnValue("MARCADO_TROCA", true));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", filial), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_BARRA", codigobarra), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Reprices one order line from a price table. The operation is the one given or, when
        /// blank, the order's own operation, and the table comes from that operation. The product
        /// is found by barcode and priced, then the line gets PRECO_LIQUIDO as price minus discount
        /// together with DESCONTO_ITEM. Example: price 100 and discount 15 store 85 and 15. Totals
        /// are not refreshed here.
        /// </summary>
        public void GetPrecoOperacao(string codigoOperacao, entities.ItemPedido item)
        {
            // The item's own order number is used first, with the open order's number as the
            // fallback.
            var operacao = string.IsNullOrWhiteSpace(codigoOperacao)
                ? _manager.SqlQueryUniq("select OPERACAO_VENDA from LOJA_PEDIDO where CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO", Loja, new PairColumnValue("PEDIDO", item.PedidoNumero ?? PedNumber))
                : codigoOperacao;
            // The price table is resolved from the operation and not read from the order's
            // CODIGO_TAB_PRECO.
            var tabela = _manager.SqlQueryUniq("select CODIGO_TAB_PRECO from LOJA_OPERACOES_VENDA where OPERACAO_VENDA = @OPERACAO_VENDA", new PairColumnValue("OPERACAO_VENDA", operacao))?.TrimEnd();

            var produto = new PedidoProduto(_manager);
            if (!produto.GetProdBipado(item.CodigoBarras))
                throw new BusinessException($"Produto '{item.CodigoBarras}' não encontrado.");
            produto.GetPrecoProd(tabela);

            // The product's price and discount fields are cast to decimal before the line is
            // written.
            var preco = (decimal)produto.PrecoProduto;
            var desconto = (decimal)produto.DescPrecoItem;

            var dq = new DataQuery("LOJA_PEDIDO_PRODUTO");
            dq.AddColumnItem(new PairColumnValue("PRECO_LIQUIDO", preco - desconto));
            dq.AddColumnItem(new PairColumnValue("DESCONTO_ITEM", desconto));
            dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", (item.PedidoNumero ?? PedNumber).ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("ITEM", item.Item), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        #endregion

        #region Alterações do pedido

        /// <summary>
        /// Starts an update of one order header in the current store. Callers add the columns to
        /// set.
        /// </summary>
        private DataQuery UpdatePedido(string pedido)
        {
            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
            return dq;
        }

        /// <summary>
        /// Keeps the first operation an order had in OPERACAO_VENDA_ORIGINAL. Example: current 10
        /// with no original, switched to 20, gives original 10 and current 20. A later switch to 30
        /// keeps original 10. A blank code then restores 10 and clears the original.
        /// </summary>
        public void AlterarOperacaoVenda(string codigoOperacao, string pedido)
        {
            var where = "CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA and PEDIDO = @PEDIDO";
            var atual = _manager.SqlQueryUniq($"select OPERACAO_VENDA from LOJA_PEDIDO where {where}", Loja, new PairColumnValue("PEDIDO", pedido))?.TrimEnd();
            var original = _manager.SqlQueryUniq($"select OPERACAO_VENDA_ORIGINAL from LOJA_PEDIDO where {where}", Loja, new PairColumnValue("PEDIDO", pedido))?.TrimEnd();

            // The price table always follows whichever operation ends up written.
            var dq = UpdatePedido(pedido);
            // A blank code means restore the original.
            if (string.IsNullOrWhiteSpace(codigoOperacao))
            {
                codigoOperacao = original;
                dq.AddColumnItem(new PairColumnValue("OPERACAO_VENDA_ORIGINAL", null));
            }
            else if (string.IsNullOrWhiteSpace(original))
                dq.AddColumnItem(new PairColumnValue("OPERACAO_VENDA_ORIGINAL", atual));

            dq.AddColumnItem(new PairColumnValue("OPERACAO_VENDA", codigoOperacao));
            dq.AddColumnItem(new PairColumnValue("CODIGO_TAB_PRECO", _manager.SqlQueryUniq("select CODIGO_TAB_PRECO from LOJA_OPERACOES_VENDA where OPERACAO_VENDA = @OPERACAO_VENDA", new PairColumnValue("OPERACAO_VENDA", codigoOperacao))?.TrimEnd()));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Finds the customer by CPF and throws when none is found. Only CODIGO_CLIENTE changes;
        /// CPF_CGC on the order is left as it was.
        /// </summary>
        public void AlteraClientePedido(string cpf, string pedido)
        {
            var cliente = new Cliente(_manager).GetByCPF(cpf);

            if (cliente == null)
                throw new BusinessException($"Não foi possível alterar o cliente da pre-venda, porque o cliente com o CPF '{cpf}' não pôde ser encontrado.");

            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", cliente.Codigo));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Keeps only digits in the CPF, as CloseOrder does. A blank value is written as given.
        /// </summary>
        public void UpdateCPF(entities.Pedido pedido, string cpf)
        {
            if (!string.IsNullOrWhiteSpace(cpf))
                cpf = Regex.Replace(cpf, @"[^\d]", "");

            var dq = UpdatePedido(pedido.Numero);
            dq.AddColumnItem(new PairColumnValue("CPF_CGC", cpf));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Writes the status with matching flags. CANCELADO follows Cancelado, SUSPENSO follows
        /// Suspenso, and DIGITACAO_ENCERRADA is set for every status except Aberto. Example:
        /// Concluido gives 0, 0, 1 and Aberto gives 0, 0, 0. TICKET_VENDA is not touched, and
        /// GetQuery derives Faturado from that column.
        /// </summary>
        public void UpdateStatus(string pedido, entities.StatusPedido statuspedido)
        {
            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("LX_STATUS_PEDIDO", (int)statuspedido));
            dq.AddColumnItem(new PairColumnValue("CANCELADO", statuspedido == entities.StatusPedido.Cancelado));
            dq.AddColumnItem(new PairColumnValue("SUSPENSO", statuspedido == entities.StatusPedido.Suspenso));
            dq.AddColumnItem(new PairColumnValue("DIGITACAO_ENCERRADA", statuspedido != entities.StatusPedido.Aberto));
            dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            _manager.SqlExecute(dq.UpdateString());
        }

        public void UpdateStatusPedido(entities.Pedido pedidoOrigem)
        {
            UpdateStatus(pedidoOrigem.Numero, pedidoOrigem.Status);
        }

        /// <summary>
        /// Writes each OMNI item's status, cancellation reason and cancelled flag. Regular items
        /// are skipped, and an order with null Itens writes nothing.
        /// </summary>
        public void UpdateStatusPedidoItemOmni(entities.Pedido pedidoOrigem)
        {
            foreach (var item in pedidoOrigem.Itens?.Where(a => a.ItemOMNI) ?? Enumerable.Empty<entities.ItemPedido>())
            {
                var dq = new DataQuery("LOJA_PEDIDO_PRODUTO_OMNI");
                dq.AddColumnItem(new PairColumnValue("STATUSOMNI", (int)item.status));
                dq.AddColumnItem(new PairColumnValue("MOTIVO_CANCELAMENTO", item.motivoCancelamento));
                dq.AddColumnItem(new PairColumnValue("CANCELADO", item.status == entities.StatusOMNI.Cancelado));
                dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
                dq.AddWhereItem(new PairColumnValue("PEDIDO", pedidoOrigem.Numero.ToInt32()), Conditional.Equal, Logical.And);
                // The order's own store is used when it is set, so OMNI orders from another store
                // can be updated.
                dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", pedidoOrigem.Filial?.Codigo ?? CodLoja), Conditional.Equal, Logical.And);
                dq.AddWhereItem(new PairColumnValue("ITEM", item.Item), Conditional.Equal);
                _manager.SqlExecute(dq.UpdateString());
            }
        }

        public void UpdateFilialDestino(string pedido, string filialdestino)
        {
            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("FILIAL_DESTINO", filialdestino));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Once the flag is set, the order drops out of GetPedidosImpressaoOMNI.
        /// </summary>
        public void SetImpressoOMNI(string pedido, string codigoFilial)
        {
            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddColumnItem(new PairColumnValue("IMPRESSO_OMNI", true));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", codigoFilial ?? CodLoja), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Only TIPO_PEDIDO changes, to PreVenda.
        /// </summary>
        public void SetTipoPedido(string pedido)
        {
            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("TIPO_PEDIDO", (int)entities.TipoPedido.PreVenda));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Sets only COD_FORMA_PGTO back to the same value InsertPedido writes.
        /// </summary>
        public void UpdateTipoLojaPedido(string numero)
        {
            // Without a session, the store code comes from the POS.Filial.Codigo parameter instead
            // of the session configuration.
            string codigoFilial = _manager.Context?.Session == null
                ? new Config(_manager).GetParametro("POS.Filial.Codigo")?.ValorAtual
                : CodLoja;

            var dq = new DataQuery("LOJA_PEDIDO");
            dq.AddColumnItem(new PairColumnValue("COD_FORMA_PGTO", "##"));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", numero.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", codigoFilial), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Moves the order to this terminal, which changes which terminal-based lists include it.
        /// </summary>
        public void AlteraTerminal(string numero)
        {
            var dq = UpdatePedido(numero);
            dq.AddColumnItem(new PairColumnValue("TERMINAL", _manager.Config.Terminal));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Changes only the header's seller. LOJA_PEDIDO_VENDEDOR and the item links are untouched.
        /// </summary>
        public void RefreshVendedor(string pedido, string vendedor)
        {
            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("VENDEDOR", vendedor));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Changes OPERADOR, the column that the seller and VendedorVenda filters in GetQueryAll
        /// test.
        /// </summary>
        public void RefreshOperador(string pedido, string vendedor)
        {
            var dq = UpdatePedido(pedido);
            dq.AddColumnItem(new PairColumnValue("OPERADOR", vendedor));
            _manager.SqlExecute(dq.UpdateString());
        }

        public void SetOperator(string codigo, string codigoOperador)
        {
            RefreshOperador(codigo, codigoOperador);
        }

        /// <summary>
        /// Stores the entity's discount, surcharge and total as given, without recalculating them.
        /// </summary>
        public void UpdateDescontoPedido(entities.Pedido pedido)
        {
            var dq = UpdatePedido(pedido.Numero);
            dq.AddColumnItem(new PairColumnValue("DESCONTO", pedido.Desconto));
            dq.AddColumnItem(new PairColumnValue("ACRESCIMO", pedido.Acrescimo));
            dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", pedido.Total));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Stores the discount, total and loyalty discount as given, without recalculating them.
        /// </summary>
        public void UpdateDescontoFidelidadePedido(entities.Pedido pedidio)
        {
            var dq = UpdatePedido(pedidio.Numero);
            dq.AddColumnItem(new PairColumnValue("DESCONTO", pedidio.Desconto));
            dq.AddColumnItem(new PairColumnValue("VALOR_TOTAL", pedidio.Total));
            dq.AddColumnItem(new PairColumnValue("DESCONTO_FIDELIDADE", pedidio.DescontoFidelidade));
            _manager.SqlExecute(dq.UpdateString());
        }

        public void UpdateSlipDesconto(entities.Pedido pedido)
        {
            var dq = UpdatePedido(pedido.Numero);
            dq.AddColumnItem(new PairColumnValue("SLIPDESCONTO", pedido.SlipDesconto));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Setting a new pin code also resets the printed flag so the new code is printed again.
        /// </summary>
        public void UpdatePinCode(entities.Pedido pedido)
        {
            var dq = UpdatePedido(pedido.Numero);
            dq.AddColumnItem(new PairColumnValue("PINCODE", pedido.PinCode));
            dq.AddColumnItem(new PairColumnValue("PINCODEIMPRESSO", false));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Marks the pin as printed only when the stored pin still equals the one given.
        /// </summary>
        public void UpdatePinCodeImpressa(entities.Pedido pedido, string pincode)
        {
            var dq = UpdatePedido(pedido.Numero);
            dq.AddColumnItem(new PairColumnValue("PINCODEIMPRESSO", true));
            dq.AddWhereItem(new PairColumnValue("PINCODE", pincode), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Registers the seller on the order if needed and points one regular item at that seller's
        /// ID.
        /// </summary>
        public void ChangeVendorItem(entities.Pedido pedido, entities.ItemPedido itemPedido, entities.Vendedor vendedor)
        {
            var idVendedor = GarantirVendedor(pedido.Numero, vendedor.Codigo);

            var dq = new DataQuery("LOJA_PEDIDO_PRODUTO");
            dq.AddColumnItem(new PairColumnValue("ID_VENDEDOR", idVendedor.ToInt32()));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.Numero.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("ITEM", itemPedido.Item), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Sets the header seller and then points every regular item of the order at that seller's
        /// ID.
        /// </summary>
        public void ChangeVendorsPedido(entities.Pedido pedido, entities.Vendedor vendedor)
        {
            RefreshVendedor(pedido.Numero, vendedor.Codigo);

            var idVendedor = GarantirVendedor(pedido.Numero, vendedor.Codigo);

            // Previous seller rows remain in LOJA_PEDIDO_VENDEDOR until RemoveVendorItem runs.
            var dq = new DataQuery("LOJA_PEDIDO_PRODUTO");
            dq.AddColumnItem(new PairColumnValue("ID_VENDEDOR", idVendedor.ToInt32()));
            dq.AddWhereItem(new PairColumnValue("PEDIDO", pedido.Numero.ToInt32()), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Retira de LOJA_PEDIDO_VENDEDOR os vendedores que já não têm itens no pedido.
        /// </summary>
        public void RemoveVendorItem(entities.Pedido pedido)
        {
            // Deletes seller rows that are neither the header's seller nor referenced by any
            // regular item. It is meant to run after the seller changes above. OMNI items are not
            // considered.
            _manager.SqlExecute(@"delete pv from LOJA_PEDIDO_VENDEDOR pv
                    where pv.PEDIDO = @PEDIDO and pv.CODIGO_FILIAL_ORIGEM = @CODIGO_FILIAL_LOJA
                        and pv.VENDEDOR <> (select VENDEDOR from LOJA_PEDIDO lp where lp.PEDIDO = pv.PEDIDO and lp.CODIGO_FILIAL_ORIGEM = pv.CODIGO_FILIAL_ORIGEM)
                        and not exists (select 1 from LOJA_PEDIDO_PRODUTO pp where pp.PEDIDO = pv.PEDIDO and pp.CODIGO_FILIAL_ORIGEM = pv.CODIGO_FILIAL_ORIGEM and pp.ID_VENDEDOR = pv.ID_VENDEDOR)",
                Loja, new PairColumnValue("PEDIDO", pedido.Numero));
        }

        /// <summary>
        /// Header seller only. The item links and seller rows are untouched.
        /// </summary>
        public void ChangeVendor(entities.Pedido pedido, entities.Vendedor vendedor)
        {
            RefreshVendedor(pedido.Numero, vendedor.Codigo);
        }

        /// <summary>
        /// Copies the NF-e key of the origin ticket into the LOJA_VENDA_TROCA rows of the new
        /// ticket, both in codigofilial. It always returns true.
        /// </summary>
        public bool SetTicketTroca(string tickettroca, string ticket, string codigofilial)
        {
            // When no key is found, the result may be empty and is written as is.
            var chave = _manager.SqlQueryUniq(@"select top 1 i.CHAVE_NFE
                    from LOJA_VENDA_PGTO d (nolock)
                        join LOJA_NOTA_FISCAL i (nolock) on d.CODIGO_FILIAL = i.CODIGO_FILIAL and d.NUMERO_FISCAL_VENDA = i.NF_NUMERO and d.SERIE_NF_SAIDA = i.SERIE_NF
                        join LOJA_VENDA a (nolock) on d.CODIGO_FILIAL = a.CODIGO_FILIAL and d.TERMINAL = a.TERMINAL and d.LANCAMENTO_CAIXA = a.LANCAMENTO_CAIXA
                    where a.TICKET = @TICKET and a.CODIGO_FILIAL = @CODIGO_FILIAL", new PairColumnValue("TICKET", tickettroca), new PairColumnValue("CODIGO_FILIAL", codigofilial));

            var dq = new DataQuery("LOJA_VENDA_TROCA");
            dq.AddColumnItem(new PairColumnValue("CHAVE_NFE_REFERENCIADA", chave));
            dq.AddWhereItem(new PairColumnValue("TICKET", ticket), Conditional.Equal, Logical.And);
            dq.AddWhereItem(new PairColumnValue("CODIGO_FILIAL", codigofilial), Conditional.Equal);
            _manager.SqlExecute(dq.UpdateString());
            return true;
        }

        /// <summary>
        /// Crédito do cliente pelo valor informado, lançado como vale (LOJA_PEDIDO_PGTO tipo 'V') do pedido.
        /// </summary>
        public void CreateCustomerCredit(entities.Pedido pedido, decimal valor)
        {
            var dq = new DataQuery("LOJA_CLIENTE_CREDITO");
            // The order's customer code may be null when the order has none.
            dq.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", pedido.Cliente?.Codigo, true));
            dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL", CodLoja, true));
            dq.AddColumnItem(new PairColumnValue("PEDIDO", pedido.Numero.ToInt32(), true));
            dq.AddColumnItem(new PairColumnValue("VALOR", valor));
            dq.AddColumnItem(new PairColumnValue("DATA", DateTime.Now.ToSqlString()));
            _manager.SqlExecute(dq.InsertString());
        }

        /// <summary>
        /// Works on the manager's current order. It takes the amount still open (Total minus Pago)
        /// and applies the highest DESCONTO_PGTO percentage for the configured operation and
        /// current payment code. Example: total 200, paid 50 and 10% give 0.9 × 150 = 135. Nothing
        /// is written.
        /// </summary>
        public decimal CreatePriceDiscount()
        {
            var entidade = _manager.Pedido.Get(_manager.Pedido.PedNumber);
            decimal total = entidade.Total - entidade.Pago;

            var desconto = _manager.SqlQueryUniq(@"select isnull(max(DESCONTO_PGTO), 0) from LOJA_OPERACOES_PGTOS
                    where OPERACAO_VENDA = @OPERACAO_VENDA and COD_FORMA_PGTO = @COD_FORMA_PGTO",
                new PairColumnValue("OPERACAO_VENDA", _manager.Config.CodOperacao), new PairColumnValue("COD_FORMA_PGTO", _manager.Payment.CodPgto)).ToDecimal(0m);

            return ((100 - desconto) / 100) * total;
        }

        /// <summary>
        /// Ticket de origem da troca: venda existente na filial e não cancelada.
        /// </summary>
        public bool ValidaTicketTroca(string tickettroca, string codigofilial)
        {
            // A ticket qualifies only if it exists in that store and has no cancellation date.
            return _manager.SqlQueryUniq(@"select count(0) from LOJA_VENDA (nolock)
                    where TICKET = @TICKET and CODIGO_FILIAL = @CODIGO_FILIAL
                        and DATA_HORA_CANCELAMENTO is null", new PairColumnValue("TICKET", tickettroca), new PairColumnValue("CODIGO_FILIAL", codigofilial)).ToInt32(0) > 0;
        }

        /// <summary>
        /// Checks only sale tickets of this store, unlike validateBoleta, which also checks orders.
        /// </summary>
        public void ValidarTicketPersonalizado(string ticket)
        {
            if (_manager.SqlQueryUniq("select count(0) from LOJA_VENDA (nolock) where TICKET = @TICKET and CODIGO_FILIAL = @CODIGO_FILIAL_LOJA", Loja, new PairColumnValue("TICKET", ticket)).ToInt32() > 0)
                throw new BusinessException($"Este número de boleta ({ticket}) já foi utilizado em tickets. ");
        }

        #endregion

        #region Pedidos externos e faturamento

        /// <summary>
        /// Creates a local order from an external one. The header comes from GetNextPed and
        /// InsertPedido, which also register the seller and fill IdSaler. Each origin item is
        /// inserted with its own price and discount, not one from a price table, and then totals
        /// are stored for the new number. PedNumber stays on the new order afterwards.
        /// </summary>
        private bool AbrirPedidoExterno(entities.Pedido pedidoOrigem, bool omni)
        {
            PedNumber = GetNextPed();

            // The origin's seller is used when present, else the configured one. PEDIDO_OMNI takes
            // the origin's OMNI number or, when that is null, the origin's own number.
            InsertPedido(PedNumber, pedidoOrigem.Cliente?.Codigo, pedidoOrigem.Vendedor?.Codigo ?? _manager.Config.CodVendedor,
                pedidoOrigem.PedidoOMNI ?? pedidoOrigem.Numero, pedidoOrigem.FilialOMNI);

            int sequencia = 0;
            // A barcode that is not found throws after the header has already been inserted.
            foreach (var item in pedidoOrigem.Itens ?? new List<entities.ItemPedido>())
            {
                var produto = new PedidoProduto(_manager);
                if (!produto.GetProdBipado(item.CodigoBarras))
                    throw new BusinessException($"Produto '{item.CodigoBarras}' não encontrado.");

                // In OMNI mode, items not yet imported go to the OMNI table with status Pendente.
                // All other items go straight to the regular item table.
                var itemOmni = omni && !item.importadoOMNI;
                var dq = new DataQuery(itemOmni ? "LOJA_PEDIDO_PRODUTO_OMNI" : "LOJA_PEDIDO_PRODUTO");
                dq.AddColumnItem(new PairColumnValue("PEDIDO", PedNumber.ToInt32()));
                dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL_ORIGEM", CodLoja));
                // Items are numbered from 1 in the origin list's order.
                dq.AddColumnItem(new PairColumnValue("ITEM", ++sequencia));
                // The seller ID registered by InsertPedido is used, with 1 passed as the fallback
                // to ToInt32.
                dq.AddColumnItem(new PairColumnValue("ID_VENDEDOR", IdSaler.ToInt32(1)));
                dq.AddColumnItem(new PairColumnValue("CODIGO_BARRA", produto.Barra));
                dq.AddColumnItem(new PairColumnValue("PRODUTO", produto.Produto));
                dq.AddColumnItem(new PairColumnValue("COR_PRODUTO", produto.CorProduto));
                dq.AddColumnItem(new PairColumnValue("TAMANHO", produto.TamProduto.ToInt32(0)));
                // At least one unit is stored, negated for exchanges. Example: Quantidade 0 with
                // Troca gives -1.
                dq.AddColumnItem(new PairColumnValue("QTDE", item.Troca ? -Math.Max(1, item.Quantidade) : Math.Max(1, item.Quantidade)));
                dq.AddColumnItem(new PairColumnValue("PRECO_LIQUIDO", item.PrecoLiquido));
                dq.AddColumnItem(new PairColumnValue("DESCONTO_ITEM", item.DescontoUnitario));
                dq.AddColumnItem(new PairColumnValue("CANCELADO", false));
                if (itemOmni)
                    dq.AddColumnItem(new PairColumnValue("STATUSOMNI", (int)entities.StatusOMNI.Pendente));
                dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
                _manager.SqlExecute(dq.InsertString());
            }

            // The TEF variant takes the order number explicitly, which does not depend on the
            // manager's current Pedido.
            UpdateTotOrderTEF(false, PedNumber);
            return true;
        }

        /// <summary>
        /// Abre na loja um pedido vindo de outro canal (omni), com os itens a separar em LOJA_PEDIDO_PRODUTO_OMNI.
        /// </summary>
        public bool OpenOrderExterna(entities.Pedido pedidoOrigem)
        {
            return AbrirPedidoExterno(pedidoOrigem, true);
        }

        /// <summary>
        /// Abre na loja um pedido do e-commerce, com os itens gravados diretamente no pedido.
        /// </summary>
        public bool OpenOrderExternaEcon(entities.Pedido pedidoOrigem)
        {
            return AbrirPedidoExterno(pedidoOrigem, false);
        }

        /// <summary>
        /// Gera o ticket de venda (LOJA_VENDA) do pedido pela procedure da retaguarda.
        /// </summary>
        public void GenerateTicket(string pedido, string terminal, int gerarNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete)
        {
            GenerateTicket(pedido, terminal, null, gerarNFE, transportadora, volumes, peso, tipoFrete, InformacaoAdicional, indicaPresencial, frete);
        }

        /// <summary>
        /// A blank custom ticket is sent to the procedure as SQL null. The store is always the
        /// current one.
        /// </summary>
        public void GenerateTicket(string pedido, string terminal, string ticketPersonalizado, int gerarNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete)
        {
            GerarVenda(pedido, CodLoja, terminal, ticketPersonalizado, gerarNFE, transportadora, volumes, peso, tipoFrete, InformacaoAdicional, indicaPresencial, frete);
        }

        private void GerarVenda(string pedido, string codigoFilial, string terminal, string ticketPersonalizado, int gerarNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string informacaoAdicional, bool indicaPresencial, decimal frete)
        {
            // All billing work happens in the LX_GERAR_VENDA_PEDIDO procedure. This class's
            // in-memory state, including PedNumber, is not changed.
            var query = @"exec LX_GERAR_VENDA_PEDIDO
                    @PEDIDO = @PEDIDO,
                    @CODIGO_FILIAL = @CODIGO_FILIAL,
                    @TERMINAL = @TERMINAL,
                    @TICKET = @TICKET,
                    @TIPO_EMISSAO_NFE = @TIPO_EMISSAO_NFE,
                    @TRANSPORTADORA = @TRANSPORTADORA,
                    @VOLUMES = @VOLUMES,
                    @PESO = @PESO,
                    @TIPO_FRETE = @TIPO_FRETE,
                    @INFORMACAO_ADICIONAL = @INFORMACAO_ADICIONAL,
                    @INDICA_PRESENCIAL = @INDICA_PRESENCIAL,
                    @FRETE = @FRETE";

            // Null text arguments become empty strings, except TICKET, which stays null when
            // blank. The presence flag is sent as 1 or 0.
            _manager.SqlExecute(query,
                new PairColumnValue("PEDIDO", pedido ?? string.Empty),
                new PairColumnValue("CODIGO_FILIAL", codigoFilial ?? string.Empty),
                new PairColumnValue("TERMINAL", terminal ?? string.Empty),
                new PairColumnValue("TICKET", string.IsNullOrWhiteSpace(ticketPersonalizado) ? null : ticketPersonalizado),
                new PairColumnValue("TIPO_EMISSAO_NFE", gerarNFE),
                new PairColumnValue("TRANSPORTADORA", transportadora ?? string.Empty),
                new PairColumnValue("VOLUMES", volumes),
                new PairColumnValue("PESO", peso),
                new PairColumnValue("TIPO_FRETE", tipoFrete),
                new PairColumnValue("INFORMACAO_ADICIONAL", informacaoAdicional ?? string.Empty),
                new PairColumnValue("INDICA_PRESENCIAL", indicaPresencial ? 1 : 0),
                new PairColumnValue("FRETE", frete));
        }

        /// <summary>
        /// Fatura o pedido na filial indicada: gera o ticket e a nota fiscal de venda (emissão de NF-e).
        /// </summary>
        public void FaturarPedido(string pedido, string terminal, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete, string codLoja)
        {
            // Billing always sends TIPO_EMISSAO_NFE 1 and no custom ticket. The store given is
            // used, or the current one when it is null.
            GerarVenda(pedido, codLoja ?? CodLoja, terminal, null, 1, transportadora, volumes, peso, tipoFrete, InformacaoAdicional, indicaPresencial, frete);
        }

        #endregion
    }
}
