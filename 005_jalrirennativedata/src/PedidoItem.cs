/*
 * Adds, updates and cancels lines of the retail order identified by the manager's current order
 * number and configured store code. InsertItem reads the product from the Item property, which the
 * caller must set first. It asks ItemExist whether a live line with the same product, color, size
 * and exchange flag already exists, then either bumps that line's quantity or inserts a new line
 * numbered by GetNextItem. Cancel flags a line by its sequence, and UpdateItem rewrites quantity,
 * prices and discount after checking the configured discount rule.
 */
using jalriren.data;
using System;
using jalriren.entities;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public class PedidoItem : IPedidoItem
    {
        private Manager _manager;
        private IPedidoProduto _mItem;

        public PedidoItem()
            : this(new Manager())
        {
        }

        public PedidoItem(Manager pManager)
        {
            _manager = pManager;
            // Item starts empty, so InsertItem and ItemExist throw until a product is assigned.
            this.Item = null;
        }

        public bool InsertItem()
        {
            // Any failure is rethrown as DataAccessLayerException carrying only the original
            // message, so the original exception type and stack trace are not kept.
            try{
                return InsertItem(false);
            }catch(Exception ex){
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public bool InsertItem(bool pTroca){
            // An exchange line counts as minus one unit, so exchanges subtract from the quantity
            // both on insert and when merged into an existing line.
            int quantidade = pTroca ? -1 : 1;

            // desconto por item
            double valor_desconto = 0.00;
            // DescPrecoItem is a percentage of the product price: a price of 50 with 10 gives a
            // unit discount of 5 and an Amount of 45 on the new line.
            if (Item.DescPrecoItem > 0)
            {
                valor_desconto = Item.PrecoProduto * Item.DescPrecoItem / 100;
            }

            // The seller, SKU and order IDs are resolved inside the insert by subselects on codes
            // from config, Item and the current order. The exchange flag is formatted as the text
            // True or False, which SQL Server converts to a bit.
            var cmd_insert = string.Format(@"
                insert into RetailOrderItem 
                (
                    ID,Sequence,IsCancelled,IsChanged,Qtty,
                    UnitPrice,NetPrice,
                    UnitCost,DiscountRate,
                    UnitDiscount,CommissionRate,
                    Amount,
                    SellerID,
                    SKUID,
                    RetailOrderID,
                    BarCode)
                    select
                        '{0}','{1}','0','{2}','{3}', 
                        '{4}', '{5}',
                        '{6}','{7}',
                        '{8}','0',
                        '{9}',
                         (select a.ID from seller a (nolock)
							join [object] b on a.id = b.id
							join businessunit c on c.id = a.businessunitid
                            where b.code =  '{10}'  and c.storecode = '{11}'),
                        (select a.id from [CSKU] a (nolock)
                            where a.[Produto.Codigo] = '{12}' 
                                and a.[Variante.Codigo] = '{13}' 
                                and a.[Posicao.Codigo] = '{14}'),
                        (select a.ID from [CPedidoVarejo] a (nolock)
                            where a.[Codigo] = '{15}'
                                and a.[Filial.CodigoLoja] = '{16}'),
                        '{17}'",
                        Guid.NewGuid(), GetNextItem(), pTroca, quantidade,
                        Item.PrecoProduto.ToSqlString(), Item.PrecoProduto.ToSqlString(),
                        Item.CustoProduto.ToSqlString(), Item.DescPrecoItem.ToSqlString(),
                        valor_desconto.ToSqlString(), (Item.PrecoProduto - valor_desconto).ToSqlString(),
                        _manager.Config.CodVendedor, _manager.Config.CodLoja, Item.Produto?.Replace("'", "''"),
                        Item.CorProduto?.Replace("'", "''"), Item.TamProduto?.Replace("'", "''"), _manager.Pedido.PedNumber,
                        _manager.Config.CodLoja, Item.Barra?.Replace("'", "''"));

            // In a SQL Server update every right-hand Qtty is the old value, so Amount becomes the
            // new quantity times NetPrice: Qtty 2, NetPrice 45 and one more unit give Qtty 3 and
            // Amount 135.
            var cmd_update = string.Format(@"
                update a set 
                    Qtty = Qtty + {0},
                    Amount = (Qtty + {1}) * NetPrice
                    from [RetailOrderItem] a
                        join [CItemPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        join [CPedidoVarejo] c (nolock) on b.[PedidoVarejo.ID] = c.[ID]
                    Where c.[Codigo] = '{2}' 
                        and c.[Filial.CodigoLoja] = '{3}' 
                        and b.[SKU.Produto.Codigo] = '{4}' 
                        and b.[SKU.Variante.Codigo] = '{5}' 
                        and b.[SKU.Posicao.Codigo] = '{6}' 
                        and b.[IndicaTroca] = '{7}'
                        and b.[IndicaCancelado] = 0 
                    ", quantidade, quantidade, _manager.Pedido.PedNumber,
                        _manager.Config.CodLoja, Item.Produto?.Replace("'", "''"), Item.CorProduto?.Replace("'", "''"),
                        Item.TamProduto?.Replace("'", "''"), pTroca);

            // Both commands are built up front, but only one runs. Matching on product, color,
            // size and exchange flag keeps one live line per SKU and kind, so adding the same item
            // again raises its quantity instead of adding a line.
            if (ItemExist(pTroca))
                _manager.SqlExecute(cmd_update);
            else
                _manager.SqlExecute(cmd_insert);

            return true;
        }

        public bool InsertItem(bool pTroca, bool brinde)
        {
            return this.InsertItem(pTroca);
        }

        internal bool InsertItemGerenteValidado(bool gerenteValidado, bool pTroca)
        {
            return this.InsertItem(pTroca);
        }

        public void Cancel(int pItem)
        {
            try{
                // Cancelled lines stay in place with IsCancelled set. Because ItemExist and the
                // merge update skip them, adding the same SKU later inserts a new line with a new
                // sequence.
                var q_cmd =  string.Format(@"
                        update a set 
                            IsCancelled = 1
                            from [RetailOrderItem] a
                                join [CItemPedidoVarejo] b (nolock) on a.[ID] = b.[ID] 
                            where b.[Sequencia] = '{0}'
                                and b.[PedidoVarejo.Codigo] = '{1}'
                                and b.[PedidoVarejo.Filial.CodigoLoja] = '{2}'
                            ",  pItem, _manager.Pedido.PedNumber, _manager.Config.CodLoja);
                
                _manager.SqlExecute(q_cmd);
            }catch(Exception ex){
                throw new DataAccessLayerException(ex.Message);
            }
        }

        public void CancelItemGrippon(int pItem)
        {
            this.Cancel(pItem);
        }

        public void RemoveItem()
        {
            // Do Nothing
        }

        public void UpdateItem(int item, string produto, int quantidade, double percentualDesconto, decimal precoUnitario, decimal descontoUnitario)
        {
            // With item discounts turned off in config, any nonzero discount is rejected; with
            // them off and no discount given, both values stay zero.
            if (!_manager.Config.DescontoNoItem && ((percentualDesconto != 0.0) || (descontoUnitario != decimal.Zero)))
                throw new BusinessException("Descontos nos itens não estão permitidos no momento.");

            if (_manager.Config.DescontoNoItem)
            {
                if (percentualDesconto < 0.0){
                    percentualDesconto = 0.0;
                }

                // A positive percentage overrides the given unit discount: a price of 80 at 25
                // percent gives a unit discount of 20.
                if (percentualDesconto > 0.0){
                    descontoUnitario = ((decimal)percentualDesconto * (precoUnitario) / 100);
                }

                // The percentage is then recomputed from the unit discount so the two agree; for
                // example, 8 off 80 gives 10. A zero price throws DivideByZeroException here.
                percentualDesconto = (double)(descontoUnitario / precoUnitario) * 100;
            }
            
            // The discount must stay strictly below the price, so the stored net price is always
            // positive.
            if ((descontoUnitario) >= (precoUnitario))
                throw new DataAccessLayerException("Desconto não pode ser maior que o preço da mercadoria.");

            var netPrice = ((precoUnitario) - (descontoUnitario));

            // Quantity, prices and rate are overwritten rather than added to, and Amount is
            // quantity times net price: 3 units at 80 less 20 give 180.
            var query = string.Format(@"
                    update a set 
                        Qtty = '{0}',
                        UnitPrice = '{1}',
                        UnitDiscount = '{2}',
                        NetPrice = '{3}',
                        DiscountRate = '{4}',
                        Amount = '{5}'
                        from RetailOrderItem a
                            join [CItemPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                        where b.[PedidoVarejo.Filial.CodigoLoja] = '{6}'
                            and b.[PedidoVarejo.Codigo] = '{7}'
                            and b.[Sequencia] = '{8}'
                        ", quantidade, precoUnitario.ToSqlString(), 
                            descontoUnitario.ToSqlString(), netPrice.ToSqlString(), 
                            percentualDesconto.ToSqlString(), ((decimal)quantidade * netPrice).ToSqlString(), 
                            _manager.Config.CodLoja, _manager.Pedido.PedNumber, item);

            _manager.SqlExecute(query);
        }

        public entities.Pedido UpdateItem(entities.Pedido pedido, ItemPedido itemPedido)
        {
            // Only the seller of the single line with this ID changes; the order passed in is
            // returned unchanged.
            var q_cmd =  string.Format(@"
                update RetailOrderItem set 
                    SellerID = '{0}'
                    where ID = '{1}'", itemPedido.Vendedor.ID, itemPedido.ID);

            _manager.SqlExecute(q_cmd);

            return pedido;
        }

        private bool ItemExist(bool boolTroca)
        {
            try
            {
                // Returns 1 when at least one non-cancelled line of the current order has the same
                // product, color, size and exchange flag, and 0 otherwise.
                var _cmd_check = string.Format(@"
                        select coalesce(case when count(0) > 0 then 1 else 0 End, 0)
                            from [CItemPedidoVarejo] a (nolock)
                                join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.ID
                            where b.[Codigo] = '{0}'
	                            and b.[Filial.CodigoLoja] = '{1}'
	                            and a.[SKU.Produto.Codigo] = '{2}'
	                            and a.[SKU.Variante.Codigo] = '{3}'
	                            and a.[SKU.Posicao.Codigo] = '{4}'
                                and a.[IndicaTroca] = '{5}'
                                and a.[IndicaCancelado] = 0
                            ", 
                            _manager.Pedido.PedNumber, _manager.Config.CodLoja,
                            Item.Produto?.Replace("'", "''"), Item.CorProduto?.Replace("'", "''"),
                            Item.TamProduto?.Replace("'", "''"), boolTroca);

                var _item_exist = _manager.SqlQueryUniq(_cmd_check);
                return _item_exist.ToInt32(0) == 1;
            }catch (Exception ex){
                throw new DataAccessLayerException(ex.Message);
            }
        }

        private bool ItemExist(bool boolTroca, bool brinde)
        {
            return ItemExist(boolTroca);
        }

        public string GetNextItem()
        {
            try
            {
                // Cancelled lines are included in MAX, so their sequence numbers are not reused.
                // An order with no lines starts at 1, and one whose highest sequence is 4 gets 5.
                // The number is returned as the text of the query result.
                var cmdItem = @"
                    select coalesce(MAX(a.[Sequencia]) + 1, 1)
                        from [CItemPedidoVarejo] a (nolock)
                            join [CPedidoVarejo] b (nolock) on a.[PedidoVarejo.ID] = b.[ID]
                        where b.[Codigo] = '" + _manager.Pedido.PedNumber + @"'
                            and b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        ";

                return _manager.SqlQueryUniq(cmdItem);
            }
            catch (Exception ex)
            {
                throw new DataAccessLayerException(ex.Message);
            }
        }

        #region Variables

        public IPedidoProduto Item
        {
            get { return _mItem; }
            set { _mItem = value; }
        }

        #endregion
    }
}
