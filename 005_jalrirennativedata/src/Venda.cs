/*
 * Reads the configured store's retail sales through SQL views and maps each result row into sale,
 * sale-item or per-seller summary objects. It also cancels sales and reassigns sellers with direct
 * SQL updates. Every statement is built as text: the base SELECT properties (Query,
 * QueryAllVendedor, QueryConsolidado) fix the store from the Manager's configuration, and the
 * GetQuery* builders wrap a base SELECT in an outer SELECT that holds the optional filters. The
 * public methods pass that text to the Manager and turn the DataTable rows into objects with
 * ConvertData, ConvertDataVendedor or inline projections. Cancelling by invoice first finds the
 * ticket code and date, then hands them to CancelarVendaByTicket, which runs every update inside
 * one SQL transaction.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Web;

namespace jalriren.nativedata
{
    public partial class Venda : IVenda
    {
        /// <summary>
        /// Shared by every method: it supplies the store code (Config.CodLoja), the seller and
        /// manager flags, the logged-in user id, and the SqlQuery, SqlQueryUniq and SqlExecute
        /// calls that run the text built here. It is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Builds its Manager from HttpContext.Current, so this constructor picks up whatever
        /// request context is current on the calling thread.
        /// </summary>
        public Venda()
            : this(new Manager(HttpContext.Current))
        {
        }

        /// <summary>
        /// Lets the caller supply the Manager, so the store configuration and database access can
        /// come from outside an HTTP request.
        /// </summary>
        public Venda(Manager pManager)
        {
            // The only assignment of the field; every query built later reads its configuration
            // through this instance.
            _manager = pManager;
        }

        #region Methods

        /// <summary>
        /// Doubles each single quote so a value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null, and C# concatenation turns that into an
        /// empty string, so a null filter value produces '' in the SQL text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Maps every row of the result of Query (or a query wrapped around it) into one Venda.
        /// Each nested object (terminal, payment condition, customer, branch, seller, invoices,
        /// order) is always created, even when the joined columns are empty. That is why later code
        /// can read fields such as NotaFiscalReferencia.Serie.Codigo without null checks.
        /// </summary>
        private static List<jalriren.entities.Venda> ConvertData(data.Data.TableControl data)
        {
            // Select() with no filter returns all rows of the DataTable, and ToList materialises
            // them before the projection. An empty table therefore yields an empty list, not null.
            var itens = (from item in data.DataTable.Select().ToList()
                         select new jalriren.entities.Venda
                         {
                             // Column keys with dots, such as "Cliente.Contato.Email", must match
                             // the bracketed aliases produced by the view or by the Query select
                             // list. A renamed alias makes the DataRow indexer throw at run time
                             // rather than at compile time. The Filial block is filled from the
                             // same columns here and inside NotaFiscal.
                             ID = item["ID"].ToGuid(),
                             Troca = item["ValorTroca"].ToDecimal(),
                             Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                             Terminal = new entities.Terminal
                             {
                                 Codigo = item["Terminal.Codigo"].ToString(),
                             },
                             Pecas = item["NumeroItens"].ToInt32(),
                             Ticket = item["Codigo"].ToString(),
                             Status = item["Status"].ToEnum(StatusVenda.Confirmada),
                             Subtotal = item["ValorSubtotal"].ToDecimal(),
                             Total = item["ValorTotal"].ToDecimal(),
                             ValorPago = item["ValorTotal"].ToDecimal(), // pego do valor total pois não há uma coluna em que o mesmo tem o valor pago.
                             Desconto = item["ValorDesconto"].ToDecimal(),
                             Acrescimo = item["ValorAcrescimo"].ToDecimal(),
                             DescontoCondicaoPagamento = item["ValorDescontoCondicaoPagamento"].ToDecimal(),
                             CondicaoPagamento = new CondicaoPagamento
                             {
                                 ID = item["CondicaoPagamento.ID"].ToGuid(),
                                 Codigo = item["CondicaoPagamento.Codigo"].ToString(),
                                 Nome = item["CondicaoPagamento.Nome"].ToString()
                             },
                             Observacao = string.Empty,
                             NotaFiscalReferencia = new entities.NotaFiscal
                             {
                                 Numero = item["NotaReferenciada.Codigo"].ToString(),
                                 Serie = new SerieNF
                                 {
                                     Codigo = item["NotaReferenciada.serie.Codigo"].ToString()
                                 }
                             },
                             TabelaPreco = new entities.TabelaPreco
                             {
                                 ID = item["TabelaPreco.ID"].ToGuid(),
                                 Codigo = item["TabelaPreco.Codigo"].ToString(),
                                 Nome = item["TabelaPreco.Nome"].ToString()
                             },
                             OperacaoVenda = new entities.OperacaoVenda
                             {
                                 ID = item["OperacaoVenda.ID"].ToGuid(),
                                 Codigo = item["OperacaoVenda.Codigo"].ToString(),
                                 Nome = item["OperacaoVenda.Nome"].ToString()
                             },
                             Cliente = new entities.Cliente
                             {
                                 Codigo = item["Cliente.Contato.Codigo"].ToString(),
                                 CPF = item["Cliente.Contato.CPF"].ToString(),
                                 Nome = item["Cliente.Contato.Nome"].ToString().ToDefault(item["Cliente.Contato.NomeCompleto"].ToString()),
                                 NomeCompleto = item["Cliente.Contato.NomeCompleto"].ToString(),
                                 Endereco = new Endereco
                                 {
                                     Linha1 = item["Cliente.Contato.EnderecoCobranca.Linha1"].ToString(),
                                     Linha2 = item["Cliente.Contato.EnderecoCobranca.Linha2"].ToString(),
                                     Linha3 = item["Cliente.Contato.EnderecoCobranca.Linha3"].ToString(),
                                     Bairro = item["Cliente.Contato.EnderecoCobranca.Bairro"].ToString(),
                                     Cidade = new Cidade
                                     {
                                         Nome = item["Cliente.Contato.EnderecoCobranca.Cidade.Nome"].ToString()
                                     },
                                     Estado = new Estado
                                     {
                                         Sigla = item["Cliente.Contato.EnderecoCobranca.Estado.Nome"].ToString(),
                                         Nome = item["Cliente.Contato.EnderecoCobranca.Estado.Nome"].ToString()
                                     },
                                     CEP = item["Cliente.Contato.EnderecoCobranca.CEP"].ToString()
                                 },
                                 Email = item["Cliente.Contato.Email"].ToString(),
                                 Telefone = new Telefone
                                 {
                                     DDD = item["Cliente.Contato.Telefones.Celular.DDD"].ToString(),
                                     Numero = item["Cliente.Contato.Telefones.Celular.Numero"].ToString(),
                                     Tipo = TipoTelefone.Residencial
                                 }
                             },
                             Filial = new entities.Filial
                             {
                                 ID = item["Filial.Empresa.ID"].ToGuid(),
                                 Codigo = item["Filial.CodigoLoja"].ToString(),
                                 Nome = item["Filial.Empresa.Nome"].ToString(),
                             },
                             Vendedor = new entities.Vendedor
                             {
                                 ID = item["Vendedor.Contato.ID"].ToGuid(),
                                 Codigo = item["Vendedor.Contato.Codigo"].ToString(),
                                 Nome = item["Vendedor.Contato.Nome"].ToString(),
                                 NomeCompleto = item["Vendedor.Contato.Nome"].ToString(),
                             },
                             CriadoEm = item["TerminoEm"].ToDateTime(DateTime.Today),
                             NotaFiscal = new entities.NotaFiscal
                             {
                                 ID = item["NotaFiscal.ID"].ToGuid(),
                                 Numero = item["NotaFiscal.Codigo"].ToString(),
                                 IDCFSAT = item["NotaFiscal.SAT.NumeroEquipamento"].ToString(),
                                 Serie = new SerieNF
                                 {
                                     ID = item["NotaFiscal.ID"].ToGuid(),
                                     Codigo = item["NotaFiscal.Serie.Codigo"].ToString(),
                                     Nome = item["NotaFiscal.Serie.Nome"].ToString(),
                                     Especie = new entities.EspecieSerie
                                     {
                                         ID = item["NotaFiscal.Serie.Especie.ID"].ToGuid(),
                                         Codigo = item["NotaFiscal.Serie.Especie.Codigo"].ToString(),
                                         Nome = item["NotaFiscal.Serie.Especie.Nome"].ToString(),
                                         NumeroModeloFiscal = item["NotaFiscal.Serie.Especie.NumeroModeloFiscal"].ToString()
                                     }
                                 },
                                 Filial = new entities.Filial
                                 {
                                     ID = item["Filial.Empresa.ID"].ToGuid(),
                                     Codigo = item["Filial.CodigoLoja"].ToString(),
                                     Nome = item["Filial.Empresa.Nome"].ToString(),
                                 },
                                 NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal
                                 {
                                     Chave = item["NotaFiscal.Sefaz.Chave"].ToString(),
                                     ProtocoloAutorizacao = item["NotaFiscal.Sefaz.ProtocoloAutorizacao"].ToString(),
                                     DataAutorizacao = item["NotaFiscal.Sefaz.DataAutorizacao"].ToDateTimeNullable(),
                                     Status = item["NotaFiscal.Sefaz.Status"].ToString()
                                 }
                             },
                             Pedido = new entities.Pedido
                             {
                                 ID = item["PedidoVarejo.ID"].ToGuid(),
                                 Numero = item["PedidoVarejo.Codigo"].ToString()
                             },
                             SlipDesconto = item["NotasCupomDesconto"].ToString()
                         }).ToList();

            // Returns one Venda per row, in the order the SQL produced them.
            return itens;
        }

        /// <summary>
        /// Maps rows from QueryAllVendedor, where each row is one sale item joined to its sale. A
        /// ticket with three items therefore yields three Venda objects that share ID and Ticket.
        /// Each carries that item's quantity, value and seller in Quantidade, Total, Subtotal and
        /// Vendedor.
        /// </summary>
        private static List<jalriren.entities.Venda> ConvertDataVendedor(data.Data.TableControl data)
        {
            // Same enumeration as ConvertData: every row becomes one object, and an empty result
            // gives an empty list.
            var itens = (from item in data.DataTable.Select().ToList()
                         select new jalriren.entities.Venda
                         {
                             // Unlike ConvertData, Total comes from the item's signed and
                             // discounted "Item.ValorTotal" and Subtotal from the item's
                             // "Item.PrecoLiquido". The Vendedor is the item's seller, not the
                             // ticket's. The customer gets only code, CPF and name, with the name
                             // copied into NomeCompleto.
                             ID = item["ID"].ToGuid(),
                             Troca = item["ValorTroca"].ToDecimal(),
                             Emissao = item["Emissao"].ToDateTime(DateTime.Today),
                             Terminal = new entities.Terminal
                             {
                                 Codigo = item["Terminal.Codigo"].ToString(),
                             },
                             Ticket = item["Codigo"].ToString(),                             
                             Quantidade = item["Item.Quantidade"].ToInt32(),
                             Status = item["Status"].ToEnum(StatusVenda.Confirmada),
                             Total = item["Item.ValorTotal"].ToDecimal(),
                             Subtotal = item["Item.PrecoLiquido"].ToDecimal(),
                             CondicaoPagamento = new CondicaoPagamento
                             {
                                 ID = item["CondicaoPagamento.ID"].ToGuid(),
                                 Codigo = item["CondicaoPagamento.Codigo"].ToString(),
                                 Nome = item["CondicaoPagamento.Nome"].ToString()
                             },
                             TabelaPreco = new entities.TabelaPreco
                             {
                                 ID = item["TabelaPreco.ID"].ToGuid(),
                                 Codigo = item["TabelaPreco.Codigo"].ToString(),
                                 Nome = item["TabelaPreco.Nome"].ToString()
                             },
                             OperacaoVenda = new entities.OperacaoVenda
                             {
                                 ID = item["OperacaoVenda.ID"].ToGuid(),
                                 Codigo = item["OperacaoVenda.Codigo"].ToString(),
                                 Nome = item["OperacaoVenda.Nome"].ToString()
                             },
                             Cliente = new entities.Cliente
                             {
                                 Codigo = item["Cliente.Contato.Codigo"].ToString(),
                                 CPF = item["Cliente.Contato.CPF"].ToString(),
                                 Nome = item["Cliente.Contato.Nome"].ToString(),
                                 NomeCompleto = item["Cliente.Contato.Nome"].ToString(),
                             },
                             Filial = new entities.Filial
                             {
                                 ID = item["Filial.Empresa.ID"].ToGuid(),
                                 Codigo = item["Filial.CodigoLoja"].ToString(),
                                 Nome = item["Filial.Empresa.Nome"].ToString(),
                             },
                             Vendedor = new entities.Vendedor
                             {
                                 ID = item["Item.Vendedor.Contato.ID"].ToGuid(),
                                 Codigo = item["Item.Vendedor.Contato.Codigo"].ToString(),
                                 Nome = item["Item.Vendedor.Contato.Nome"].ToString(),
                                 NomeCompleto = item["Item.Vendedor.Contato.Nome"].ToString(),
                             },
                             CriadoEm = item["TerminoEm"].ToDateTime(DateTime.Today),
                             NotaFiscal = new entities.NotaFiscal()
                             {
                                 ID = item["NotaFiscal.ID"].ToGuid(),
                                 Numero = item["NotaFiscal.Codigo"].ToString(),
                                 Serie = new SerieNF
                                 {
                                     ID = item["NotaFiscal.ID"].ToGuid(),
                                     Codigo = item["NotaFiscal.Serie.Codigo"].ToString(),
                                     Nome = item["NotaFiscal.Serie.Nome"].ToString(),
                                     Especie = new entities.EspecieSerie
                                     {
                                         ID = item["NotaFiscal.Serie.Especie.ID"].ToGuid(),
                                         Codigo = item["NotaFiscal.Serie.Especie.Codigo"].ToString(),
                                         Nome = item["NotaFiscal.Serie.Especie.Nome"].ToString(),
                                         NumeroModeloFiscal = item["NotaFiscal.Serie.Especie.NumeroModeloFiscal"].ToString()
                                     }
                                 },
                                 Filial = new entities.Filial
                                 {
                                     ID = item["Filial.Empresa.ID"].ToGuid(),
                                     Codigo = item["Filial.CodigoLoja"].ToString(),
                                     Nome = item["Filial.Empresa.Nome"].ToString(),
                                 },
                                 NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal
                                 {
                                     Chave = item["NotaFiscal.Sefaz.Chave"].ToString(),
                                     ProtocoloAutorizacao = item["NotaFiscal.Sefaz.ProtocoloAutorizacao"].ToString(),
                                     DataAutorizacao = item["NotaFiscal.Sefaz.DataAutorizacao"].ToDateTimeNullable(),
                                     Status = item["NotaFiscal.Sefaz.Status"].ToString()
                                 }
                             },
                             Pedido = new entities.Pedido
                             {
                                 ID = item["PedidoVarejo.ID"].ToGuid(),
                                 Numero = item["PedidoVarejo.Codigo"].ToString()
                             },
                             SlipDesconto = item["NotasCupomDesconto"].ToString()
                         }).ToList();

            // The list holds one entry per non-cancelled item row, so callers that group by ticket
            // must do it themselves.
            return itens;
        }

        /// <summary>
        /// Base sale query: every column of the CVendaVarejo view, plus customer contact and
        /// billing-address columns renamed with a "Cliente.Contato." prefix so ConvertData can read
        /// them. It also adds NumeroItens, a correlated count of RetailTicketItem rows per sale.
        /// The store code from configuration is written directly into the WHERE clause, so every
        /// caller of this property sees only that store's sales.
        /// </summary>
        private string Query
        {
            get
            {
                // The consumer join is a LEFT JOIN, so a sale with no matching CConsumidor row
                // still appears, with the customer columns null (ToString then gives empty
                // strings). NumeroItens counts every RetailTicketItem row of the ticket, cancelled
                // ones included, since the subquery has no other condition.
                return @"
                    select 
                        a.*,
	                    [Cliente.Contato.Email] = b.[Contato.Email],
                        [Cliente.Contato.NomeCompleto] = b.[Contato.NomeCompleto],
	                    [Cliente.Contato.Telefones.Celular.DDD] = b.[Contato.Telefones.Celular.DDD],
	                    [Cliente.Contato.Telefones.Celular.Numero] = b.[Contato.Telefones.Celular.Numero],
	                    [Cliente.Contato.EnderecoCobranca.Linha1] = b.[Contato.EnderecoCobranca.Linha1],
	                    [Cliente.Contato.EnderecoCobranca.Linha2] = b.[Contato.EnderecoCobranca.Linha2],
	                    [Cliente.Contato.EnderecoCobranca.Linha3] = b.[Contato.EnderecoCobranca.Linha3],
	                    [Cliente.Contato.EnderecoCobranca.Bairro] = b.[Contato.EnderecoCobranca.Bairro],
	                    [Cliente.Contato.EnderecoCobranca.Cidade.Nome] = b.[Contato.EnderecoCobranca.Cidade.Nome],
	                    [Cliente.Contato.EnderecoCobranca.Estado.Nome] = b.[Contato.EnderecoCobranca.Estado.Nome],
	                    [Cliente.Contato.EnderecoCobranca.Pais] = b.[Contato.EnderecoCobranca.Pais],
	                    [Cliente.Contato.EnderecoCobranca.CEP] = b.[Contato.EnderecoCobranca.CEP],
	                    [NumeroItens] = (select count(0) from [RetailTicketItem] a0 where a.ID = a0.[RetailTicketID])
	                    from [CVendaVarejo] a (nolock)
	                       left join [CConsumidor] b (nolock) on a.[Cliente.Contato.ID] = b.[Contato.ID]
	                    where a.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                    ";
            }
        }

        /// <summary>
        /// Item-level sale query: one row per item of a confirmed sale in the configured store,
        /// with the item's seller, net price, quantity and a signed value. Rows are limited to
        /// StatusVenda.Confirmada and to items whose IndicaCancelado is 0. Status and cancel flag
        /// are therefore already fixed before any filter from GetQueryAllVendedor is added.
        /// </summary>
        private string QueryAllVendedor
        {
            get
            {
                // The CASE makes Item.ValorTotal negative for returned items and discounted for
                // sold ones. For ValorTotal 100 and Quantidade 2 with CoeficienteDesconto 0.9 it
                // gives 100 * 0.9 = 90. For Quantidade -1 it gives 100 * -1 = -100, with no
                // coefficient. The status is written as the enum's integer value.
                return @"
                    select 
                        a.*,
                        [Item.Vendedor.Contato.ID] = b.[Vendedor.Contato.ID],
		                [Item.Vendedor.Contato.Codigo] = b.[Vendedor.Contato.Codigo], 
		                [Item.Vendedor.Contato.Nome] = b.[Vendedor.Contato.Nome], 
		                [Item.SKU.Produto.Codigo] = b.[SKU.Produto.Codigo], 
		                [Item.PrecoLiquido] = b.[PrecoLiquido], 
		                [Item.Quantidade] = b.[Quantidade],
		                [Item.ValorTotal] = b.[ValorTotal] * (Case when b.Quantidade < = 0 then   -1 else 1* a.CoeficienteDesconto end ),
                        [Cancelado] = b.IndicaCancelado
	                    from [CVendaVarejo] a (nolock)
		                    join [CItemVendaVarejo] b (nolock) on a.[ID] = b.[VendaVarejo.ID] 
	                    where a.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"' and a.Status = " + (int)StatusVenda.Confirmada + " and b.IndicaCancelado = 0";
            }
        }

        /// <summary>
        /// Union of sale items and pre-sale order items, both shaped with the same "VendaVarejo.*"
        /// column names so later code can treat them alike. The first half reads confirmed,
        /// non-cancelled CItemVendaVarejo rows. The second half reads confirmed, non-cancelled
        /// CItemPedidoVarejo rows of orders not yet linked to a sale ("VendaVarejo.ID" is null), so
        /// an order that became a sale is not counted twice.
        /// </summary>
        private string QueryConsolidado
        {
            get
            {
                // The four format arguments fill {0} to {3}: store code and confirmed status for
                // each half. IndicaPreVenda is the constant 0 for sale rows and 1 for order rows.
                // UNION ALL keeps duplicates, so every item row survives into the grouping done in
                // GetQueryConsolidado.
                return String.Format(@"
                    select 
	                    [ID] = a.[ID],
	                    [VendaVarejo.ID] = a.[VendaVarejo.ID],
	                    [VendaVarejo.Codigo] = a.[VendaVarejo.Codigo],
	                    [VendaVarejo.Filial.Empresa.ID] = a.[VendaVarejo.Filial.Empresa.ID],
	                    [VendaVarejo.Filial.CodigoLoja] = a.[VendaVarejo.Filial.CodigoLoja],
	                    [VendaVarejo.Emissao] = a.[VendaVarejo.Emissao],
	                    [VendaVarejo.ValorSubtotal] = b.ValorSubtotal,
	                    [VendaVarejo.ValorTotal] = b.ValorTotal,
	                    [VendaVarejo.ValorDesconto] = b.ValorDesconto,
	                    [VendaVarejo.ValorDescontoCondicaoPagamento] = b.ValorDescontoCondicaoPagamento,
                        [VendaVarejo.CoeficienteDesconto] = b.CoeficienteDesconto,
	                    [SKU.Produto.ID] = a.[SKU.Produto.ID],
	                    [SKU.Produto.Codigo] = a.[SKU.Produto.Codigo],
	                    [SKU.Produto.Nome] = a.[SKU.Produto.Nome],
	                    [SKU.Produto.Imagem.Url] = a.[SKU.Produto.Imagem.Url],
	                    [DescontoUnitario] = a.DescontoUnitario,
	                    [PrecoLiquido] = a.PrecoLiquido,
	                    [Quantidade] = a.Quantidade,
	                    [ValorTotal] = a.ValorTotal,
	                    [IndicaTroca] = a.IndicaTroca,
	                    [Vendedor.Contato.ID] = a.[Vendedor.Contato.ID],
	                    [Vendedor.Contato.Codigo] = a.[Vendedor.Contato.Codigo],
	                    [Vendedor.Contato.Nome] = a.[Vendedor.Contato.Nome],
	                    [VendaVarejo.Terminal.ID] = b.[Terminal.ID],
	                    [VendaVarejo.Terminal.Codigo] = b.[Terminal.Codigo],
	                    [VendaVarejo.Status] = b.Status,
                        [VendaVarejo.IndicaPreVenda] = 0
	                    from CItemVendaVarejo a (nolock)
		                    join CVendaVarejo b (nolock) on a.[VendaVarejo.ID] = b.ID
	                    where b.[Filial.CodigoLoja] = '{0}'
                            and a.IndicaCancelado = 0
		                    and b.Status = '{1}'

	                    union all
		                    select 
			                    [ID] = a.[ID],
			                    [VendaVarejo.ID] = a.[PedidoVarejo.ID],
			                    [VendaVarejo.Codigo] = a.[PedidoVarejo.Codigo],
			                    [VendaVarejo.Filial.Empresa.ID] = a.[PedidoVarejo.Filial.Empresa.ID],
			                    [VendaVarejo.Filial.CodigoLoja] = a.[PedidoVarejo.Filial.CodigoLoja],
			                    [VendaVarejo.Emissao] = a.[PedidoVarejo.Emissao],
			                    [VendaVarejo.ValorSubtotal] = b.ValorSubtotal,
			                    [VendaVarejo.ValorTotal] = b.ValorTotal,
			                    [VendaVarejo.ValorDesconto] = b.ValorDesconto,
			                    [VendaVarejo.ValorDescontoCondicaoPagamento] = b.ValorDescontoCondicaoPagamento,
                                [VendaVarejo.CoeficienteDesconto] = b.CoeficienteDesconto,
			                    [SKU.Produto.ID] = a.[SKU.Produto.ID],
			                    [SKU.Produto.Codigo] = a.[SKU.Produto.Codigo],
			                    [SKU.Produto.Nome] = a.[SKU.Produto.Nome],
			                    [SKU.Produto.Imagem.Url] = a.[SKU.Produto.Imagem.Url],
			                    [DescontoUnitario] = a.DescontoUnitario,
			                    [PrecoLiquido] = a.PrecoLiquido,
			                    [Quantidade] = a.Quantidade,
			                    [ValorTotal] = a.ValorTotal,
			                    [IndicaTroca] = a.IndicaTroca,
			                    [Vendedor.Contato.ID] = a.[Vendedor.Contato.ID],
			                    [Vendedor.Contato.Codigo] = a.[Vendedor.Contato.Codigo],
			                    [Vendedor.Contato.Nome] = a.[Vendedor.Contato.Nome],
			                    [VendaVarejo.Terminal.ID] = b.[Terminal.ID],
			                    [VendaVarejo.Terminal.Codigo] = b.[Terminal.Codigo],
			                    [VendaVarejo.Status] = b.Status,
                                [VendaVarejo.IndicaPreVenda] = 1
			                    from CItemPedidoVarejo a (nolock)
			                    join CPedidoVarejo b (nolock) on a.[PedidoVarejo.ID] = b.ID
			                    where b.[Filial.CodigoLoja] = '{2}'
                                    and a.IndicaCancelado = 0
			                    and b.Status = '{3}'
			                    and b.[VendaVarejo.ID] is null
                    ", _manager.Config.CodLoja, (int)StatusVenda.Confirmada, _manager.Config.CodLoja, (int)StatusVenda.Confirmada);

            }
        }

        /// <summary>
        /// Builds the sale listing SQL from Query plus optional filters. Each filter is appended
        /// only when its argument is present: non-blank for strings, HasValue for nullables. When
        /// no filter is present the bare Query is returned unchanged, without the outer wrapper.
        /// </summary>
        private string GetQueryAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            // Filters are applied in an outer SELECT over Query, so they can use the renamed
            // "Cliente.Contato.*" aliases, which do not exist in the inner WHERE clause.
            var query = Query;
            var restricoes = string.Empty;
            // Free-text search concatenates ticket code, customer code, name and CPF into one
            // string and matches it with LIKE, using the pattern produced by ToSqlSearchKey.
            if (!string.IsNullOrWhiteSpace(chaves))
                restricoes += " and [Codigo] + [Cliente.Contato.Codigo] + [Cliente.Contato.Nome] + [Cliente.Contato.CPF] like '" + chaves.ToSqlSearchKey() + "'";
            if (!string.IsNullOrWhiteSpace(cpf))
                restricoes += " and [Cliente.Contato.CPF] = '" + EscapeSql(cpf) + "'";
            // String.Format writes the nullable int's value between quotes, e.g. status 2 adds "
            // and [Status] = '2'".
            if (status.HasValue)
                restricoes += string.Format(" and [Status] = '{0}'", status);
            if (emissaoDe.HasValue)
                restricoes += " and [Emissao] >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                restricoes += " and [Emissao] <= '" + emissaoAte.Value.ToSqlString() + "'";
            // Total bounds compare against the whole ticket's ValorTotal. Bounds are inclusive, so
            // totalDe 50 and totalAte 50 keep only tickets of exactly 50.
            if (totalDe.HasValue)
                restricoes += " and [ValorTotal] >= '" + totalDe.Value.ToSqlString() + "'";
            if (totalAte.HasValue)
                restricoes += " and [ValorTotal] <= '" + totalAte.Value.ToSqlString() + "'";
            if (!string.IsNullOrWhiteSpace(ticket))
                restricoes += " and [Codigo] = '" + EscapeSql(ticket) + "'";
            if (!string.IsNullOrWhiteSpace(periodo))
                restricoes += " and [PeriodoFechamento] = '" + EscapeSql(periodo) + "'";
            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                restricoes += " and [Terminal.Codigo] = '" + EscapeSql(codigoTerminal) + "'";
            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                restricoes += " and [Vendedor.Contato.Codigo] = '" + EscapeSql(codigoVendedor) + "'";

            // "where 1=1" lets every restriction begin with " and ". For example, cpf "123" and
            // ticket "A1" give "... as sub where 1=1 and [Cliente.Contato.CPF] = '123' and
            // [Codigo] = 'A1'".
            if (!string.IsNullOrWhiteSpace(restricoes))
                query = "select * from (" + query + ") as sub where 1=1 " + restricoes;

            // The result is also reused by Count and by the filtered GetItens, so a change here
            // changes the listing, the total count and the item export together.
            return query;
        }

        /// <summary>
        /// Item-level counterpart of GetQueryAll, built over QueryAllVendedor. Total and seller
        /// filters use the item columns "Item.ValorTotal" and "Item.Vendedor.Contato.Codigo"
        /// instead of the ticket ones.
        /// </summary>
        private string GetQueryAllVendedor(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = QueryAllVendedor;
            var restricoes = string.Empty;
            // When the configuration ties sales to the seller and the current user is not a
            // manager, rows are limited to tickets whose cash operator code equals the logged-in
            // user id. This restriction is added before any caller filter.
            if (_manager.Config.VendedorVenda && !_manager.IsGerente)
                restricoes += " and [OperadorCaixa.Contato.Codigo] = '" + _manager.UsuarioLogadoId + "'";
            // Codigo is converted to varchar(128) before concatenation, so the search string is
            // built as text even if the view exposes the code as a number.
            if (!string.IsNullOrWhiteSpace(chaves))
                restricoes += " and (convert(varchar(128), [Codigo]) + [Cliente.Contato.Codigo] + [Cliente.Contato.Nome] + [Cliente.Contato.CPF]) like '" + chaves.ToSqlSearchKey() + "'";
            if (!string.IsNullOrWhiteSpace(cpf))
                restricoes += " and [Cliente.Contato.CPF] = '" + EscapeSql(cpf) + "'";
            if (status.HasValue)
                restricoes += string.Format(" and [Status] = '{0}'", status);
            if (emissaoDe.HasValue)
                restricoes += " and [Emissao] >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                restricoes += " and [Emissao] <= '" + emissaoAte.Value.ToSqlString() + "'";
            // Bounds apply per item row, e.g. totalDe 0 removes returned items whose signed value
            // is negative while keeping the rest of that ticket.
            if (totalDe.HasValue)
                restricoes += " and [Item.ValorTotal] >= '" + totalDe.Value.ToSqlString() + "'";
            if (totalAte.HasValue)
                restricoes += " and [Item.ValorTotal] <= '" + totalAte.Value.ToSqlString() + "'";
            if (!string.IsNullOrWhiteSpace(ticket))
                restricoes += " and [Codigo] = '" + EscapeSql(ticket) + "'";
            if (!string.IsNullOrWhiteSpace(periodo))
                restricoes += " and [PeriodoFechamento] = '" + EscapeSql(periodo) + "'";
            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                restricoes += " and [Terminal.Codigo] = '" + EscapeSql(codigoTerminal) + "'";
            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                restricoes += " and [Item.Vendedor.Contato.Codigo] = '" + EscapeSql(codigoVendedor) + "'";

            // Substring(5) drops the leading " and " (space, a, n, d, space, five characters) of
            // the first restriction. For example, " and [Codigo] = 'A1'" becomes "[Codigo] =
            // 'A1'". The extra [Cancelado] = 0 is added only in this wrapped form; the unwrapped
            // base query already limits IndicaCancelado to 0.
            if (!string.IsNullOrWhiteSpace(restricoes))
                query = "select * from (" + query + ") as sub where " + restricoes.Substring(5) + " and [Cancelado] = 0";

            // With no filters, this returns QueryAllVendedor itself.
            return query;
        }

        /// <summary>
        /// Builds the per-seller summary SQL. It filters the QueryConsolidado union by issue date,
        /// terminal and seller, then groups the item rows per ticket, seller and sale/pre-sale flag
        /// to get quantities sold, quantities returned and a discounted signed total.
        /// </summary>
        private string GetQueryConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            var query = QueryConsolidado;
            var restricoes = string.Empty;
            // Date bounds are inclusive and use the "VendaVarejo.*" aliases shared by both halves
            // of the union, so they work for sale rows and order rows alike.
            if (emissaoDe.HasValue)
                restricoes += " and [VendaVarejo.Emissao] >= '" + emissaoDe.Value.ToSqlString() + "'";
            if (emissaoAte.HasValue)
                restricoes += " and [VendaVarejo.Emissao] <= '" + emissaoAte.Value.ToSqlString() + "'";
            if (!string.IsNullOrWhiteSpace(codigoTerminal))
                restricoes += " and [VendaVarejo.Terminal.Codigo] = '" + EscapeSql(codigoTerminal) + "'";
            if (!string.IsNullOrWhiteSpace(codigoVendedor))
                restricoes += " and [Vendedor.Contato.Codigo] = '" + EscapeSql(codigoVendedor) + "'";

            // Same " and " stripping as in GetQueryAllVendedor. Without filters the unwrapped
            // union is used directly as the inner source of the grouping below.
            if (!string.IsNullOrWhiteSpace(restricoes))
                query = "select * from (" + query + ") as sw where " + restricoes.Substring(5);

            // The grouping is always applied. QuantidadeVenda sums positive quantities and
            // QuantidadeTroca sums the absolute value of negative ones. ValorTotal adds up
            // abs(item value) × coefficient for sold items and -abs(item value) for returned ones,
            // rounded to two places. Example: a sold item of 50 with coefficient 0.8 and a
            // returned item of -30 give 40 - 30 = 10. Including IndicaPreVenda in GROUP BY keeps a
            // sale and an order with the same code in separate rows.
            query = @"
                select 
                    [VendaVarejo.Codigo],
                    [VendaVarejo.ValorTotal],
                    [VendaVarejo.ValorDesconto],
                    [VendaVarejo.ValorDescontoCondicaoPagamento],
                    [Vendedor.Contato.Codigo],
                    [Vendedor.Contato.Nome],
                    [QuantidadeVenda] = sum(case when Quantidade > 0 then Quantidade else 0 end),
                    [QuantidadeTroca] = sum(case when Quantidade < 0 then abs(Quantidade) else 0 end),
                    [ValorTotal] = round(sum(abs(ValorTotal) * case when quantidade < 0 then -1 else 1 * [VendaVarejo.CoeficienteDesconto] end), 2)
                    from (" + query + @") as sg
                    group by
                        [VendaVarejo.Codigo],
                        [VendaVarejo.ValorTotal],
                        [VendaVarejo.ValorDesconto],
                        [VendaVarejo.ValorDescontoCondicaoPagamento],
                        [Vendedor.Contato.Codigo],
                        [Vendedor.Contato.Nome],
                        [VendaVarejo.IndicaPreVenda]
                ";
            // Column names returned here are the keys GetConsolidado reads.
            return query;
        }

        #endregion

        /// <summary>
        /// Finds a sale by ticket code and exact issue date in the configured store, then attaches
        /// the stored XML and PDF of its referenced invoice and of its own invoice when those
        /// invoice numbers are present. Returns null when no sale matches.
        /// </summary>
        public jalriren.entities.Venda Get(string ticket, DateTime data_venda)
        {

            // The date equality is exact, so the DateTime passed must match the stored Emissao as
            // written by ToSqlString.
            var query = "select * from (" + this.Query + ") as sub where [Codigo] = '" + EscapeSql(ticket) + "' and [Emissao] = '" + data_venda.ToSqlString() + "'";
                                    
            // If several rows match, only the first one returned by the database is used, since no
            // ORDER BY is given.
            var result = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            if (result == null)
                return null;

            // Skipped when the sale has no referenced invoice number. ConvertData always creates
            // NotaFiscalReferencia and its Serie, so Serie.Codigo is safe to read inside the
            // block.
            if (!string.IsNullOrWhiteSpace(result.NotaFiscalReferencia?.Numero)){
                var query2 = @"select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '" + EscapeSql(result.NotaFiscalReferencia.Numero) + @"' and B.[Serie.Codigo] = '" + EscapeSql(result.NotaFiscalReferencia.Serie.Codigo) + @"' ";

                // The invoice is matched on code and series only. The inner joins mean an invoice
                // without a PDF file row returns no rows, and then nothing is attached.
                var data2 = _manager.SqlQuery(query2);
                if (data2.HasRows)
                {
                    // Only the first matching invoice row is used.
                    var notaFiscalEletronica = (from queryItem in data2.DataTable.Select().ToList()
                                                select new
                                                {
                                                    Xml = queryItem["Xml"].ToString(),
                                                    Pdf = queryItem["Pdf"].ToString()
                                                }).FirstOrDefault();

                    if (notaFiscalEletronica != null)
                    {
                        // The XML is stored base64-encoded and is decoded to UTF-8 text.
                        // Convert.FromBase64String throws FormatException when the column holds
                        // text that is not valid base64. The PDF stays in base64 as read.
                        result.NotaFiscalReferencia.Xml = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(notaFiscalEletronica.Xml));
                        result.NotaFiscalReferencia.PDFFile = notaFiscalEletronica.Pdf;
                    }
                }
            }            
            
            // Same lookup as above for the sale's own invoice; both lookups can run for one sale,
            // each with its own query.
            if (!string.IsNullOrWhiteSpace(result.NotaFiscal?.Numero)){
                var query2 = @"select 
	                            [Xml] = eDocXmlContentBase64,
	                            [Pdf] = C.ContentBase64
                            from Invoice A 
	                            inner join [CNotaFiscal] B on A.ID = B.ID
	                            inner join [File] C on C.ID = A.eDocPdfID
                            where B.Codigo = '" + EscapeSql(result.NotaFiscal.Numero) + @"' and B.[Serie.Codigo] = '" + EscapeSql(result.NotaFiscal.Serie.Codigo) + @"' ";

                var data2 = _manager.SqlQuery(query2);
                if (data2.HasRows)
                {
                    var notaFiscalEletronica = (from queryItem in data2.DataTable.Select().ToList()
                                                select new
                                                {
                                                    Xml = queryItem["Xml"].ToString(),
                                                    Pdf = queryItem["Pdf"].ToString()
                                                }).FirstOrDefault();

                    if (notaFiscalEletronica != null)
                    {
                        // Overwrites Xml and PDFFile on the NotaFiscal created by ConvertData; if
                        // no invoice row is found they keep whatever ConvertData left.
                        result.NotaFiscal.Xml = System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(notaFiscalEletronica.Xml));
                        result.NotaFiscal.PDFFile = notaFiscalEletronica.Pdf;
                    }
                }

            }

            return result;
        }

        /// <summary>
        /// Unpaged sale listing: builds the filtered query and maps every returned row.
        /// </summary>
        public List<jalriren.entities.Venda> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            var vendas = ConvertData(_manager.SqlQuery(query));
            return vendas;
        }

        /// <summary>
        /// Paged sale listing with the same filters as the unpaged overload; ordering, skip and
        /// take are handed to the Manager's SqlQuery overload.
        /// </summary>
        public List<jalriren.entities.Venda> GetAll(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor, string sortexpression, int skip, int take)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            // The sort text goes through ToDefault, with "[Emissao] desc, [Codigo] desc" given as
            // the alternative order.
            var vendas = ConvertData(_manager.SqlQuery(query, sortexpression.ToDefault("[Emissao] desc, [Codigo] desc"), skip, take));
            return vendas;
        }

        /// <summary>
        /// Item-level listing built from GetQueryAllVendedor and ConvertDataVendedor, so each
        /// result entry is one sold or returned item.
        /// </summary>
        public List<jalriren.entities.Venda> GetAllVendedores(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAllVendedor(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            var vendas = ConvertDataVendedor(_manager.SqlQuery(query));
            return vendas;
        }

        /// <summary>
        /// Runs the same query and mapping as GetAllVendedores, with identical arguments.
        /// </summary>
        public List<jalriren.entities.Venda> GetByVendor(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAllVendedor(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            var data = _manager.SqlQuery(query);
            var vendas = ConvertDataVendedor(data);
            return vendas;
        }

        /// <summary>
        /// Also the same pipeline as GetAllVendedores. Returned items are already present there,
        /// because QueryAllVendedor keeps rows with negative quantity.
        /// </summary>
        public List<jalriren.entities.Venda> GetByVendorComTrocas(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAllVendedor(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
            var vendas = ConvertDataVendedor(_manager.SqlQuery(query));
            return vendas;
        }

        /// <summary>
        /// Turns each grouped row of GetQueryConsolidado into a Consolidado holding seller code and
        /// name, pieces sold and returned, the seller's discounted total and the whole ticket's
        /// total.
        /// </summary>
        public List<jalriren.entities.Consolidado> GetConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            var query = GetQueryConsolidado(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor);
            var data = _manager.SqlQuery(query);
            // Desconto adds the ticket-level discount and the payment-condition discount, e.g. 10
            // + 5 = 15. Because both are ticket values, every seller row of the same ticket
            // repeats the same Desconto and TotalCompra.
            var consolidado = (from item in data.DataTable.Select().ToList()
                               select new Consolidado
                               {
                                   Vendedor = new entities.Vendedor
                                   {
                                       Nome = item["Vendedor.Contato.Nome"].ToString(),
                                       Codigo = item["Vendedor.Contato.Codigo"].ToString()
                                   },
                                   Pecas = item["QuantidadeVenda"].ToInt32(),
                                   PecasTroca = item["QuantidadeTroca"].ToInt32(),
                                   Total = item["ValorTotal"].ToDecimal(),
                                   TotalCompra = item["VendaVarejo.ValorTotal"].ToDecimal(),
                                   Desconto = item["VendaVarejo.ValorDesconto"].ToDecimal() + item["VendaVarejo.ValorDescontoCondicaoPagamento"].ToDecimal(),
                                   Ticket = item["VendaVarejo.Codigo"].ToString()
                               }).ToList();
            return consolidado;
        }

        /// <summary>
        /// Counts the rows the unpaged GetAll would return for the same filters, so a pager can
        /// pair it with the paged GetAll.
        /// </summary>
        public int Count(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            // Wrapping the filtered query as a derived table lets count(0) work whether or not the
            // outer filter wrapper was added.
            var query = string.Format(@"select count(0) from ({0}) as subcount",
                GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor));
            var result = _manager.SqlQueryUniq(query).ToInt32();
            return result;
        }

        /// <summary>
        /// Loads every item row of one ticket in the configured store, joined to RetailTicket to
        /// match the exact issue date. Cancelled and returned items are included, with their flags
        /// copied to Cancelado and Troca.
        /// </summary>
        public List<ItemVenda> GetItens(string ticket, DateTime data_venda)
        {
            // The date comparison uses RetailTicket.DateOfIssue, so the date has to match the
            // stored value exactly, as in Get.
            var query = @"select *
                    from [CItemVendaVarejo] a (nolock)
                        join [RetailTicket] b (nolock) on a.[VendaVarejo.ID] = b.[ID] 
                    where a.[VendaVarejo.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        and a.[VendaVarejo.Codigo] = '" + EscapeSql(ticket) + @"'
                        and b.[DateOfIssue] = '" + data_venda.ToSqlString() + @"'
                    ";
            
            var data = _manager.SqlQuery(query);
            // Product code, name and photo URL are trimmed here; the other text columns keep their
            // stored spacing. CodSintegra and the exchange invoice fields are set to null;
            // GetItensTroca reads those exchange values separately.
            var itens = (from item in data.DataTable.Select().ToList() select
                new ItemVenda
                {
                    ID = item["ID"].ToGuid(),
                    Item = item["Sequencia"].ToString(),
                    CodigoBarras = item["CodigoBarra"].ToString(),
                    Produto = new entities.Produto
                    {
                        Codigo = item["SKU.Produto.Codigo"].ToString().Trim(),
                        Nome = item["SKU.Produto.Nome"].ToString().Trim(),
                        UrlFoto = item["SKU.Produto.Imagem.Url"].ToString().Trim()
                    },
                    Cor = item["SKU.Variante.Codigo"].ToString(),
                    DescricaoCor = item["SKU.Variante.Nome"].ToString(), // Nome variante produto
                    Desconto = item["DescontoUnitario"].ToDecimal(),
                    Grade = item["SKU.Posicao.Nome"].ToString(),
                    Tamanho = item["SKU.Posicao.Codigo"].ToString(),
                    Quantidade = item["Quantidade"].ToInt32(),
                    Preco = item["PrecoLiquido"].ToDecimal(),
                    Total = item["ValorTotal"].ToDecimal(),
                    CoeficienteDesconto = item["VendaVarejo.CoeficienteDesconto"].ToDecimal(),
                    TotalPago = item["PaidAmount"].ToDecimal(),
                    Troca = item["IndicaTroca"].ToBoolean(),
                    Cancelado = item["IndicaCancelado"].ToBoolean(),
                    CodSintegra = null,
                    NFNumeroTroca = null,
                    NFSerieTroca = null,
                    Vendedor = new entities.Vendedor
                    {
                        ID = item["Vendedor.Contato.ID"].ToGuid(),
                        Codigo = item["Vendedor.Contato.Codigo"].ToString(),
                        Nome = item["Vendedor.Contato.Nome"].ToString(),
                        NomeCompleto = item["Vendedor.Contato.Nome"].ToString(),
                    }
                }).ToList();
            
            return itens;
        }

        /// <summary>
        /// Loads the items of every ticket that matches the GetAll filters. Total holds the item
        /// value after the ticket's discount coefficient, not the stored item total.
        /// </summary>
        public List<ItemVenda> GetItens(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var query = GetQueryAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);

            // EXISTS keeps each item row once, however many times its ticket appears in the
            // filtered result. ValorLiquido multiplies the item total by the coefficient, e.g. 100
            // * 0.9 = 90. Cancelled items are not excluded here.
            var itemQuery = @"
                select ValorLiquido =  a0.ValorTotal * [CoeficienteDesconto],
	                a0.*
                    from [CItemVendaVarejo] a0
					    join [CVendaVarejo] vv on a0.[VendaVarejo.ID] = vv.[ID]
                    where exists(select null from (" + query + @") s0 where s0.[ID] = a0.[VendaVarejo.ID])
                ";
            var data = _manager.SqlQuery(itemQuery);
                    
            // Same field mapping as the ticket overload, except that product text is not trimmed
            // and Total comes from ValorLiquido.
            var itens = (from item in data.DataTable.Select().ToList() select 
                new ItemVenda
                {
                    ID = item["ID"].ToGuid(),
                    Item = item["Sequencia"].ToString(),
                    Produto = new entities.Produto
                    {
                        Codigo = item["SKU.Produto.Codigo"].ToString(),
                        Nome = item["SKU.Produto.Nome"].ToString(),
                        UrlFoto = item["SKU.Produto.Imagem.Url"].ToString()
                    },
                    Cor = item["SKU.Variante.Codigo"].ToString(),
                    Grade = item["SKU.Posicao.Nome"].ToString(),
                    DescricaoCor = item["SKU.Variante.Nome"].ToString(), // Nome variante produto
                    Tamanho = item["SKU.Posicao.Codigo"].ToString(),
                    Quantidade = item["Quantidade"].ToInt32(),
                    Preco = item["PrecoLiquido"].ToDecimal(),
                    Desconto = item["DescontoUnitario"].ToDecimal(),
                    Total = item["ValorLiquido"].ToDecimal(),
                    CodigoBarras = item["CodigoBarra"].ToString(),
                    Troca = item["IndicaTroca"].ToBoolean(),
                    Cancelado = item["IndicaCancelado"].ToBoolean(),
                    Vendedor = new entities.Vendedor
                    {
                        ID = item["Vendedor.Contato.ID"].ToGuid(),
                        Codigo = item["Vendedor.Contato.Codigo"].ToString(),
                        Nome = item["Vendedor.Contato.Nome"].ToString(),
                        NomeCompleto = item["Vendedor.Contato.Nome"].ToString(),
                    }                    
                }).ToList();
            return itens;            
        }

        /// <summary>
        /// Finds the sale behind an invoice and cancels it through CancelarVendaByTicket. The
        /// invoice is looked up by store, number and series, plus the SAT equipment number when one
        /// is given. The method returns false when nothing is found or the query returns no table.
        /// </summary>
        public bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial, string idEquipamento = null)
        {
            // The equipment condition is added to the SQL only for a non-blank idEquipamento, so a
            // blank value matches sales from any equipment.
            var query = @"
                select 
					[Codigo], [Emissao] 
					from [CVendaVarejo]
					where [Filial.CodigoLoja] = '" + EscapeSql(codigoFilial) + @"' 
					    and [NotaFiscal.Codigo] = '" + EscapeSql(nfnumero) + @"'
					    and [NotaFiscal.Serie.Codigo] = '" + EscapeSql(nfserie) + @"'
                        " + (string.IsNullOrWhiteSpace(idEquipamento) ? "" : " and [NotaFiscal.SAT.NumeroEquipamento] = '" + EscapeSql(idEquipamento) + "' ") + @"
                ";
            // When the number converts with ToGuid to a non-empty Guid, the text is treated as the
            // invoice ID. The query is then replaced, and store, series and equipment no longer
            // take part in the lookup.
            if (nfnumero.ToGuid() != Guid.Empty)
                query = @"
                    select 
					    [Codigo], [Emissao] 
					    from [CVendaVarejo]
					    where [NotaFiscal.ID] = '" + EscapeSql(nfnumero) + @"'
                    ";

            // A null result or null DataTable is treated the same as no match.
            var dt = _manager.SqlQuery(query);
            if (dt == null || dt.DataTable == null)
                return false;

            // Only code and issue date are read, and only from the first row, since the cancel is
            // done by ticket.
            var venda = (from item in dt.DataTable.Select().ToList()
                         select new
                         {
                             Codigo = item["Codigo"].ToString(),
                             Emissao = item["Emissao"].ToDateTime()
                         }).FirstOrDefault();
            if (venda == null)
                return false;

            // The date comes from the view's Emissao column; CancelarVendaByTicket is given an
            // empty reason text.
            return CancelarVendaByTicket(venda.Codigo, venda.Emissao, string.Empty);
        }

        /// <summary>
        /// Three-argument form of the invoice cancel. A call with three arguments binds here rather
        /// than to the overload with an optional equipment number, because C# prefers the candidate
        /// that needs no omitted optional parameter. This form never filters by SAT equipment.
        /// </summary>
        public bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial)
        {
            var query = @"
                select 
					[Codigo], [Emissao] 
					from [CVendaVarejo]
					where [Filial.CodigoLoja] = '" + EscapeSql(codigoFilial) + @"' 
					    and [NotaFiscal.Codigo] = '" + EscapeSql(nfnumero) + @"'
					    and [NotaFiscal.Serie.Codigo] = '" + EscapeSql(nfserie) + @"'
                ";
            if (nfnumero.ToGuid() != Guid.Empty)
                query = @"
                    select 
					    [Codigo], [Emissao] 
					    from [CVendaVarejo]
					    where [NotaFiscal.ID] = '" + EscapeSql(nfnumero) + @"'
                    ";

            var dt = _manager.SqlQuery(query);
            if (dt == null || dt.DataTable == null)
                return false;

            var venda = (from item in dt.DataTable.Select().ToList()
                         select new
                         {
                             Codigo = item["Codigo"].ToString(),
                             Emissao = item["Emissao"].ToDateTime()
                         }).FirstOrDefault();
            if (venda == null)
                return false;

            // Same hand-off as the four-argument overload: the first matching sale is cancelled by
            // its code and issue date.
            return CancelarVendaByTicket(venda.Codigo, venda.Emissao, string.Empty);
        }
        
        /// <summary>
        /// Finds the configured store's sale whose invoice carries the given SEFAZ access key,
        /// through the same mapping as the sale listing; returns null when none matches.
        /// </summary>
        public jalriren.entities.Venda GetByChaveNF(string chavenf)
        {
            // The key is compared exactly; if several sales matched, the first row returned is
            // used.
            var query = "select * from (" + Query + ") sw where [NotaFiscal.Sefaz.Chave] = '" + EscapeSql(chavenf) + "'";
            var data = _manager.SqlQuery(query);
            var venda = ConvertData(data).FirstOrDefault();
            return venda;
        }

        /// <summary>
        /// Lists the exchanged items of a ticket in the configured store: sequence, the code and
        /// series of the invoice that recorded the exchange, and the quantity made positive.
        /// </summary>
        public List<ItemVenda> GetItensTroca(string ticket, DateTime data_venda)
        {
            // Only rows with IsChanged = 1 are read, and abs() turns a quantity of -2 into 2. The
            // invoice joins are LEFT JOINs, so an exchange without a linked invoice still appears,
            // with an empty number and series. The ticket is matched by code and store only;
            // data_venda is not part of the filter.
            var query = @"select a.sequence, do.code as nfnumero, invoiceseriecode as serie, abs(a.Qtty) as qtty  from retailticketitem a 
	                        join retailticket b on a.retailticketid = b.id
	                        join object bo on bo.id = b.id
	                        join object co on  co.id = b.businessunitid
	                        left join invoice d on d.id = a.changedinvoiceid
	                        left join object do on d.id = do.id 
  	                 where bo.code = '" + EscapeSql(ticket) + @"' and   a.IsChanged = 1 and
    	             co.code = '" + _manager.Config.CodLoja + "'";

            var data = _manager.SqlQuery(query);
            // DBNull values from the left joins become empty strings through ToString.
            var itens = (from item in data.DataTable.Select().ToList()
                         select new
                         {
                             Item = item["sequence"].ToString(),
                             NFNumeroTroca = item["nfnumero"].ToString(),
                             NFSerieTroca = item["serie"].ToString(),
                             Quantidade = item["qtty"].ToInt32()
                         }).ToList();

            // Only the four exchange fields are filled on each ItemVenda; everything else keeps
            // its default.
            return (from item in itens
                    select new ItemVenda
                    {
                        Item = item.Item,
                        NFNumeroTroca = item.NFNumeroTroca,
                        NFSerieTroca = item.NFSerieTroca,
                        Quantidade = item.Quantidade
                    }).ToList();
        }

        /// <summary>
        /// Finds the configured store's sale linked to a retail order code; returns null when no
        /// sale carries that order.
        /// </summary>
        public jalriren.entities.Venda Get(string pedido)
        {
            // The first row is used when the order code appears on more than one sale.
            var query = "select * from (" + Query + ") sw where [PedidoVarejo.Codigo] = '" + EscapeSql(pedido) + "'";
            var data = _manager.SqlQuery(query);
            var venda = ConvertData(data).FirstOrDefault();
            return venda;
        }

        public void RemoveVendorItem(jalriren.entities.Venda venda)
        {            
        }

        /// <summary>
        /// Sets the ticket's SellerID to the seller whose Object code equals vendedor.Codigo. If no
        /// seller has that code, the subquery returns NULL and SellerID becomes NULL. "top 1" keeps
        /// only one seller when codes repeat.
        /// </summary>
        public void ChangeVendor(jalriren.entities.Venda venda, jalriren.entities.Vendedor vendedor)
        {
            // The ticket is matched on its Object code alone; the store code is not part of this
            // update.
            var query = @"update a 
							set SellerID = (select top 1 x.ID from Seller x join Object x1 on x1.ID = x.ID where x1.Code = '" + EscapeSql(vendedor.Codigo) + @"')
							from RetailTicket a
							join Object a1 on a1.id = a.id
							where a1.code = '" + EscapeSql(venda.Ticket) + @"'";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Same seller change as ChangeVendor, applied to one item of the ticket, chosen by its
        /// sequence taken from itemVenda.Item.
        /// </summary>
        public void ChangeVendorItem(jalriren.entities.Venda venda, jalriren.entities.ItemVenda itemVenda, jalriren.entities.Vendedor vendedor)
        {
            // The item is found through its ticket's Object code plus the sequence, compared as
            // quoted text.
            var query = @"update a 
							set SellerID = (select top 1 x.ID from Seller x join Object x1 on x1.ID = x.ID where x1.Code = '" + EscapeSql(vendedor.Codigo) + @"')
							from RetailTicketItem a
							join RetailTicket b on b.id = a.RetailTicketID
							join Object b1 on b1.id = b.id
							where b1.code = '" + EscapeSql(venda.Ticket) + @"'
							and a.sequence = '" + EscapeSql(itemVenda.Item) + "'";
            _manager.SqlExecute(query);
        }

        /// <summary>
        /// Cancels a ticket of the configured store together with its items, its linked retail
        /// order and that order's items. If the sale has stock movements, their status is reset and
        /// AdjustEstoqueRomaneio is run for each.
        /// </summary>
        public bool CancelarVendaByTicket(string ticket, DateTime emissao, string motivo)
        {
            // A blank ticket returns false without touching the database.
            if (!string.IsNullOrWhiteSpace(ticket))
            {
                var codLoja = _manager.Config.CodLoja;

                // All updates run inside one transaction; any error rolls them all back and is
                // raised again with its message, severity and state. Placeholders {0} and {5}
                // receive the status code 2, and the others alternate escaped ticket and store
                // code. A new {n} must be matched by a new argument in the same position of the
                // list below. The stock movement IDs are read before commit, and each non-null ID
                // gets its status reset and the stored procedure call.
                var sqlVenda = string.Format(@"
                    begin try
                        begin transaction

					    /* cancelar venda */
					    update b set 
                            [CancelledQtty] = b.[TotalQtty], 
                            [FinishedOn] = coalesce([FinishedOn], getdate()),
                            [StatusCode] = '{0}'
						    from [CVendaVarejo] a (nolock) 
						        join [RetailTicket] b on a.[ID] =  b.[ID]
						    where a.[Codigo] = '{1}' 
                                and a.[Filial.CodigoLoja] = '{2}'

					    /* cancelar itens da venda */
					    update b set 
                            [IsCancelled] = 1 
						    from [CItemVendaVarejo] a (nolock)
						        join [RetailTicketItem] b on a.[ID] = b.[ID]
						    where a.[VendaVarejo.Codigo] = '{3}' 
                                and a.[VendaVarejo.Filial.CodigoLoja] = '{4}'

					    /* cancelar pedido */
					    update b set 
                            [CancelledQtty] = b.[TotalQtty], 
                            [FinishedOn] = coalesce([FinishedOn], getdate()),
                            [StatusCode] = '{5}'
						    from [CPedidoVarejo] a (nolock) 
						        join [RetailOrder] b on a.[ID] =  b.[ID]
						    where a.[VendaVarejo.Codigo] = '{6}' 
                                and a.[Filial.CodigoLoja] = '{7}'

					    /* cancelar itens do pedido */
					    update b set 
                            [IsCancelled] = 1 
						    from [CItemPedidoVarejo] a (nolock)
						        join [RetailOrderItem] b on a.[ID] = b.[ID]
                                join [CPedidoVarejo] c (nolock) on a.[PedidoVarejo.ID] = c.[ID]
						    where c.[VendaVarejo.Codigo] = '{8}' 
                                and c.[Filial.CodigoLoja] = '{9}'
                       
                        declare @stockioID uniqueidentifier
			            declare @StockIOTrocaID uniqueidentifier
			            select @stockioID = stockioid, @StockIOTrocaID = [StockIOTrocaID] from [CVendaVarejo] a (nolock) 
						        join [RetailTicket] b on a.[ID] =  b.[ID]
						    where a.[Codigo] = '{10}' 
                                and a.[Filial.CodigoLoja] = '{11}'

			            if(@stockioID is not null)
                            begin
                                update stockio set statuscode = '0' where id = @stockioID
				                exec AdjustEstoqueRomaneio @stockioID
                            end
			  
			            if(@StockIOTrocaID is not null)
                            begin
                                update stockio set statuscode = '0' where id = @StockIOTrocaID
				                exec AdjustEstoqueRomaneio @StockIOTrocaID
                            end

                        commit transaction
                    end try
	                begin catch
                        rollback transaction
		                declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
		                select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
		                raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
	                end catch
                    ",
                    2, EscapeSql(ticket), codLoja,
                    EscapeSql(ticket), codLoja,
                    2, EscapeSql(ticket), codLoja,
                    EscapeSql(ticket), codLoja,
                    EscapeSql(ticket), codLoja
                    );
                // Success is reported when SqlExecute returns a value greater than zero; the
                // result of that call decides it.
                return _manager.SqlExecute(sqlVenda) > 0;
            }
            else
            {
                // The branch taken for null, empty or whitespace ticket codes.
                return false;
            }
        }
    }
}
