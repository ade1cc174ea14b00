/*
 * Adds to Pedido the order operations that act directly on native tables: switching the sale
 * operation, repricing items, payment rules, external orders and their status, destination store,
 * pin codes, exchange tickets and invoicing. An order is located by store code plus order number,
 * joining RetailOrder to CPedidoVarejo on ID. The store code comes from _manager.Config.CodLoja
 * unless the call supplies one. Reads use SqlQuery or SqlQueryUniq, and writes use SqlExecute,
 * each as one batch with named parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    public partial class Pedido
    {
        private const string QueryOperacaoPadraoLoja = @"
                select b.[SalePresetID]
                    from [BusinessUnit] b (nolock)
                        join [Object] b1 (nolock) on b1.[ID] = b.[ID]
                    where b1.[Code] = @codigoFilial";

        /// <summary>
        /// Verdadeiro quando a operação de venda do pedido não é mais a operação padrão da loja,
        /// ou seja, quando há uma operação original a que voltar.
        /// </summary>
        public bool GetOperacaoVendaOriginal(string pedido)
        {
            // Counts the order when its SalePresetID differs from the store default. A null on
            // either side makes <> unknown, so the order counts as 0 and the method returns false;
            // it also returns false when the order is not found.
            var query = @"select count(0)
                    from [RetailOrder] a (nolock)
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido
                        and a.[SalePresetID] <> (" + QueryOperacaoPadraoLoja + ")";

            return _manager.SqlQueryUniq(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido)).ToInt32(0) > 0;
        }

        /// <summary>
        /// Troca a operação de venda (e a tabela de preço dela) do pedido; sem código, volta à
        /// operação padrão da loja.
        /// </summary>
        public void AlterarOperacaoVenda(string codigoOperacao, string pedido)
        {
            // A null or blank code selects the store's default operation; otherwise the first
            // preset with that code is used. The price table follows the chosen preset. Coalesce
            // keeps the order's current table when the preset has none or no preset was found, but
            // SalePresetID is written even when it is null.
            var query = @"
                declare @salePresetID uniqueidentifier

                if isnull(@codigoOperacao, '') = ''
                    set @salePresetID = (" + QueryOperacaoPadraoLoja + @")
                else
                    set @salePresetID = (select top 1 a.[ID] from [salepreset] a (nolock) join [Object] a1 (nolock) on a1.[ID] = a.[ID] where a1.[Code] = @codigoOperacao)

                update a set
                    [SalePresetID] = @salePresetID,
                    [PriceTableID] = coalesce((select [PriceTableID] from [salepreset] where [ID] = @salePresetID), a.[PriceTableID])
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido";

            _manager.SqlExecute(query,
                new PairColumnValue("@codigoOperacao", codigoOperacao),
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido));
        }

        /// <summary>Pedido consultado pela API OMNI: na base nativa, o pedido da loja com o número informado.</summary>
        public entities.Pedido GetOmni(string pedido)
        {
            return Get(pedido);
        }

        /// <summary>Valor mínimo e máximo de parcelas do meio de pagamento (PaymentMethod) do tipo informado.</summary>
        public List<RegraPagamento> GetRegraPagamento(string tipo, string codigoAdm)
        {
            // ValorMinimo takes the method's MinimumAmount, then its payment term's
            // MinimumAllowed, then 0. MaximoParcelas defaults to 1. A blank codigoAdm is sent as
            // null, which turns off the card brand filter, while a code matching no brand yields
            // no rows.
            var query = @"select
                        [ValorMinimo] = coalesce(b.[MinimumAmount], a.[MinimumAllowed], 0),
                        [MaximoParcelas] = coalesce(b.[MaximumInstallments], 1)
                    from [PaymentMethod] b (nolock)
                        join [Object] b1 (nolock) on b1.[ID] = b.[ID]
                        join [PaymentTerm] a (nolock) on a.[ID] = b.[PaymentTermID]
                    where b1.[Code] = @tipo
                        and (@codigoAdm is null or b.[CardBrandID] = (select top 1 [ID] from [CBandeiraCartao] (nolock) where [Codigo] = @codigoAdm))";

            return _manager.SqlQuery(query,
                new PairColumnValue("@tipo", tipo),
                new PairColumnValue("@codigoAdm", string.IsNullOrWhiteSpace(codigoAdm) ? null : codigoAdm))
                .DataTable.Select().ToList().Select(item => new RegraPagamento
                {
                    ValorMinimo = item["ValorMinimo"].ToDecimal(0),
                    MaximoParcelas = item["MaximoParcelas"].ToInt32(1)
                }).ToList();
        }

        /// <summary>Reprecifica o item pela tabela de preço da operação de venda informada.</summary>
        public void GetPrecoOperacao(string codigoOperacao, ItemPedido item)
        {
            // Reads Preco1 for the item's product from the price table of the operation with that
            // code, and leaves the item untouched when no price is found. Otherwise unit and net
            // price become that price and Amount is recomputed; for example, 12.50 with Qtty 3
            // gives 37.50.
            var query = @"
                declare @preco money

                select top 1 @preco = c.[Preco1]
                    from [salepreset] a (nolock)
                        join [Object] a1 (nolock) on a1.[ID] = a.[ID]
                        join [RetailOrderItem] i (nolock) on i.[ID] = @itemID
                        join [sku] s (nolock) on s.[ID] = i.[SKUID]
                        join [cprecoproduto] c (nolock) on c.[TabelaPreco.ID] = a.[PriceTableID] and c.[Produto.ID] = s.[ProductID]
                    where a1.[Code] = @codigoOperacao

                if @preco is not null
                    update [RetailOrderItem] set
                        [UnitPrice] = @preco,
                        [NetPrice] = @preco,
                        [Amount] = @preco * [Qtty]
                        where [ID] = @itemID";

            _manager.SqlExecute(query,
                new PairColumnValue("@itemID", item.ID),
                new PairColumnValue("@codigoOperacao", codigoOperacao));
        }

        /// <summary>Grava no pedido de origem a situação que ele traz.</summary>
        public void UpdateStatusPedido(entities.Pedido pedidoOrigem)
        {
            UpdateStatus(pedidoOrigem.Numero, pedidoOrigem.Status);
        }

        /// <summary>Grava a situação (cancelado ou não) de cada item do pedido OMNI.</summary>
        public void UpdateStatusPedidoItemOmni(entities.Pedido pedidoOrigem)
        {
            // Runs one update per item; a null item list writes nothing.
            foreach (var item in pedidoOrigem.Itens ?? new List<ItemPedido>())
            {
                _manager.SqlExecute("update [RetailOrderItem] set [IsCancelled] = @cancelado where [ID] = @id",
                    new PairColumnValue("@cancelado", item.Cancelado),
                    new PairColumnValue("@id", item.ID));
            }
        }

        /// <summary>
        /// Cria na loja o pedido vindo de fora (site/OMNI), com os itens dele, guardando o número do
        /// pedido de origem (RetailOrder.PedidoOMNI) para a impressão do slip.
        /// </summary>
        public bool OpenOrderExterna(entities.Pedido pedidoOrigem)
        {
            // The order's own store and terminal take precedence, and the session configuration
            // fills in whichever is missing.
            var codLoja = pedidoOrigem.Filial?.Codigo ?? _manager.Config.CodLoja;
            var terminal = pedidoOrigem.Terminal ?? _manager.Config.Terminal;
            var appPedido = new DataApp.Pedido();
            var appProduto = new DataApp.Produto();

            var id = appPedido.OpenOrder(codLoja, terminal);
            // Cancelled items are skipped. Each item is looked up by barcode when present,
            // otherwise by product code, and an unknown product throws BusinessException before
            // PedidoOMNI is written.
            foreach (var item in (pedidoOrigem.Itens ?? new List<ItemPedido>()).Where(a => !a.Cancelado))
            {
                var codigo = !string.IsNullOrWhiteSpace(item.CodigoBarras) ? item.CodigoBarras : item.Produto?.Codigo;
                var produto = appProduto.GetProduto(codigo);
                if (produto == null)
                    throw new BusinessException(string.Format("Produto '{0}' não encontrado.", codigo));
                // AddItem runs once per unit and at least once, so a quantity of 3 adds the
                // product three times and a quantity of 0 still adds it once.
                for (int i = 0; i < Math.Max(item.Quantidade, 1); i++)
                    appPedido.AddItem(id, produto.ID, codLoja, terminal, true);
            }

            // Stores the origin's PedidoOMNI, or its number when that is null, and sets
            // ImpressoOMNI to 0 for the slip printing.
            _manager.SqlExecute("update [RetailOrder] set [PedidoOMNI] = @pedidoOMNI, [ImpressoOMNI] = 0 where [ID] = @id",
                new PairColumnValue("@pedidoOMNI", pedidoOrigem.PedidoOMNI ?? pedidoOrigem.Numero),
                new PairColumnValue("@id", id));
            // Returns true on every path that completes; failures arrive as exceptions.
            return true;
        }

        /// <summary>Pedido vindo do e-commerce: o mesmo pedido externo de OpenOrderExterna.</summary>
        public bool OpenOrderExternaEcon(entities.Pedido pedidoOrigem)
        {
            return OpenOrderExterna(pedidoOrigem);
        }

        /// <summary>Pedidos OMNI da loja ainda em aberto.</summary>
        public List<entities.Pedido> GetItensOMNI()
        {
            // Status 0 selects the orders still open; GetPedidosOMNI adds the store and non-null
            // PedidoOMNI conditions.
            return GetPedidosOMNI(@"b.[Status] = 0", null);
        }

        /// <summary>Pedidos (da loja) das linhas de [CPedidoVarejo]/[RetailOrder] que atendem ao filtro.</summary>
        private List<entities.Pedido> GetPedidosOMNI(string filtro, PairColumnValue[] parametros)
        {
            // @codigoFilial always comes first. Any extra parameters must match the names used in
            // filtro, which is appended to the SQL text unchanged.
            var lista = new List<PairColumnValue> { new PairColumnValue("@codigoFilial", _manager.Config.CodLoja) };
            if (parametros != null)
                lista.AddRange(parametros);

            var codigos = _manager.SqlQuery(@"select b.[Codigo]
                    from [RetailOrder] a (nolock)
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and a.[PedidoOMNI] is not null
                        and " + filtro, lista.ToArray())
                .DataTable.Select().Select(r => r[0].ToString()).ToList();

            // Each code is loaded again through Get, one lookup per order, and orders that Get
            // returns as null are dropped.
            return codigos.Select(c => Get(c)).Where(p => p != null).ToList();
        }

        /// <summary>Código da loja de destino (entrega) do pedido.</summary>
        public string GetFilialDestino(string pedido)
        {
            // The inner join with Object returns no row for an order without a destination store.
            var query = @"select d1.[Code]
                    from [RetailOrder] a (nolock)
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                        join [Object] d1 (nolock) on d1.[ID] = a.[DestinationBusinessUnitID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido";

            return _manager.SqlQueryUniq(query,
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido));
        }

        public void UpdateFilialDestino(string pedido, string filialdestino)
        {
            // A destination code that matches no store sets DestinationBusinessUnitID to null.
            var query = @"update a set
                    [DestinationBusinessUnitID] = (select top 1 d.[ID] from [BusinessUnit] d (nolock) join [Object] d1 (nolock) on d1.[ID] = d.[ID] where d1.[Code] = @filialDestino)
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido";

            _manager.SqlExecute(query,
                new PairColumnValue("@filialDestino", filialdestino),
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido));
        }

        /// <summary>Código da loja em que o pedido foi criado.</summary>
        public string GetFilialCriacaoPedido(string pedido)
        {
            // Searches by order number alone across all stores; if numbers repeat between stores,
            // top 1 with no ordering returns any one of them.
            return _manager.SqlQueryUniq("select top 1 [Filial.CodigoLoja] from [CPedidoVarejo] (nolock) where [Codigo] = @pedido",
                new PairColumnValue("@pedido", pedido));
        }

        public void UpdatePinCode(entities.Pedido pedido)
        {
            var query = @"update a set [PinCode] = @pinCode
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido";

            // The order's own store code wins over the session store, as in UpdatePinCodeImpressa.
            _manager.SqlExecute(query,
                new PairColumnValue("@pinCode", pedido.PinCode),
                new PairColumnValue("@codigoFilial", pedido.Filial?.Codigo ?? _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido.Numero));
        }

        public void UpdatePinCodeImpressa(entities.Pedido pedido, string pincode)
        {
            var query = @"update a set [PinCodeImpresso] = @pinCode
                    from [RetailOrder] a
                        join [CPedidoVarejo] b (nolock) on b.[ID] = a.[ID]
                    where b.[Filial.CodigoLoja] = @codigoFilial
                        and b.[Codigo] = @pedido";

            _manager.SqlExecute(query,
                new PairColumnValue("@pinCode", pincode),
                new PairColumnValue("@codigoFilial", pedido.Filial?.Codigo ?? _manager.Config.CodLoja),
                new PairColumnValue("@pedido", pedido.Numero));
        }

        /// <summary>Verdadeiro quando o ticket de troca existe na loja informada.</summary>
        public bool ValidaTicketTroca(string tickettroca, string codigofilial)
        {
            // Counts tickets whose code and store code both match; any count above zero means
            // true.
            var query = @"select count(0)
                    from [RetailTicket] a (nolock)
                        join [Object] a1 (nolock) on a1.[ID] = a.[ID]
                        join [Object] d1 (nolock) on d1.[ID] = a.[BusinessUnitID]
                    where a1.[Code] = @ticket
                        and d1.[Code] = @codigoFilial";

            return _manager.SqlQueryUniq(query,
                new PairColumnValue("@ticket", tickettroca),
                new PairColumnValue("@codigoFilial", codigofilial)).ToInt32(0) > 0;
        }

        /// <summary>Gera a venda (e a nota) do pedido da loja informada.</summary>
        public void FaturarPedido(string pedido, string terminal, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete, string codLoja)
        {
            // Resolves the order ID by store and number, then passes everything to the
            // GenerateVendaVarejo procedure with tipoEmissaoNFe fixed at 1. A blank codLoja falls
            // back to the session store.
            var query = @"declare @id uniqueidentifier

                set @id = (select [ID] from [CPedidoVarejo] where [Filial.CodigoLoja] = @codigoFilial and [Codigo] = @pedido)

                exec [dbo].[GenerateVendaVarejo] @id,
                    @tipoEmissaoNFe = 1,
                    @volumes = @volumes,
                    @peso = @peso,
                    @transportadora = @transportadora,
                    @tipoFrete = @tipoFrete,
                    @InformacaoAdicional = @informacaoAdicional,
                    @indicaPresencial = @indicaPresencial,
                    @frete = @frete";

            _manager.SqlExecute(query,
                new PairColumnValue("@codigoFilial", string.IsNullOrWhiteSpace(codLoja) ? _manager.Config.CodLoja : codLoja),
                new PairColumnValue("@pedido", pedido),
                new PairColumnValue("@volumes", volumes),
                new PairColumnValue("@peso", peso),
                new PairColumnValue("@transportadora", transportadora),
                new PairColumnValue("@tipoFrete", tipoFrete),
                new PairColumnValue("@informacaoAdicional", InformacaoAdicional),
                new PairColumnValue("@indicaPresencial", indicaPresencial),
                new PairColumnValue("@frete", frete));
        }
    }
}
