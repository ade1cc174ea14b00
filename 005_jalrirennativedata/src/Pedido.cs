/*
 * Manages retail pre-sale orders in SQL Server through a shared Manager, covering open, item
 * changes, totals, close, cancel, reopen and queries. Reads go through the C* views, which are
 * filtered to the configured store; ConvertData and GetItens turn the resulting rows into
 * entities. Writes update the RetailOrder and RetailOrderItem tables, joined to the views by ID.
 * PedNumber holds the order currently being edited: OpenOrder or ReOpenOrder sets it, item and
 * total methods act on it, and CloseOrder, CancelOrder and TransformaPedidoEmPreVenda clear it.
 * After each item change, UpdateTotOrder recomputes the totals through TotPed and writes them
 * back.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Configuration;
using System.Data;

using jalriren.data.Data;
using jalriren.data;
using entities = jalriren.entities;

namespace jalriren.nativedata
{
    public partial class Pedido : data.IPedido
    {
        // Referência a classe pai
        private Manager _manager;

        /// <summary>
        /// Number of the order being edited. It is null when no order is open, and OpenedPed reads
        /// it that way. It is set before the insert in OpenOrder and before the update in
        /// ReOpenOrder.
        /// </summary>
        private string _mPedNumber;
        private string _mIdSaler;
        /// <summary>
        /// One-shot quantity that validEstoque subtracts from the stock it computes. Both
        /// validEstoque methods reset it to 0 after every check, so a caller must set it again
        /// before each check that needs it.
        /// </summary>
        private int _mPesquisaEstoqueLoja;
        /// <summary>
        /// Item helper that is built with the same Manager. The insert, remove and cancel methods
        /// assign its Item first and then delegate the item SQL to it.
        /// </summary>
        PedidoItem _pItemPed;

        /// <summary>
        /// Builds its own Manager from HttpContext.Current, so it takes the current request's
        /// context. The item and total helpers share that Manager.
        /// </summary>
        public Pedido()
        {
            // Created before the helpers because both PedidoItem and PedidoTotal receive this
            // instance.
            _manager = new Manager(HttpContext.Current);
            PedNumber = null;

            _pItemPed = new PedidoItem(_manager);
            TotPed = new PedidoTotal(_manager);
        }

        /// <summary>
        /// Uses the caller's Manager, so configuration, client, payment and Pedido state are shared
        /// with whoever owns it.
        /// </summary>
        public Pedido(Manager pManager)
        {
            _manager = pManager;
            PedNumber = null;

            _pItemPed = new PedidoItem(pManager);
            TotPed = new PedidoTotal(pManager);
        }

        /// <summary>
        /// Maps each row of a GetQuery-shaped result to an entities.Pedido. The Contato.* columns
        /// it reads exist only because GetQuery aliases them from the left-joined contact. Status
        /// falls back to Suspenso and TipoPedido to PreVenda through ToEnum. Observacao is always
        /// empty. NomeCompleto repeats Nome for the client, branch and seller. Both Sigla and Nome
        /// of the billing state come from the same Estado.Nome column. The phone is always typed as
        /// mobile.
        /// </summary>
        private List<entities.Pedido> ConvertData(TableControl source)
        {
            List<entities.Pedido> items = source.DataTable.Select().ToList().Select(item => new entities.Pedido
            {
                ID = item["ID"].ToGuid(),
                Numero = item["Codigo"]?.ToString()?.TrimEnd(),
                Emissao = item["Emissao"].ToDateTime(),
                Status = item["Status"].ToEnum(entities.StatusPedido.Suspenso),
                Qtde = item["QuantidadeVenda"].ToInt32(),
                QtdeTroca = item["QuantidadeTroca"].ToInt32(),
                ValorTroca = item["ValorTroca"].ToDecimal(),
                Subtotal = item["ValorSubtotal"].ToDecimal(),
                Desconto = item["ValorDesconto"].ToDecimal(),
                Acrescimo = item["ValorAcrescimo"].ToDecimal(),
                PercentualDesconto = item["PercentualDesconto"].ToDecimal(),
                PercentualAcrescimo = item["PercentualAcrescimo"].ToDecimal(),
                DescontoCondicaoPagamento = item["ValorDescontoCondicaoPagamento"].ToDecimal(),
                Pago = item["ValorPago"].ToDecimal(),
                Total = item["ValorTotal"].ToDecimal(),
                TipoPedido = item["Tipo"].ToEnum(entities.TipoPedido.PreVenda),
                CondicaoPagamento = new entities.CondicaoPagamento()
                {
                    ID = item["CondicaoPagamento.ID"].ToGuid(),
                    Codigo = item["CondicaoPagamento.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["CondicaoPagamento.Nome"]?.ToString()?.TrimEnd()
                },

                Observacao = string.Empty,

                TabelaPreco = new entities.TabelaPreco()
                {
                    ID = item["TabelaPreco.ID"].ToGuid(),
                    Codigo = item["TabelaPreco.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["TabelaPreco.Nome"]?.ToString()?.TrimEnd()
                },

                OperacaoVenda = new entities.OperacaoVenda
                {
                    ID = item["OperacaoVenda.ID"].ToGuid(),
                    Codigo = item["OperacaoVenda.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["OperacaoVenda.Nome"]?.ToString()?.TrimEnd()
                },

                Cliente = new entities.Cliente()
                {
                    Codigo = item["Cliente.Contato.Codigo"]?.ToString()?.TrimEnd(),
                    CPF = item["Cliente.Contato.CPF"]?.ToString()?.TrimEnd(),
                    PessoaFisica = item["Contato.IndicaPessoaFisica"].ToBoolean(),
                    Nome = item["Cliente.Contato.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Cliente.Contato.Nome"]?.ToString()?.TrimEnd(),
                    Endereco = new entities.Endereco()
                    {
                        Linha1 = item["Contato.EnderecoCobranca.Linha1"]?.ToString()?.TrimEnd(),
                        Linha2 = item["Contato.EnderecoCobranca.Linha2"]?.ToString()?.TrimEnd(),
                        Linha3 = item["Contato.EnderecoCobranca.Linha3"]?.ToString()?.TrimEnd(),
                        Bairro = item["Contato.EnderecoCobranca.Bairro"]?.ToString()?.TrimEnd(),
                        Cidade = new entities.Cidade()
                        {
                            Nome = item["Contato.EnderecoCobranca.Cidade.Nome"]?.ToString()?.TrimEnd()
                        },
                        Estado = new entities.Estado()
                        {
                            Sigla = item["Contato.EnderecoCobranca.Estado.Nome"]?.ToString()?.TrimEnd(),
                            Nome = item["Contato.EnderecoCobranca.Estado.Nome"]?.ToString()?.TrimEnd()
                        },
                        CEP = item["Contato.EnderecoCobranca.CEP"]?.ToString()?.TrimEnd()
                    },
                    Email = item["Contato.Email"]?.ToString()?.TrimEnd(),
                    Telefone = new entities.Telefone()
                    {
                        DDD = item["Contato.Telefones.Celular.DDD"]?.ToString()?.TrimEnd(),
                        Numero = item["Contato.Telefones.Celular.Numero"]?.ToString()?.TrimEnd(),
                        Tipo = entities.TipoTelefone.Celular
                    }
                },
                Filial = new entities.Filial()
                {
                    ID = item["Filial.Empresa.ID"].ToGuid(),
                    Codigo = item["Filial.CodigoLoja"]?.ToString()?.TrimEnd(),
                    Nome = item["Filial.Empresa.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Filial.Empresa.Nome"]?.ToString()?.TrimEnd(),
                    Endereco = new entities.Endereco()
                    {
                        Estado = new entities.Estado()
                        {
                            Sigla = item["Filial.Endereco.UF"].ToString()?.TrimEnd()
                        }
                    }
                },
                Vendedor = new entities.Vendedor()
                {
                    ID = item["Vendedor.Contato.ID"].ToGuid(),
                    Codigo = item["Vendedor.Contato.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Vendedor.Contato.Nome"]?.ToString()?.TrimEnd(),
                    NomeCompleto = item["Vendedor.Contato.Nome"]?.ToString()?.TrimEnd()
                },
                CriadoEm = item["InicioEm"].ToDateTime(DateTime.Today),
                Venda = new entities.Venda()
                {
                    ID = item["VendaVarejo.ID"].ToGuid(),
                    Ticket = item["VendaVarejo.Codigo"]?.ToString()?.TrimEnd()
                },
                Terminal = item["Terminal.Codigo"].ToString()?.TrimEnd(),
                PeriodoPedido = item["PeriodoFechamento"].ToString()?.TrimEnd(),
                CodigoOperador = item["OperadorCaixa.Contato.Codigo"].ToString(),
                Sequencial = item["IndicaNumeracaoAutomatica"].ToBoolean(),
                TerminalPedido = new entities.Terminal
                {
                    ID = item["Terminal.ID"].ToGuid(),
                    Codigo = item["Terminal.Codigo"].ToString()
                }

            }).ToList();

            // Returns one entity per row in the row order of the query, so an empty result gives
            // an empty list, not null.
            return items;
        }

        private string GetQuery()
        {
            // Base order query for the configured store. It selects every view column plus contact
            // data from CContato, and PessoaFisica is the bitwise NOT of IndicaEmpresa.
            // NumeroItens counts the RetailOrderItem rows of each order. Because it ends inside a
            // WHERE clause, callers can append " AND ..." conditions or wrap it as a derived
            // table.
            string query = $@"select a.*,
				    [Contato.IndicaPessoaFisica] = ~ b.[IndicaEmpresa],
				    [Contato.Email] = b.[Email],
				    [Contato.Telefones.Celular.DDD] = b.[Telefones.Celular.DDD],
				    [Contato.Telefones.Celular.Numero] = b.[Telefones.Celular.Numero],
				    [Contato.EnderecoCobranca.Linha1] = b.[EnderecoCobranca.Linha1],
				    [Contato.EnderecoCobranca.Linha2] = b.[EnderecoCobranca.Linha2],
				    [Contato.EnderecoCobranca.Linha3] = b.[EnderecoCobranca.Linha3],
				    [Contato.EnderecoCobranca.Bairro] = b.[EnderecoCobranca.Bairro],
				    [Contato.EnderecoCobranca.Cidade.Nome] = b.[EnderecoCobranca.Cidade.Nome],
				    [Contato.EnderecoCobranca.Estado.Nome] = b.[EnderecoCobranca.Estado.Nome],
				    [Contato.EnderecoCobranca.Pais] = b.[EnderecoCobranca.Pais],
				    [Contato.EnderecoCobranca.CEP] = b.[EnderecoCobranca.CEP],
				    [NumeroItens] = (select count(0) from [RetailOrderItem] a0 (nolock) where a.ID = a0.RetailOrderID)
				    from [CPedidoVarejo] a (nolock)
					   left join [CContato] b (nolock) on a.[Cliente.Contato.ID] = b.ID
				    where a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                    ";

            return query;
        }

        private string GetQuery(string codigoTerminal)
        {
            var query = GetQuery();

            // Appends the terminal condition straight onto the base WHERE, which works because
            // GetQuery ends with the store filter.
            return query + $" AND [Terminal.Codigo] = '{codigoTerminal}'";
        }

        /// <summary>
        /// Builds the filtered list query. When no filter applies it returns GetQuery unchanged;
        /// otherwise it wraps that query as "sub" and appends each condition after "where 1=1", so
        /// every condition can start with " and". The Emissao and ValorTotal bounds are inclusive
        /// on both ends.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal)
        {
            var query = GetQuery();

            var where = string.Empty;
            // Searches the concatenation of order code, client code, name and CPF with LIKE. In
            // SQL Server a NULL in any of the four parts makes the whole string NULL under the
            // default setting, so such rows never match.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += $" and ([Codigo] + [Cliente.Contato.Codigo] + [Cliente.Contato.Nome] + [Cliente.Contato.CPF]) like '{chaves.ToSqlSearchKey()}'";

            if (!string.IsNullOrWhiteSpace(cpf))
                where += $" and [Cliente.Contato.CPF] = '{cpf}'";

            // The nullable int is interpolated as its number, for example status 2 gives [Status]
            // = '2'.
            if (status.HasValue)
                where += $" and [Status] = '{status}'";

            if (emissaoDe.HasValue)
                where += $" and [Emissao] >= '{emissaoDe.Value.ToSqlString()}'";

            if (emissaoAte.HasValue)
                where += $" and [Emissao] <= '{emissaoAte.Value.ToSqlString()}'";

            if (totalDe.HasValue)
                where += $" and [ValorTotal] >= '{totalDe.Value.ToSqlString()}'";

            if (totalAte.HasValue)
                where += $" and [ValorTotal] <= '{totalAte.Value.ToSqlString()}'";

            // codigoVendedor filters the cash operator code, not the item seller.
            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                where += $" and [OperadorCaixa.Contato.Codigo] = '{codigoVendedor}'";

            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                where += $" and [Terminal.Codigo] = '{codigoTerminal}'";

            // When the store sells per seller, the logged-in user's id is always added as an
            // operator filter, on top of any codigoVendedor filter. That also restricts Count,
            // both GetAll overloads and GetVendasSuspensas.
            if (_manager.Config.VendedorVenda)
                where += $" and [OperadorCaixa.Contato.Codigo] = '{_manager.UsuarioLogadoId}'";

            if (!string.IsNullOrWhiteSpace(where))
                query = $"select * from ({query}) as sub where 1=1 " + where;

            return query;
        }

        /// <summary>
        /// Looks the order up by code inside the store-filtered base query. It returns the first
        /// mapped row, or null when none matches.
        /// </summary>
        public entities.Pedido Get(string pedido)
        {
            var query = $"select * from ({GetQuery()}) as sub where [Codigo] = '{pedido}'";

            var item = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

            return item;
        }

        /// <summary>
        /// Counts only the items not flagged IndicaCancelado. Exchange items are included.
        /// </summary>
        public Int32 CountPedidoValidItens(string pedido)
        {
            var itens = GetItens(pedido);

            return itens.Where(c => !c.Cancelado).Count();
        }

        public List<entities.Pedido> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            // statusOmni and tipoOMNI do not take part in the query. Only the nine GetQueryAll
            // filters are applied.
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }

        public List<entities.Pedido> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string sortexpression, int skip, int take, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal);

            // Paging and sorting are passed to Manager.SqlQuery. The sort expression goes through
            // ToDefault with "[Codigo] desc".
            var items = ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("[Codigo] desc"), skip, take));

            return items;
        }

        public Int32 Count(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, entities.StatusOMNI? statusOmni, entities.TipoOMNI? tipoOMNI)
        {
            // Wraps the same filtered query in a count, so Count and GetAll agree on which rows
            // match for the same arguments.
            var query = $"select count(0) from ({GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal)}) as subcount";

            var count = _manager.SqlQueryUniq(query).ToInt32();

            return count;
        }

        public List<entities.ItemPedido> GetItens(string pedido)
        {
            TableControl tblItem = new TableControl();

            // Item rows for one order code within the configured store, ordered by Sequencia. The
            // Item number in the result follows that order.
            string query = $@"select a.*
					from [CItemPedidoVarejo] a (nolock)
					where a.[PedidoVarejo.Codigo] = '{pedido}' 
						and a.[PedidoVarejo.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                    order by a.[Sequencia]
                    ";

            var items = _manager.SqlQuery(query);

            // Each row becomes an ItemPedido. Cor, Grade and DescricaoCor and the barcode are
            // fully trimmed, while other text fields are trimmed only at the end. The seller
            // Codigo and Nome use ToString without the null-conditional operator.
            var itens = items.DataTable.Select().ToList().Select(item => new entities.ItemPedido
            {
                ID = item["ID"].ToGuid(),
                PedidoNumero = item["PedidoVarejo.Codigo"]?.ToString()?.TrimEnd(),
                Item = item["Sequencia"].ToInt32(),
                CodigoBarras = item["CodigoBarra"]?.ToString()?.TrimEnd().Trim(),
                Produto = new entities.Produto()
                {
                    ID = item["SKU.Produto.ID"].ToGuid(),
                    Codigo = item["SKU.Produto.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["SKU.Produto.Nome"]?.ToString()?.TrimEnd(),
                    UrlFoto = item["SKU.Produto.Imagem.Url"]?.ToString()?.TrimEnd()
                },
                Cor = item["SKU.Variante.Codigo"]?.ToString()?.TrimEnd().Trim(),
                Tamanho = item["SKU.Posicao.Codigo"]?.ToString()?.TrimEnd(),
                Grade = item["SKU.Posicao.Nome"]?.ToString()?.TrimEnd().Trim(),
                DescricaoCor = item["SKU.Variante.Nome"]?.ToString()?.TrimEnd().Trim(),
                Quantidade = item["Quantidade"].ToInt32(),
                PrecoOriginal = item["PrecoUnitario"].ToDecimal(),
                PrecoLiquido = item["PrecoLiquido"].ToDecimal(),
                AcrescimoUnitario = item["AcrescimoUnitario"].ToDecimal(),
                PercentualAcrescimo = item["PercentualAcrescimo"].ToDouble(),
                DescontoUnitario = item["DescontoUnitario"].ToDecimal(),
                PercentualDesconto = item["PercentualDesconto"].ToDouble(),
                Total = item["ValorTotal"].ToDecimal(),
                Cancelado = item["IndicaCancelado"].ToBoolean(),
                Troca = item["IndicaTroca"].ToBoolean(),
                Vendedor = new entities.Vendedor()
                {
                    ID = item["Vendedor.Contato.ID"].ToGuid(),
                    Codigo = item["Vendedor.Contato.Codigo"].ToString(),
                    Nome = item["Vendedor.Contato.Nome"].ToString()
                }
            }).ToList();

            return itens;
        }

        public List<entities.Pedido> GetVendedorPedido(string terminal)
        {
            // The window runs from midnight 30 days ago to midnight today, and BETWEEN makes both
            // ends inclusive.
            DateTime dataAtual = DateTime.Today;
            DateTime data30dias = dataAtual.AddDays(-30);

            // Groups item rows by order, emission date and seller, so an order whose items belong
            // to two sellers yields two entries.
            string query = $@"
                select
                    a.[PedidoVarejo.Codigo],
					[PedidoVarejo.Emissao] = b.[Emissao],
                    a.[Vendedor.Contato.ID],
					a.[Vendedor.Contato.Codigo], 
                    a.[Vendedor.Contato.Nome]
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where a.[PedidoVarejo.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                        and b.[Emissao] between '{data30dias.ToSqlString()}' and '{dataAtual.ToSqlString()}'
                    group by a.[PedidoVarejo.Codigo], 
                        b.[Emissao], 
                        a.[Vendedor.Contato.ID], 
                        a.[Vendedor.Contato.Codigo], 
                        a.[Vendedor.Contato.Nome]
                    ";

            var items = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.Pedido
            {
                Numero = item["PedidoVarejo.Codigo"]?.ToString()?.TrimEnd(),
                Emissao = item["PedidoVarejo.Emissao"].ToDateTime(DateTime.Today),
                Vendedor = new entities.Vendedor
                {
                    ID = item["Vendedor.Contato.ID"].ToGuid(),
                    Codigo = item["Vendedor.Contato.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Vendedor.Contato.Nome"]?.ToString()?.TrimEnd()
                }
            }).ToList();

            return items;
        }

        public List<entities.Pedido> GetVendedorPedidoPersonalizado(string terminal, DateTime dtInicio, DateTime dtFim)
        {
            // The start is truncated to midnight. The end is dtFim plus one day minus one second:
            // a dtFim at midnight on day 20 gives 23:59:59 on day 20, while a dtFim of 15:00 on
            // day 20 gives 14:59:59 on day 21.
            DateTime dataInicio = dtInicio.Date;
            DateTime dataFim = dtFim.AddDays(1).AddSeconds(-1);

            // Same grouping as GetVendedorPedido, one entry per order, emission and seller, but
            // over the caller's date range.
            string query = $@"
                select
                    a.[PedidoVarejo.Codigo],
					[PedidoVarejo.Emissao] = b.[Emissao],
                    a.[Vendedor.Contato.ID],
					a.[Vendedor.Contato.Codigo], 
                    a.[Vendedor.Contato.Nome]
                    from [CItemPedidoVarejo] a (nolock)
                        join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                    where a.[PedidoVarejo.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                        and b.[Emissao] between '{dataInicio.ToSqlString()}' and '{dataFim.ToSqlString()}'
                    group by a.[PedidoVarejo.Codigo], 
                        b.[Emissao], 
                        a.[Vendedor.Contato.ID], 
                        a.[Vendedor.Contato.Codigo], 
                        a.[Vendedor.Contato.Nome]
                    ";

            List<entities.Pedido> items = _manager.SqlQuery(query).DataTable.Select().ToList().Select(item => new entities.Pedido
            {
                Numero = item["PedidoVarejo.Codigo"]?.ToString()?.TrimEnd(),
                Emissao = item["PedidoVarejo.Emissao"].ToDateTime(DateTime.Today),
                Vendedor = new entities.Vendedor
                {
                    ID = item["Vendedor.Contato.ID"].ToGuid(),
                    Codigo = item["Vendedor.Contato.Codigo"]?.ToString()?.TrimEnd(),
                    Nome = item["Vendedor.Contato.Nome"]?.ToString()?.TrimEnd()
                }
            }).ToList();

            return items;
        }

        public void GenerateTicket(string pedido, string terminal, int emiteNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete)
        {
            // Resolves the order id by store and code into @id, then runs GenerateVendaVarejo with
            // named arguments. indicaPresencial is sent as "1" or "0", and peso and frete go
            // through ToSqlString. If the code matches no order, @id is NULL when the procedure
            // runs.
            var query = $@"declare @id uniqueidentifier 
                    
                set @id = (
                    select id 
                        from [CPedidoVarejo] 
                        where [Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                            and [Codigo] = '{pedido}')

                exec [dbo].[GenerateVendaVarejo] @id, 
                    @tipoEmissaoNFe= '{emiteNFE}' ,      
                    @volumes  = '{volumes}',
	                @peso  = '{peso.ToSqlString()}',
	                @transportadora  = '{transportadora}',
                    @tipoFrete = '{tipoFrete}',
	                @InformacaoAdicional  = '{InformacaoAdicional}',
	                @indicaPresencial  = '{(indicaPresencial ? "1" : "0")}',
                    @frete = '{frete.ToSqlString()}'";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Takes the next order number from the sequence row in the class table. One batch reads
        /// sequence + 1 and the code mask, then stores the new sequence. The number is formatted
        /// with string.Format(codemask, sequence); for example, a mask of "{0:D8}" with sequence 42
        /// would give "00000042". The same id literal is used as the class id of the object row
        /// that OpenOrder inserts.
        /// </summary>
        private string GetNextPed()
        {
            try
            {
                string seqNumber = "";

                string sqlSCMD = @"
				declare @sequence int, @codemask varchar(36)
				select @sequence = sequence + 1, @codemask = codemask from class where id = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
				update a set sequence = @sequence from class a where id = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
				select @sequence as sequence, @codemask as codemask";

                TableControl tbc = _manager.SqlQuery(sqlSCMD);

                // With no row, "00000001" is returned and no sequence is stored.
                if (tbc.HasRows)
                {
                    Int32 sequence = tbc.GetColumn("sequence").ToInt32(1);
                    string codemask = tbc.GetColumn("codemask");

                    seqNumber = string.Format(codemask, sequence);
                }
                else
                {
                    seqNumber = "00000001";
                }

                return seqNumber;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a DataAccessLayerException that carries only the
                // message, so the original exception type and stack are lost to callers.
                throw new DataAccessLayerException(ex.Message);
            }
        }

        private Boolean GetLastVend()
        {
            return true;
        }

        /// <summary>
        /// Throws when today's local date plus fatorDia is before the NTP date. With fatorDia 0, a
        /// machine on day 10 against a network day 11 throws. With fatorDia 1, as ReOpenOrder
        /// passes, the machine may be one day behind. It returns true in every other case, and
        /// GetNetworkTime errors reach the caller.
        /// </summary>
        public bool ValidaData(int fatorDia)
        {
            if (DateTime.Today.AddDays(fatorDia) < GetNetworkTime().Date)
                throw new BusinessException("A data do computador está anterior à data atual. Não é permitido registrar pedido com data retroativa.");
            return true;
        }

        //obtem a hora atual atraves do protocolo NTP
        public static DateTime GetNetworkTime()
        {
            try
            {
                // An NTP request packet is 48 bytes, and the reply overwrites the same buffer.
                var sntpData = new byte[48];

                sntpData[0] = 27;

                // Uses the first address the DNS lookup returns, on UDP port 123.
                var ipHostEntry = System.Net.Dns.GetHostEntry("pool.ntp.org");
                var ipAddressList = ipHostEntry.AddressList;
                var ipep = new System.Net.IPEndPoint(ipAddressList[0], 123);

                var s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp);

                // Two-second timeouts. A reply that does not arrive makes Receive throw, and the
                // catch below rethrows that exception.
                s.ReceiveTimeout = 2000;
                s.SendTimeout = 2000;
                s.Connect(ipep);
                s.Send(sntpData);
                s.Receive(sntpData);
                s.Close();

                //seconds since NTP start - cutoff
                ulong intPart = ((ulong)sntpData[40] << 24)
                                | ((ulong)sntpData[41] << 16)
                                | ((ulong)sntpData[42] << 8)
                                | ((ulong)sntpData[43]);

                // Bytes 40 to 47 are the transmit timestamp of the NTP format, as big-endian
                // 32-bit seconds and a 32-bit fraction of a second.
                var fractPart = ((ulong)sntpData[44] << 24)
                                | ((ulong)sntpData[45] << 16)
                                | ((ulong)sntpData[46] << 8)
                                | ((ulong)sntpData[47]);

                // The fraction scales by 2^32, so a fraction of 0x80000000 gives 500 ms. A whole
                // value of 3 seconds plus that fraction gives 3500 ms.
                var milliseconds = (intPart * 1000) + ((fractPart * 1000) / 0x100000000L);

                // Adds the milliseconds to the NTP epoch. The constructed DateTime is Unspecified,
                // so ToLocalTime treats it as UTC when it converts.
                var networkDateTime = new DateTime(1900, 1, 1).AddMilliseconds((long)milliseconds).ToLocalTime();

                // Any result before the year 2000 is replaced by the local DateTime.Today, so a
                // zeroed or garbage reply never raises the date check.
                if (networkDateTime.Year < 2000)
                    networkDateTime = DateTime.Today;

                return networkDateTime;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Starts a new order. The totals are reset, the retroactive-date check runs if configured,
        /// and the number is chosen: blank pBoleta takes the next sequence, otherwise the boleta is
        /// checked for reuse in pre-sales and tickets. A client is required unless the store allows
        /// sales without one. The rows are then inserted.
        /// </summary>
        public bool OpenOrder(string pBoleta)
        {
            TotPed = new PedidoTotal(_manager);
            TotPed.SetTotPed();

            if (_manager.Config.BloqueiaPedidoRetroativo)
                ValidaData(0);

            // seq records whether the number came from the sequence. The insert always writes
            // IsAutoNumber 1, so a manual boleta is corrected afterwards.
            bool seq = string.IsNullOrWhiteSpace(pBoleta);

            try
            {
                // GetNextPed stores the new sequence before the duplicate check in the private
                // OpenOrder, so a failed open still uses up that number.
                if (seq)
                    PedNumber = GetNextPed();
                else
                {
                    // validateBoleta throws AlreadyExistsException for a reused number before
                    // PedNumber is changed.
                    validateBoleta(pBoleta);

                    PedNumber = pBoleta;
                }

                // PedNumber is already set here, so a missing client leaves PedNumber set to the
                // chosen number even though no row was inserted.
                if (_manager.Cliente == null && !_manager.Config.PermiteVendaSemCliente)
                    throw new BusinessException("Cliente não foi definido. Tente novamente.");

                OpenOrder();

                // For a manual boleta, marks the inserted order as not auto-numbered, since seq is
                // false here.
                if (!seq)
                    AlterarSequencial(seq, pBoleta);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Inserts the object row and the RetailOrder row for the number in
        /// _manager.Pedido.PedNumber. The duplicate check runs outside the try, so
        /// AlreadyExistsException reaches callers unwrapped. SQL failures in the insert become
        /// DataAccessLayerException.
        /// </summary>
        private bool OpenOrder()
        {
            // Clears the operation discount held in config before the new order starts.
            _manager.Config.DescOperacao = 0;

            string query = $"select count(0) from [CPedidoVarejo] a (nolock) where a.[Filial.CodigoLoja] =\r\n                '{_manager.Config.CodLoja}' and a.[Codigo] = '{_manager.Pedido.PedNumber}'";
            var ped = _manager.SqlQueryUniq(query).ToInt32();

            if (ped > 0)
                throw new AlreadyExistsException($"Já existe um prevenda  relacionada a  ticket {_manager.Pedido.PedNumber} .");

            try
            {

                Guid orderId = Guid.NewGuid();

                Guid normalclassid = new Guid("836653D2-EB85-4731-A1CD-D2F6F1869B3F");
                Guid statuscode = new Guid("C39AD94F-5DDC-486E-BF7E-A33C1B2B64E1");   // FASE DE EDIçÃO
                Guid idusername = new Guid("0F2C465D-F1DA-44F5-A468-8778B8CF5C5A");   // SUPERVISOR

                // The order's closing period is the highest PeriodoFechamento among today's cash
                // entries for this store and terminal.
                query = @"select max(PeriodoFechamento) 
                        from [CLancamentoCaixa] (nolock)
                        where [Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                            and [Terminal.Codigo] = '" + _manager.Config.Terminal + @"'
                            and [Emissao] = '" + DateTime.Today.ToSqlString() + @"'
                    ";

                var period = _manager.SqlQueryUniq(query);

                // A missing period, or one that ToDefault turns to "01", becomes "01". The null
                // check below covers a null result of the chained calls.
                period = period?.ToString()?.ToDefault("01");

                if (period == null)
                    period = "01";


                // These hold SQL text, not values: the literal null, or a subquery that resolves
                // the id inside the INSERT.
                string salesViewID = "null";
                string shipToID = "null";

                if (_manager.Cliente != null)
                {
                    // billtoid takes the billing contact of the current client, looked up by
                    // client ID.
                    salesViewID = $"(select billtoid from contact where id = '{_manager.Cliente.ID}')";
                }

                if (_manager.Cliente != null)
                {
                    // customerid is resolved from the customer whose object code equals the
                    // client's Codigo, picking the first match.
                    shipToID = "(select top(1) a.id from[customer] a(nolock) join object a1 (nolock)on a1.id = a.id where a1.code = '" + _manager.Cliente.Codigo + "')";
                }

                // The object row uses the order number as both code and name, which is why other
                // queries match orders by object code. The RetailOrder row starts as type PreVenda
                // and status Salvo. Seller and manager are both the configured seller, and store,
                // operation, price table and terminal are resolved by their codes. Totals start at
                // 0, the period and dates are filled in, and IsAutoNumber is 1.
                string strSQL = $@"
					insert into object (id,classid,code,name,description,pictureid,createdbyid,createdon,modifiedbyid,modifiedon)
					    values ('{orderId}','{normalclassid}','{_manager.Pedido.PedNumber}','{_manager.Pedido.PedNumber}','','{statuscode}','{idusername}',getdate(),'{idusername}',getdate())

					insert into retailorder 
						(id, typecode, 
						businessunitid, customerid, salepresetid, sellerid, managerid, pricetableid, cashregisterid,
						paymenttermid, totalqtty, cancelledqtty, subtotal, totalfreight, totaldiscount, total, discountrate, commissionrate, shiptoid, billtoid, 
						startedon, cardmessage, trackingcode, changeqtty, changeamount, paidamount, statuscode, discharged, period,
                        dateofissue, IsAutoNumber)
					    select
						    '{orderId}','{(int)entities.TipoPedido.PreVenda}',
						    (select top (1) a.id from [businessunit] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{_manager.Config.CodLoja}'), 
						    {shipToID},
						    (select top (1) a.id from [salepreset] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{_manager.Config.CodOperacao}'), 
						    (select top (1) a.id from [seller] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{_manager.Config.CodVendedor}'), 
						    (select top (1) a.id from [Seller] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{_manager.Config.CodVendedor}'), 
						    (select top (1) a.id from [pricetable] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{_manager.Config.TabPreco.Codigo}'),
                            (select top (1) a.id from [CTerminal] a (nolock) where a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}' and a.[Codigo] = '{_manager.Config.Terminal}'),
						    null, 0, 0, 0, 0, 0, 0, '0', '0', null, {salesViewID}, 
						    '{DateTime.Now.ToSqlString()}', '', '', 0, 0, 0, '{(int)entities.StatusPedido.Salvo}', 0, '{period}',
                            '{DateTime.Today.ToSqlString()}', 1
					    ";

                _manager.SqlExecute(strSQL);
                
                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public bool GetParamBloqueiaReabertura()
        {
            return _manager.Config.BloqueiaReabertura;
        }

        /// <summary>
        /// Reopens an existing order. PedNumber is set first, so later item and total calls target
        /// it even if a check below throws. An invoiced order (VendaVarejo.ID not null) is refused.
        /// Otherwise the status goes back to Salvo, the issue date becomes today and the cash
        /// register becomes the configured terminal.
        /// </summary>
        public void ReOpenOrder(string numeroPedido, bool cancelarPedido)
        {
            try
            {

                PedNumber = numeroPedido;

                // Cancelling skips the date check. Otherwise a tolerance of one day is passed.
                if (_manager.Config.BloqueiaPedidoRetroativo && !cancelarPedido)
                {
                    ValidaData(1);
                }

                string query = $@"
                        select count(0) 
                            from [CPedidoVarejo] a
						    where a.[Codigo] = '{numeroPedido}' 
                                and a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                                and a.[VendaVarejo.ID] is not null
                            ";

                // This throw happens inside the try, so the catch wraps it again in a
                // DataAccessLayerException with the same message.
                if (_manager.SqlQueryUniq(query).ToInt32() > 0)
                    throw new DataAccessLayerException("Esta pré-venda não pode ser reaberta, pois já foi faturada.");

                string strSQL = $@"
                        update a set 
                            statuscode = '{(int)entities.StatusPedido.Salvo}',
                            DateOfIssue = '{DateTime.Today.ToSqlString()}',
                            CashRegisterID = (select top 1 [ID] from [CTerminal] where [Codigo] = '{_manager.Config.Terminal}' and [Filial.CodigoLoja] = '{_manager.Config.CodLoja}')
							from [retailorder] a
							    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
							where b.[Codigo] = '{numeroPedido}' 
                                and b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                            ";


                _manager.SqlExecute(strSQL);
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Cancels the current order and clears PedNumber only when the cancel returns true.
        /// Failures surface as exceptions from the overload.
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

        public int GetPedQtty()
        {
            // Reads QuantidadeVenda of the current order. Convert.ToInt32 turns a null string into
            // 0, so a missing order gives 0, but non-numeric text throws.
            string query = @"
                select [QuantidadeVenda]
					from [CPedidoVarejo] a
					where a.[Codigo] = '" + PedNumber + @"' 
                        and a.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                    ";

            return Convert.ToInt32(_manager.SqlQueryUniq(query));
        }

        /// <summary>
        /// Recomputes the totals, clears the payments, resets the payment code and then marks the
        /// order Cancelado, with the cancelled quantity set to the full quantity. The gerente
        /// argument does not enter the SQL.
        /// </summary>
        public bool CancelOrder(string pPedNumber, string gerente)
        {
            try
            {
                TotPed.SetTotPed();

                _manager.Payment.CleanPayments("");
                _manager.Payment.CodPgto = "";

                string strSQL = $@"
                        update a set 
	                        CancelledQtty = TotalQtty, 
	                        StatusCode = '{(int)entities.StatusPedido.Cancelado}'
	                        from [retailorder] a
		                        join [CPedidoVarejo] b (nolock) on a.ID = b.ID
	                        where b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}' 
		                        and b.Codigo = '{pPedNumber}'
                    ";

                _manager.SqlExecute(strSQL);

                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Writes the totals that TotPed computes to the order in _manager.Pedido.PedNumber. Total
        /// is ValorTotLiq minus ValorDescForma. For ValorTotal 200, DescOper 10, AcresOper 4 and
        /// DescForma 6, AddedOnRate is (6+4)/200*100 = 5 and DiscountRate is (6+10)/200*100 = 8. A
        /// zero ValorTotal gives rates of 0 instead of dividing by zero. PaidAmount is the sum of
        /// the order's payments, or 0 when there are none.
        /// </summary>
        public void UpdateTotOrder(bool updatepgto = true)
        {
            // SetTotPed must run first, because every value written below is read from TotPed.
            TotPed.SetTotPed();

            string strSQL = @"
                    update a set 
                        TotalQtty = '" + TotPed.QtdeTotal.ToSqlString() + @"', 
                        ChangeQtty = '" + TotPed.QtdeTroca.ToSqlString() + @"',
                        TotalDiscount = '" + TotPed.ValorDescOper.ToSqlString() + @"',
                        TotalAddedOn = '" + TotPed.ValorAcresOper.ToSqlString() + @"',
                        PaymentTermDiscount = '" + TotPed.ValorDescForma.ToSqlString() + @"',
                        ChangeAmount = '" + TotPed.ValorTroca.ToSqlString() + @"',
                        Subtotal = '" + TotPed.ValorTotal.ToSqlString() + @"',
                        Total = '" + (TotPed.ValorTotLiq - TotPed.ValorDescForma).ToSqlString() + @"', 
                        AddedOnRate = '" + (TotPed.ValorTotal == 0 ? 0 : (((TotPed.ValorDescForma + TotPed.ValorAcresOper) / TotPed.ValorTotal) * 100)).ToSqlString() + @"',
                        DiscountRate = '" + (TotPed.ValorTotal == 0 ? 0 : (((TotPed.ValorDescForma + TotPed.ValorDescOper) / TotPed.ValorTotal) * 100)).ToSqlString() + @"',
                        PaidAmount = coalesce((select sum(Valor) from [CPagamentoPedidoVarejo] (nolock) where [PedidoVarejo.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"' and [PedidoVarejo.Codigo] = '" + _manager.Pedido.PedNumber + @"'), 0),
                        Discharged = Discharged
					    from [RetailOrder] a
                            join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					    where b.[Codigo] = '" + _manager.Pedido.PedNumber + @"' 
                            and b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        ";

            _manager.SqlExecute(strSQL);
        }

        /// <summary>
        /// Computes and writes exactly the same values as UpdateTotOrder, also selecting the order
        /// through _manager.Pedido.PedNumber.
        /// </summary>
        public void UpdateTotOrderTEF(bool updatepgto, string pedido)
        {
            TotPed.SetTotPed();

            string strSQL = @"
                    update a set 
                        TotalQtty = '" + TotPed.QtdeTotal.ToSqlString() + @"', 
                        ChangeQtty = '" + TotPed.QtdeTroca.ToSqlString() + @"',
                        TotalDiscount = '" + TotPed.ValorDescOper.ToSqlString() + @"',
                        TotalAddedOn = '" + TotPed.ValorAcresOper.ToSqlString() + @"',
                        PaymentTermDiscount = '" + TotPed.ValorDescForma.ToSqlString() + @"',
                        ChangeAmount = '" + TotPed.ValorTroca.ToSqlString() + @"',
                        Subtotal = '" + TotPed.ValorTotal.ToSqlString() + @"',
                        Total = '" + (TotPed.ValorTotLiq - TotPed.ValorDescForma).ToSqlString() + @"', 
                        AddedOnRate = '" + (TotPed.ValorTotal == 0 ? 0 : (((TotPed.ValorDescForma + TotPed.ValorAcresOper) / TotPed.ValorTotal) * 100)).ToSqlString() + @"',
                        DiscountRate = '" + (TotPed.ValorTotal == 0 ? 0 : (((TotPed.ValorDescForma + TotPed.ValorDescOper) / TotPed.ValorTotal) * 100)).ToSqlString() + @"',
                        PaidAmount = coalesce((select sum(Valor) from [CPagamentoPedidoVarejo] (nolock) where [PedidoVarejo.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"' and [PedidoVarejo.Codigo] = '" + _manager.Pedido.PedNumber + @"'), 0),
                        Discharged = Discharged
					    from [RetailOrder] a
                            join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					    where b.[Codigo] = '" + _manager.Pedido.PedNumber + @"' 
                            and b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        ";

            _manager.SqlExecute(strSQL);
        }

        /// <summary>
        /// Completes the current order. The CPF is stored digits-only, so "12.3-4" becomes "1234",
        /// and null is written as an empty string. The status becomes Concluido, then the totals
        /// are written, then PedNumber is cleared. That order matters, because UpdateTotOrder needs
        /// the number.
        /// </summary>
        public bool CloseOrder(string cpf)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(cpf))
                    cpf = Regex.Replace(cpf, @"[^\d]", "");
                var strSQL = $@"
					update a set 
                        [StatusCode] = '{(int)entities.StatusPedido.Concluido}',
                        [CPF] = '{cpf}'
						from [RetailOrder] a
						join [CPedidoVarejo] b (nolock) on a.ID = b.ID
						where b.[Codigo] = '{PedNumber}' and b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'";

                _manager.SqlExecute(strSQL);

                UpdateTotOrder();

                CleanOrder();

                return true;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        private void GerarRomaneio(string PedNumber)
        {
            // Delegates to Romaneio with an entity that carries only the order number.
            var romaneio = new Romaneio();

            romaneio.GenerateRomaneio(new entities.Pedido()
            {
                Numero = PedNumber
            });
        }

        /// <summary>
        /// Builds a stock movement document from an order that already has its Itens and Filial
        /// filled in. Only non-exchange items become lines. Each line totals PrecoOriginal times
        /// Quantidade, so 3 at 19.90 gives 59.70. Each line has a single size entry that holds the
        /// whole quantity. Colour and size are resolved by name and code through Produto and Grade.
        /// </summary>
        private entities.Romaneio ConvertPedido(entities.Pedido pedido, entities.IndicaTipoMovimentacao tipoMovimentacao)
        {
            var produto = new Produto();
            var grade = new Grade();

            var item = new entities.Romaneio()
            {
                ID = Guid.NewGuid(),
                Codigo = pedido.Numero,
                DataMovimentacao = DateTime.Now,
                Quantidade = pedido.Qtde,
                Total = pedido.Total,
                CodigoOrigem = pedido.Numero,
                TipoMovimentacao = new entities.TipoMovimentacao()
                {
                    Indicador = tipoMovimentacao
                },
                Itens = new List<entities.RomaneioItem>(),
                Destinatario = new entities.Filial()
                {
                    Codigo = pedido.Filial.Codigo
                }
            };

            foreach (var itenspedido in pedido.Itens.Where(a => !a.Troca))
            {
                var itensRomaneio = new entities.RomaneioItem()
                {
                    Romaneio = item,
                    Quantidade = itenspedido.Quantidade,
                    ValorUnitario1 = itenspedido.PrecoOriginal,
                    ValorUnitario2 = 0,
                    ValorUnitario3 = 0,
                    ValorUnitario4 = 0,
                    Total = itenspedido.PrecoOriginal * itenspedido.Quantidade,
                    Produto = itenspedido.Produto,
                    CorProduto = produto.GetCorByNome(itenspedido.Cor),
                    Tamanhos = new List<entities.RomaneioTamanho>()
                    {
                        new entities.RomaneioTamanho()
                        {
                            Tamanho = grade.GetByCodigo(itenspedido.Tamanho),
                            Quantidade = itenspedido.Quantidade
                        }
                    }
                };

                item.Itens.Add(itensRomaneio);
            }

            return item;
        }

        public bool OpenOrderSaler()
        {
            return true;
        }

        private string DefaultPayment()
        {
            return "";
        }

        /// <summary>
        /// A null PedNumber makes OpenedPed false and detaches this instance from the order.
        /// </summary>
        private void CleanOrder()
        {
            PedNumber = null;
        }

        /// <summary>
        /// Adds an item to the current order. The item must be assigned to the helper before
        /// validEstoque, which reads it. A zero price is rejected. When stock control is on, only
        /// non-exchange items are checked, for one unit. Totals are recomputed after the insert.
        /// Every exception, including the ones thrown here, becomes a DataAccessLayerException with
        /// the same message.
        /// </summary>
        public bool InsertItem(IPedidoProduto pItem, bool pTroca)
        {
            try
            {
                if (!OpenOrderSaler())
                    throw new DataAccessLayerException("Erro ao inserir o vendedor para o item do Pedido!");
 
                _pItemPed.Item = pItem;

                if (pItem.PrecoProduto == Convert.ToDouble(0))
                    throw new DataAccessLayerException("Não é possível inserir o produto! O produto está sem preço.");

                bool retorno;

                if (_manager.Config.BloqueiaEstoque && !pTroca)
                    if (validEstoque(1, false))
                        retorno = _pItemPed.InsertItem(pTroca);
                    else
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                else
                {
                    retorno = _pItemPed.InsertItem(pTroca);
                }
 
                UpdateTotOrder();

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as InsertItem, but the brinde flag is passed on to the helper.
        /// </summary>
        public bool InsertItem(IPedidoProduto pItem, bool pTroca, bool brinde)
        {
            try
            {
                if (!OpenOrderSaler())
                    throw new DataAccessLayerException("Erro ao inserir o vendedor para o item do Pedido!");
 
                _pItemPed.Item = pItem;

                if (pItem.PrecoProduto == 0)
                    throw new DataAccessLayerException("Não é possível inserir o produto! O produto está sem preço.");

                bool retorno;

                if (_manager.Config.BloqueiaEstoque && !pTroca)
                    if (validEstoque(1, false))
                        retorno = _pItemPed.InsertItem(pTroca, brinde);
                    else
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                else
                {
                    retorno = _pItemPed.InsertItem(pTroca, brinde);
                }

                UpdateTotOrder();

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Removes the item through the helper, then rewrites the order totals.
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
        /// Updates the item with the same Sequencia in the current order. Amount is PrecoLiquido
        /// times Quantidade, so 2 at 45.00 gives 90.00. The order totals are not recomputed here,
        /// so callers must run UpdateTotOrder afterwards.
        /// </summary>
        public void UpdateItem(entities.ItemPedido item)
        {
            try
            {
                var query = $@"
					    update a set 
                        [Qtty] = '{item.Quantidade}', 
                        [UnitPrice] = '{item.PrecoOriginal.ToSqlString()}', 
                        [NetPrice] = '{item.PrecoLiquido.ToSqlString()}', 
                        [UnitDiscount] = '{item.DescontoUnitario.ToSqlString()}',
                        [DiscountRate] = '{item.PercentualDesconto.ToSqlString()}',
                        [Amount] = '{(item.PrecoLiquido * item.Quantidade).ToSqlString()}',
                        [UnitAddition] = '{item.AcrescimoUnitario.ToSqlString()}',
                        [AdditionRate] = '{item.PercentualAcrescimo.ToSqlString()}'
						from [RetailOrderItem] a
                            join [CItemPedidoVarejo] b on a.[ID] = b.[ID]
                            join [CPedidoVarejo] c on b.[PedidoVarejo.ID] = c.[ID]
						where c.[Codigo] = '{_manager.Pedido.PedNumber}'
							and c.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
							and b.[Sequencia] = '{item.Item}'
                        ";

                _manager.SqlExecute(query);
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Available stock equals the store's stock position for the SKU, colour and size, plus the
        /// quantities of non-cancelled items created today on orders without a sale and with status
        /// 0, 1 or 4. With excludeCurrentOrder, the current order is left out of the second part.
        /// PesquisaEstoqueLoja is then subtracted, and the result is compared with qtde, so equal
        /// quantities pass.
        /// </summary>
        private bool validEstoque(double qtde, bool excludeCurrentOrder)
        {
            var loja = _manager.Config.CodLoja;
            var sku = _pItemPed.Item.Produto;
            var variante = _pItemPed.Item.CorProduto;
            var posicao = _pItemPed.Item.TamProduto;

            var query = $@"
                    select sum(a.Quantidade)
                        from (
                            select a1.[Quantidade]
                                from [CPosicaoEstoque] a1 
                                where a1.[Estoque.Filial.CodigoLoja] = '{loja}'
                                    and a1.[SKU.Produto.Codigo] = '{sku}'
                                    and a1.[SKU.Variante.Codigo] = '{variante}'
                                    and a1.[SKU.Posicao.Codigo] = '{posicao}'
                            union all
                            select a1.[Quantidade]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '{loja}'
		                            and a1.[SKU.Produto.Codigo] = '{sku}'
		                            and a1.[SKU.Variante.Codigo] = '{variante}'
		                            and a1.[SKU.Posicao.Codigo] = '{posicao}'
		                            and a1.[IndicaCancelado] = 0
                                    and cast(criadoem as date) = cast(getdate() as date)
		                            and (b1.Status = 1 or b1.Status = 0 or b1.Status = 4) /* Concluído */
		                            {(excludeCurrentOrder ? "and a1.[PedidoVarejo.Codigo] != '" + PedNumber + "'" : string.Empty)}
                            ) a
                    ";

            int estoque = (_manager.SqlQueryUniq(query).ToInt32(32) - PesquisaEstoqueLoja);

            // The adjustment applies to one check only.
            PesquisaEstoqueLoja = 0;

            return (estoque >= qtde);
        }

        private bool validEstoque(int qtde, bool excludeCurrentOrder, bool integraNaLoja)
        {
            return true;
        }

        /// <summary>
        /// Convert.ToInt16 throws on non-numeric text or on values outside the short range, and
        /// those errors are wrapped like the rest. Totals are recomputed through _manager.Pedido.
        /// </summary>
        public void Cancel(string pItem)
        {
            try
            {
                _pItemPed.Cancel(Convert.ToInt16(pItem));
                _manager.Pedido.UpdateTotOrder();
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        /// <summary>
        /// Finds an active barcode of the item at the given sequence in the current order and
        /// store, then loads that product as if it had been scanned. string.Format fills the store
        /// code, order number and sequence in that order.
        /// </summary>
        private PedidoProduto GetProd(string orderItem)
        {
            var query = @"select top 1 b.Code
									from RetailOrderItem a
									join BarCode b on b.skuid = a.SKUID
									join RetailOrder c on c.id = a.retailorderid
									join object c1 on c1.id = c.id
									join BusinessUnit d on d.id = c.BusinessUnitID
									join object d1 on d1.id = d.id
									where d1.code = '{0}'		
										and c1.code = '{1}'		
										and a.Sequence = '{2}'	
										and b.Active = 1";

            query = string.Format(query, _manager.Config.CodLoja, PedNumber, orderItem);

            var cod = _manager.DataConnection.SqlQueryUniq(query);
            var prodPed = new PedidoProduto(_manager);
            prodPed.GetProdBipado(cod);

            return prodPed;
        }

        /// <summary>
        /// Write-only and forwarded, so the context is stored on the shared Manager, not on this
        /// object.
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
        /// Negative numbers are returned as their absolute value, padded to six digits when the
        /// text is shorter than six characters. For example, "-123" gives "000123" and "-1234567"
        /// gives "1234567". Non-negative numbers come back unchanged. A null number converts to 0
        /// and returns null, while non-numeric text throws.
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
        /// Any non-null, non-empty number counts as open, including whitespace.
        /// </summary>
        public bool OpenedPed
        {
            get
            {
                if (_mPedNumber != string.Empty && _mPedNumber != null)
                    return true;
                return false;
            }
        }

        public string IdSaler
        {
            get { return _mIdSaler; }
            set { _mIdSaler = value; }
        }

        public int PesquisaEstoqueLoja
        {
            get { return _mPesquisaEstoqueLoja; }
            set { _mPesquisaEstoqueLoja = value; }
        }

        /// <summary>
        /// Totals helper for the current order. OpenOrder replaces it with a new instance, and
        /// UpdateTotOrder and CancelOrder refresh it with SetTotPed.
        /// </summary>
        public IPedidoTotal TotPed { get; set; }

        /// <summary>
        /// Emission date of the order with this code in the configured store, converted with
        /// ToDateTime.
        /// </summary>
        public DateTime RetornaDataPedido(string pedido)
        {
            var query = @"
                select [Emissao]
					from [CPedidoVarejo] a (nolock)
					where a.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
						and a.[Codigo] = '" + pedido + @"'
                ";

            return _manager.SqlQueryUniq(query).ToDateTime();
        }

        public DateTime RetornaDataPedido()
        {
            return RetornaDataPedido(PedNumber);
        }

        /// <summary>
        /// Gets the next pre-sale sequence before the update, so the sequence advances even if the
        /// update fails. It then stamps FinishedOn, sets TypeCode from the TipoPrevenda app setting
        /// and clears PedNumber. The returned sequence is the one reserved in the call.
        /// </summary>
        public string TransformaPedidoEmPreVenda(int id)
        {
            var sequencial = GetNextSequencialPreVenda();

            string strSQL = @"
                update a set 
                    [FinishedOn] = getdate(), 
                    [TypeCode] = '" + WebConfigurationManager.AppSettings["TipoPrevenda"] + @"' 
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on a.ID = b.ID
                    where b.[Codigo] = '" + _manager.Pedido.PedNumber + @"'
                       and b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'";

            try
            {
                _manager.SqlExecute(strSQL);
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
            return null;
        }

        public string GetNextSequencialPreVenda()
        {
            return GetNextSequencialPreVenda(0);
        }

        /// <summary>
        /// Starts from the store's stored SEQUENCIA_PRE_VENDA, or 1 when it is null, and steps
        /// forward while loja_pedido already holds that value padded to ten digits. For example, a
        /// stored 5 with 5 and 6 already used gives 7, and "0000000007" is written back and
        /// returned. Convert.ToInt32 of the stored text drops the leading zeros.
        /// </summary>
        private string GetNextSequencialPreVenda(int id)
        {
            string sequencial = string.Empty;
            int sequencialtemp = 0;

            try
            {
                sequencial = "select isnull(SEQUENCIA_PRE_VENDA, '0000000000001') SEQUENCIAL from lojas_varejo where codigo_filial = '" + _manager.Config.CodLoja + "'";
                sequencialtemp = Convert.ToInt32(_manager.SqlQueryUniq(sequencial));

                int aux = 0;

                while (aux == 0)
                {

                    string c = _manager.SqlQueryUniq(@"select sequencial_pre_venda from loja_pedido where sequencial_pre_venda= '" + sequencialtemp.ToString().PadLeft(10, '0') + @"' and codigo_filial_origem = '" + _manager.Config.CodLoja + @"'");
                    if (string.IsNullOrEmpty(c))
                    {
                        aux = 1;
                    }
                    else
                    {
                        aux = 0;
                        sequencialtemp++;
                    }
                }

                sequencial = "update lojas_varejo set sequencia_pre_venda = '" + sequencialtemp.ToString().PadLeft(10, '0') + @"' where codigo_filial = '" + _manager.Config.CodLoja + "'";

                _manager.SqlQuery(sequencial);
            }
            catch
            {
                // On any failure it adds the SEQUENCIA_PRE_VENDA column and then calls
                // TransformaPedidoEmPreVenda, which in turn calls GetNextSequencialPreVenda again.
                // The value returned below is whatever sequencialtemp held when the failure
                // happened.
                _manager.SqlExecute(@"alter table lojas_varejo add SEQUENCIA_PRE_VENDA [char](13)");

                TransformaPedidoEmPreVenda(0);
            }
            return sequencialtemp.ToString().PadLeft(10, '0');
        }

        /// <summary>
        /// Exactly one of the four branches runs. With stock control on and a non-exchange item,
        /// stock is checked and the normal InsertItem is used. In every other combination the
        /// helper's InsertItemGerenteValidado is called with true. Totals are recomputed
        /// afterwards.
        /// </summary>
        public bool InsertItemGerenteValidado(IPedidoProduto pItem, bool gerenteValidado, bool pTroca)
        {
            bool retorno = false;

            try
            {
                if (!OpenOrderSaler())
                    throw new DataAccessLayerException("Erro ao inserir o vendedor para o item do Pedido!");
 
                _pItemPed.Item = pItem;

                if (pItem.PrecoProduto == Convert.ToDouble(0))
                    throw new DataAccessLayerException("Não é possível inserir o produto! O produto está sem preço.");

                if (_manager.Config.BloqueiaEstoque && !pTroca)
                {
                    if (validEstoque(1, false))
                        retorno = _pItemPed.InsertItem(pTroca);
                    else
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                }

                if (!_manager.Config.BloqueiaEstoque && !pTroca)
                {
                    retorno = _pItemPed.InsertItemGerenteValidado(true, pTroca);
                }

                if (_manager.Config.BloqueiaEstoque && pTroca)
                {
                    retorno = _pItemPed.InsertItemGerenteValidado(true, pTroca);
                }

                if (!_manager.Config.BloqueiaEstoque && pTroca)
                {
                    retorno = _pItemPed.InsertItemGerenteValidado(true, pTroca);
                }
 
                UpdateTotOrder();

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public string ValidaVendaSuspensa()
        {
            // With a single-terminal setup the running terminal is used, otherwise the configured
            // one.
            string terminal = _manager.Config.TerminalUnico ? _manager.Config.TerminalCorrente : _manager.Config.Terminal;

            if (terminal == null)
                throw new Exception("Não foi possível localizar o terminal configurado");

            // Returns the code of one saved order on this terminal that has no TerminoEm, so
            // callers can resume it. The result is whatever SqlQueryUniq yields when no order
            // matches.
            var query = $@"
					select 
                        top 1 Codigo
					    from [CPedidoVarejo] a
					    where a.[TerminoEm] is null
					        and a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
					        and a.[Terminal.Codigo] = '{terminal}'
					        and a.[Status] = {(int)entities.StatusPedido.Salvo}";

            return _manager.SqlQueryUniq(query);
        }

        /// <summary>
        /// Resolves the client by CPF first and throws BusinessException without updating when none
        /// is found. Otherwise the order's CustomerID is set to that client.
        /// </summary>
        public void AlteraClientePedido(string cpf, string pedido)
        {
            var buscaCliente = new Cliente();
            var cliente = buscaCliente.GetByCPF(cpf);

            if (cliente == null)
                throw new BusinessException($"Não foi possível alterar o cliente da pre-venda, porque o cliente com o CPF '{cpf}' não pôde ser encontrado.");

            var query = $@"
                update a set 
                    CustomerID = '{cliente.ID}'
				    from [RetailOrder] a
				        join [CPedidoVarejo] b on a.[ID] = b.[ID]
				    where b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
				        and b.[Codigo] = '{pedido}'
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Only StatusCode changes. The dates, terminal and invoicing state are left as they are.
        /// </summary>
        public void UpdateStatus(string pedido, entities.StatusPedido statuspedido)
        {
            var query = $@"
                update a set 
                    [StatusCode] = '{(int)statuspedido}' 
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                        and b.[Codigo] = '{pedido}' 
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Writes the discount, surcharge and total from the entity as they are, without
        /// recomputing. The decimals are written as unquoted ToSqlString values.
        /// </summary>
        public void UpdateDescontoPedido(entities.Pedido pedido)
        {
            var query = @"
                update a set
					[TotalDiscount] = " + pedido.Desconto.ToSqlString() + @",
                    [DiscountRate] = " + pedido.PercentualDesconto.ToSqlString() + @",
					[Total] = " + pedido.Total.ToSqlString() + @",
                    [TotalAddedOn] = " + pedido.Acrescimo.ToSqlString() + @",
                    [AddedOnRate] = " + pedido.PercentualAcrescimo.ToSqlString() + @"
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[Codigo] = '" + pedido.Numero + @"' 
                    ";


            _manager.SqlExecute(query);
        }

        public void UpdateDescontoFidelidadePedido(entities.Pedido pedido)
        {
            // Placeholders {0} to {5} take discount, subtotal, total, loyalty discount, store code
            // and the pedido argument. The loyalty discount is stored in Discharged.
            var query = string.Format(@"
                update a set
					[TotalDiscount] = '{0}',
					[Subtotal] = '{1}',
					[Total] = '{2}',
					[Discharged] = '{3}'
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '{4}'
                        and b.[Codigo] = '{5}' 
                    ",
            pedido.Desconto.ToSqlString(),
            pedido.Subtotal.ToSqlString(),
            pedido.Total.ToSqlString(),
            pedido.DescontoFidelidade.ToSqlString(),
            _manager.Config.CodLoja,
            pedido);

            _manager.SqlExecute(query);
        }

        public void UpdateSlipDesconto(entities.Pedido pedido)
        {
            // Single quotes in SlipDesconto are doubled so the text stays inside its SQL literal.
            var query = $@"
                update a set
                    [CardMessage] = '{pedido.SlipDesconto.Replace("'","''")}'
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                        and b.[Codigo] = '{pedido}' 
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Reads the first operation rule for this client type and the configured sale operation,
        /// or returns null when there is none. INATIVO is the bitwise NOT of the operation's Ativo
        /// flag.
        /// </summary>
        public entities.LojaOperacaoCliente GetLojaOperacaoCliente(string tipovarejo)
        {
            var query = @"
                select 
				    [OperacaoVenda.Nome] = a.[OperacaoVenda.Nome], 
				    [PercentualDesconto] = a.[PercentualDesconto], 
				    [INATIVO] = ~b.[Ativo], 
				    [TipoCliente.Nome] = a.[TipoCliente.Nome]
			        from [COperacaoVendaTipoClientePermitido] a (nolock)
                        join [COperacaoVenda] b (nolock) on a.[OperacaoVenda.ID] = b.[ID]
			        where a.[TipoCliente.Codigo] = '" + tipovarejo + @"' 
                        and a.[OperacaoVenda.Codigo] = '" + _manager.Config.CodOperacao + @"'";

            var tbControl = _manager.SqlQuery(query);

            if (tbControl.HasRows)
            {
                var item = tbControl.DataTable.Rows[0];
                return new entities.LojaOperacaoCliente()
                {
                    OperacaodeVenda = item["OperacaoVenda.Nome"].ToInt32(),
                    DescontoVenda = item["PercentualDesconto"].ToDouble(),
                    Inativo = item["INATIVO"].ToBoolean(),
                    TipoVenda = item["TipoCliente.Nome"].ToString()
                };
            }

            return null;
        }

        /// <summary>
        /// Only changes the status, unlike ReOpenOrder, which also checks invoicing, the date and
        /// the terminal.
        /// </summary>
        public void Reopen(string pedido, entities.StatusPedido statuspedido)
        {
            UpdateStatus(pedido, statuspedido);
        }

        /// <summary>
        /// Moves the order to the configured terminal's cash register. The subquery has to return
        /// at most one ID.
        /// </summary>
        public void AlteraTerminal(string numero)
        {
            var query = @"
                update a set
                    [CashRegisterID] = (select [ID] from [CTerminal] (nolock) where [Codigo] = '" + _manager.Config.Terminal + @"' and [Filial.CodigoFilial] = '" + _manager.Config.CodLoja + @"')
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[Codigo] = '" + numero + @"' 
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// The bool is interpolated as 'True' or 'False', which SQL Server converts to 1 or 0 for a
        /// bit column.
        /// </summary>
        public void AlterarSequencial(bool sequencial, string pedido)
        {
            var query = $@"
                update a set [IsAutoNumber] = '{sequencial}' 
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on a.ID = b.ID
                    where b.[Filial.CodigoFilial] = '{_manager.Config.CodLoja}'
                        and b.[Codigo] = '{pedido}'";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets the order's operator to the contact of the seller with this code. An unknown code
        /// sets OperatorID to NULL.
        /// </summary>
        public void RefreshVendedor(string pedido, string vendedor)
        {
            var query = @"
                update a set 
                    [OperatorID] = (select [Contato.ID] from [CVendedor] (nolock) where [Contato.Codigo] = '" + vendedor + @"')
					from [RetailOrder] a
					    join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and b.[Codigo] = '" + pedido + @"' 
                    ";

            _manager.SqlExecute(query);
        }

        public List<entities.Pedido> GetVendasSuspensas()
        {
            // Lists suspended orders through the common filter, so the per-seller restriction also
            // applies, newest code first.
            string query = GetQueryAll(null, null, (int)entities.StatusPedido.Suspenso, null, null, null, null, null, null);

            query = $"select * from ({query}) so order by Codigo desc";

            return ConvertData(_manager.SqlQuery(query));
        }

        public void SetOperator(string codigo, string codigoOperador)
        {
            RefreshVendedor(codigo, codigoOperador);
        }

        [Obsolete]
        public bool SetTicketTroca(string tickettroca, string ticket, string codigofilial)
        {
            // Reads the electronic document key of the invoice behind the exchange ticket in this
            // store. It then stores that key as the referenced key on every item of the target
            // ticket in the same store. If the exchange ticket is not found, @chave stays NULL and
            // the items get NULL.
            var query = " declare @chave varchar(64)" + System.Environment.NewLine +
                        "                        select @chave = b.edockey from " + System.Environment.NewLine +
                        "	                        retailticket a join object ao on a.id = ao.id" + System.Environment.NewLine +
                        "	                        join invoice b on a.invoiceid = b.id" + System.Environment.NewLine +
                        "	                        join businesspartner c on a.businessunitid = c.id" + System.Environment.NewLine +
                        "	                        join object co on co.id = c.id" + System.Environment.NewLine +
                        "	                        where ao.code = '" + tickettroca + @"' and co.code = '" + codigofilial + "' " + System.Environment.NewLine +
                        "	                        print @chave" + System.Environment.NewLine +
                        "                         update\tretailticketitem set changedkeyreferenced = @chave where " + System.Environment.NewLine +
                        " \t                        retailticketid in (" + System.Environment.NewLine +
                        "                         select a.id from retailticket a join object ao on a.id = ao.id" + System.Environment.NewLine +
                        "	" + System.Environment.NewLine +
                        "	                        join businesspartner c on a.businessunitid = c.id" + System.Environment.NewLine +
                        "	                        join object co on co.id = c.id" + System.Environment.NewLine +
                        "	                        where ao.code = '" + ticket + @"' and co.code = '" + codigofilial + @"'" + System.Environment.NewLine +
                        "                         )";

            _manager.SqlExecute(query);

            return true;
        }

        [Obsolete("Método desenvolvido anteriormente ao JalriRen")]
        public void CreateCustomerCredit(entities.Pedido pedido, decimal valor)
        {
        }

        public void RefreshOperador(string pedido, string vendedor)
        {
            RefreshVendedor(pedido, vendedor);
        }

        /// <summary>
        /// Inserts only when stock control is on, the item is not an exchange and stock is
        /// available. In every other case it returns false without inserting. Totals are recomputed
        /// either way.
        /// </summary>
        public bool InsertValeProdutoItem(IPedidoProduto pItem, bool pTroca, bool brinde)
        {
            bool retorno = false;

            try
            {
                if (!OpenOrderSaler())
                    throw new DataAccessLayerException("Erro ao inserir o vendedor para o item do Pedido!");

 
                _pItemPed.Item = pItem;

                if (pItem.PrecoProduto == Convert.ToDouble(0))
                    throw new DataAccessLayerException("Não é possível inserir o produto! O produto está sem preço.");

                if (_manager.Config.BloqueiaEstoque && !pTroca)
                    if (validEstoque(1, false))
                        retorno = _pItemPed.InsertItem(pTroca, brinde);
                    else
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                else
                    retorno = false;

                UpdateTotOrder();

                return retorno;
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public void SetTipoPedido(string pedido)
        {

        }

        /// <summary>
        /// Passes the custom ticket number, NFe flag, carrier, volumes and weight as positional
        /// arguments to GenerateVendaVarejo. Freight type, extra information, presence and freight
        /// value are not passed by this overload.
        /// </summary>
        public void GenerateTicket(string pedido, string terminal, string ticketPersonalizado, int emiteNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete)
        {
            string query = $@"declare @id uniqueidentifier 
                    
                set @id = (
                    select id 
                        from [CPedidoVarejo] 
                        where [Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                            and [Codigo] = '{pedido}')

                exec [dbo].[GenerateVendaVarejo] @id, '{ticketPersonalizado}', '{emiteNFE}', '{transportadora}', '{volumes}', '{peso}'
                ";

            _manager.SqlExecute(query);
        }

        public void ValidarTicketPersonalizado(string ticket)
        {
            // Checks the ticket number across every store, unlike validateBoleta, which is limited
            // to the configured store.
            string query = $"select count(0) from [CVendaVarejo] a (nolock) where a.[Codigo] = '{ticket}'";

            if (_manager.SqlQueryUniq(query).ToInt32() > 0)
                throw new BusinessException($"Este número de boleta ({ticket}) já foi utilizado em tickets. ");
        }

        /// <summary>
        /// Changes the seller on the single item matched by order code, store and sequence. The
        /// order's operator is left unchanged.
        /// </summary>
        public void ChangeVendorItem(entities.Pedido pedido, entities.ItemPedido itemPedido, entities.Vendedor vendedor)
        {
            var query = $@"
                update a set 
                    SellerID = (select x.id from Seller x join Object x1 on x1.ID = x.ID where x1.Code = '{vendedor.Codigo}')
					from [RetailOrderItem] a
    					join [CItemPedidoVarejo] b on a.[ID] = b.[ID]
					where b.[PedidoVarejo.Codigo] = '{pedido.Numero}' 
					    and b.[PedidoVarejo.Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
					    and b.[Sequencia] = '{itemPedido.Item}'
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Sets the order operator first, then the seller on every item of the order, whatever the
        /// sequence.
        /// </summary>
        public void ChangeVendorsPedido(entities.Pedido pedido, entities.Vendedor vendedor)
        {
            RefreshVendedor(pedido.Numero, vendedor.Codigo);

            var query = @"
                update a set 
                    SellerID = (select x.id from Seller x join Object x1 on x1.ID = x.ID where x1.Code = '" + vendedor.Codigo + @"')
					from [RetailOrderItem] a
    					join [CItemPedidoVarejo] b on a.[ID] = b.[ID]
					where b.[PedidoVarejo.Codigo] = '" + pedido.Numero + @"' 
					    and b.[PedidoVarejo.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                    ";

            _manager.SqlExecute(query);
        }

        [Obsolete("Estrutura nativa não necessita deste recurso.")]
        public void RemoveVendorItem(entities.Pedido pedido)
        {
        }

        public void ChangeVendor(entities.Pedido pedido, entities.Vendedor vendedor)
        {
            RefreshVendedor(pedido.Numero, vendedor.Codigo);
        }

        /// <summary>
        /// A boleta is rejected when the configured store already has a pre-sale or a sale ticket
        /// with that code. The pre-sale check runs first, so its message wins when both exist.
        /// </summary>
        public void validateBoleta(string pBoleta)
        {
            string query = $@"
                select count(0) 
                    from [CPedidoVarejo] a (nolock)
					where a.[Codigo] = '{pBoleta}' 
					    and a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                    ";

            if (_manager.SqlQueryUniq(query).ToInt32() > 0)
                throw new AlreadyExistsException("Esta númeração de boleta já foi utilizada em pré-venda.");

            query = $@"
                select count(0) 
                    from [CVendaVarejo] a (nolock)
					where a.[Codigo] = '{pBoleta}' 
					    and a.[Filial.CodigoLoja] = '{_manager.Config.CodLoja}'
                    ";

            if (_manager.SqlQueryUniq(query).ToInt32() > 0)
                throw new AlreadyExistsException("Esta númeração de boleta já foi utilizada em ticket.");
        }

        public bool InsertItemOMNI(IPedidoProduto pItem, bool pTroca)
        {
            return InsertItem(pItem, pTroca);
        }

        public void SetImpressoOMNI(string pedido, string codigoFilial)
        {
            // The only update here that uses SQL parameters. A null codigoFilial falls back to the
            // configured store.
            _manager.SqlExecute(@"update a set [ImpressoOMNI] = 1
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Codigo] = @pedido and b.[Filial.CodigoLoja] = @codigoFilial",
                new PairColumnValue("@pedido", pedido),
                new PairColumnValue("@codigoFilial", codigoFilial ?? _manager.Config.CodLoja));
        }

        /// <summary>Pedidos OMNI da loja ainda não impressos, dos terminais informados.</summary>
        public List<entities.Pedido> GetPedidosImpressaoOMNI(string terminal)
        {
            // Splits a comma list and strips spaces and single quotes, dropping empty entries. For
            // example, "01, '02',," gives 01 and 02, bound as @terminal0 and @terminal1. An empty
            // or null list adds no terminal condition, so unprinted orders from every terminal are
            // returned.
            var terminais = (terminal ?? string.Empty).Split(',').Select(t => t.Trim().Trim('\'')).Where(t => t.Length > 0).ToList();
            var parametros = terminais.Select((t, i) => new PairColumnValue("@terminal" + i, t)).ToArray();
            var filtro = "isnull(a.[ImpressoOMNI], 0) = 0"
                + (parametros.Length == 0 ? "" : " and b.[Terminal.Codigo] in (" + string.Join(",", parametros.Select(p => p.ParameterName)) + ")");
            var pedidos = GetPedidosOMNI(filtro, parametros);
            // Loads the items of each order with one GetItens query per order.
            foreach (var pedido in pedidos)
                pedido.Itens = GetItens(pedido.Numero);
            return pedidos;
        }

        /// <summary>
        /// Digits-only CPF, as in CloseOrder, written to the order with this entity's number.
        /// </summary>
        public void UpdateCPF(entities.Pedido pedido, string cpf)
        {
            if (!string.IsNullOrWhiteSpace(cpf))
                cpf = Regex.Replace(cpf, @"[^\d]", "");

            string query = @"
                update a set 
                    CPF = '" + cpf + @"'
					from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
					where b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"' 
                        and b.[Codigo] = '" + pedido.Numero + @"'
                    ";

            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Finds the price of a product on an earlier sale. First it reads the document key of the
        /// ticket's invoice with eDocStatusCode '5' for this store; the joins require the ticket to
        /// have payments. If a key row was found, the unit price of a positive line for the
        /// barcode's SKU is looked up. If no price results and the ticket is numeric, a net price
        /// is computed from the pre-sale with that code.
        /// </summary>
        public entities.RetornoPedido GetPrecoChavePedido(string ticket, string filial, string codigobarra, string cpf)
        {
            var retorno = new entities.RetornoPedido();

            string query = @"select 
										isnull(c.eDocKey, '') as chave
									from RetailTicket a 
									join Object a1 on a1.ID = a.id
									join RetailTicketPayment b on b.RetailTicketID = a.id
									left join Invoice c on c.ID = a.InvoiceID
									join BusinessUnit d on d.ID = a.BusinessUnitID
									join Object d1 on d1.ID = d.id
									where a1.Code = '" + ticket + "' and d1.Code = '" + filial + "' and c.eDocStatusCode = '5'";

            var items = _manager.SqlQuery(query);
            if (items.HasRows)
            {
                retorno.chaveReferencia = items.GetColumn("chave");
                retorno.ticketOrigem = ticket;
            }

            if (!string.IsNullOrWhiteSpace(retorno.ticketOrigem))
            {
                string q = @"select 
										a.UnitPrice 
									from RetailTicketItem a
									join SKU b on b.ID = a.SKUID
									where a.Amount > 0 
										and a.Qtty > 0 
									and a.RetailTicketID = (select x.id from RetailTicket x join object x1 on x1.id = x.id where x1.code = '" + retorno.ticketOrigem + "') " +
                                                                " and b.ID = (select skuid from BarCode where Code = '" + codigobarra + "')";

                var items1 = _manager.SqlQuery(q);
                if (items1.HasRows)
                    retorno.precoProduto = items1.GetColumn("preco_liquido").ToString();
            }

            if (string.IsNullOrWhiteSpace(retorno.precoProduto))
            {
                if (int.TryParse(ticket, out int ticketTgt))
                {
                    // Net price is UnitPrice minus the item discount percentage, minus the order
                    // discount percentage applied to the order subtotal. For example, UnitPrice
                    // 100, item rate 10, subtotal 300 and order rate 2 give 100 - 10 - 6 = 84.
                    string q = @"	select 
										        a.UnitPrice - (a.UnitPrice * (a.DiscountRate * 0.01)) - (b.Subtotal * (b.DiscountRate * 0.01)) 
										        from 
										        RetailOrderItem a 
										        join RetailOrder b on b.ID = a.RetailOrderID
										        join Object b1 on b1.ID = b.ID
										        join BusinessUnit d on d.ID = b.BusinessUnitID
										        join Object d1 on d1.ID = d.id 
										        join SKU e on e.ID = a.SKUID
									        where 
									        b1.Code = '" + ticket + @"' " + System.Environment.NewLine +
                                                    "									        and d1.Code = '" + filial + @"' " + System.Environment.NewLine +
                                                    "									        and e.ID = (select skuid from BarCode where Code = '" + codigobarra + "')";

                    retorno.precoProduto = _manager.SqlQueryUniq(q);
                }
            }

            return retorno;
        }

        public List<entities.ItemReferencia> GetItensComReferenciaTroca(string pedido, string filial)
        {
            var itens = new List<entities.ItemReferencia>();

            // Exchange lines are taken to be the non-cancelled items with a quantity below 1. The
            // origin store is the order object's name, which OpenOrder sets equal to the order
            // code. refnfe is always empty.
            string query = @"select 
							'' as refnfe, 
							b1.code as tickettrocaorigem, 
							b1.name as filialtrocaorigem, 
							(select top 1 code from BarCode where SKUID = a.skuid) as codigo_barra 
						from retailorderitem a 
						join RetailOrder b on b.ID = a.RetailOrderID
						join object b1 on B1.id = b.id 
						where 
						b1.code = '" + pedido + @"' " +
                                            @"	and a.iscancelled = 0
							and a.qtty < 1";

            var items = _manager.SqlQuery(query);

            // DataRow column lookup ignores case, so the upper-case names match the lower-case
            // aliases of the query.
            foreach (var item in items.DataTable.Select().ToList())
            {
                var itm = new entities.ItemReferencia
                {
                    CodigoFilial = item["FilialTrocaOrigem"].ToString(),
                    TicketOrigem = item["TicketTrocaOrigem"].ToString(),
                    REFNFE = item["REFNFE"].ToString(),
                    CodigoBarra = item["CODIGO_BARRA"].ToString()
                };

                itens.Add(itm);
            }

            return itens;
        }

        public void SetMarcadoTroca(string pedido, string filial, string codigobarra)
        {
        }

        public decimal GetMinPayment(string codPgto, string tipoPgto)
        {
            // Matches the payment term by code or the payment method by code, and takes the
            // method's minimum, then the term's, then 0. Convert.ToDecimal turns a null result
            // into 0.
            string query = @"select 
									coalesce(b.MinimumAmount, a.MinimumAllowed, 0) as VALOR_MINIMO
								from PaymentTerm a
								join Object a1 on a1.ID = a.id
								left join PaymentMethod b on b.PaymentTermID = a.ID
								left join Object b1 on b1.ID = b.id
								where a1.Code = '" + codPgto + "' or b1.Code = '" + tipoPgto + "'";

            return Convert.ToDecimal(_manager.SqlQueryUniq(query));
        }

        /// <summary>
        /// Returns the remaining balance after the payment-condition discount, not the discount
        /// itself. The balance is Total minus Pago, and the percentage comes from the payment
        /// condition, then the operation default, then 0. For example, Total 250, Pago 50 and 5
        /// percent give 200 × 0.95 = 190.
        /// </summary>
        public decimal CreatePriceDiscount()
        {
            decimal desconto;
            desconto = 0;
            string s = string.Empty;
            entities.Pedido entidade = _manager.Pedido.Get(_manager.Pedido.PedNumber);
            decimal total = (entidade.Total - entidade.Pago);

            s = @"
                select coalesce(c.[PercentualDesconto], b.[Desconto.PercentualPadrao], 0)
	                from [COperacaoVendaCondicaoPagamentoPermitida] a (nolock)
		                join [COperacaoVenda] b (nolock) on a.[OperacaoVenda.ID] = b.[ID]
		                join [CCondicaoPagamento] c (nolock) on a.[CondicaoPagamento.ID] = c.[ID]
	                where a.[OperacaoVenda.Codigo] = '" + _manager.Config.CodOperacao + @"' 
		                and a.[CondicaoPagamento.Codigo] = '" + _manager.Payment.CodPgto + @"'
                ";

            desconto = (Convert.ToDecimal(_manager.SqlQueryUniq(s)));

            total = ((100 - desconto) / 100) * total;

            return total;
        }

        /// <summary>
        /// Public stock check for a given item, which is assigned to the helper first. It differs
        /// from the private check by counting only pre-sale items on orders with status 1, from any
        /// day. Convert.ToInt16 limits the summed quantity to the short range. PesquisaEstoqueLoja
        /// is subtracted and reset as before.
        /// </summary>
        public bool validEstoque(int v1, bool v2, IPedidoProduto numero)
        {

            _pItemPed.Item = numero;
            var loja = _manager.Config.CodLoja;
            var sku = _pItemPed.Item.Produto;
            var variante = _pItemPed.Item.CorProduto;
            var posicao = _pItemPed.Item.TamProduto;

            var query = $@"
                    select sum(a.Quantidade)
                        from (
                            select a1.[Quantidade]
                                from [CPosicaoEstoque] a1 
                                where a1.[Estoque.Filial.CodigoLoja] = '{loja}'
                                    and a1.[SKU.Produto.Codigo] = '{sku}'
                                    and a1.[SKU.Variante.Codigo] = '{variante}'
                                    and a1.[SKU.Posicao.Codigo] = '{posicao}'
                            union all
                            select a1.[Quantidade]
	                            from [CItemPedidoVarejo] a1 (nolock)
		                            join [CPedidoVarejo] b1 (nolock) on a1.[PedidoVarejo.ID] = b1.ID
	                            where b1.[VendaVarejo.ID] is null /* sem movimentação física de estoque */
		                            and a1.[PedidoVarejo.Filial.CodigoLoja] = '{loja}'
		                            and a1.[SKU.Produto.Codigo] = '{sku}'
		                            and a1.[SKU.Variante.Codigo] = '{variante}'
		                            and a1.[SKU.Posicao.Codigo] = '{posicao}'
		                            and a1.[IndicaCancelado] = 0
		                            and b1.Status = 1 /* Concluído */
		                            {(v2 ? "and a1.[PedidoVarejo.Codigo] != '" + PedNumber + "'" : string.Empty)}
                            ) a
                    ";

            int estoque = (Convert.ToInt16(_manager.SqlQueryUniq(query)) - PesquisaEstoqueLoja);

            PesquisaEstoqueLoja = 0;

            return (estoque >= v1);
        }

        /// <summary>
        /// Returns the LimiteNFCe value of the state with this abbreviation as text, without
        /// conversion.
        /// </summary>
        public string ValidaLimiteNota(string uf)
        {
            var query = @"
                select LimiteNFCe from CEstado where Sigla = '" + uf + @"'
                ";

            string valor = _manager.SqlQueryUniq(query);

            return valor;
        }

        public void UpdateTipoLojaPedido(string numero)
        {
            // Holds the store code despite its name. Without a session it comes from the
            // POS.Filial.Codigo parameter, otherwise from the configured store.
            string terminal = string.Empty;

            if (_manager.Context.Session == null)
            {
                terminal = new Config().GetParametro("POS.Filial.Codigo")?.ValorAtual;
            }
            else
                terminal = _manager.Config.CodLoja;

            // Points the order's payment condition at the condition with code '##', matched by
            // order code and that store.
            var query = @"
					update a set [CondicaoPagamento.ID]  = (select id from CCondicaoPagamento where Codigo = '##')  from CPedidoVarejo a where Codigo = '" + numero + @"' and [Filial.CodigoLoja] = '" + terminal + "'";

            _manager.SqlExecute(query);
        }
    }
}
