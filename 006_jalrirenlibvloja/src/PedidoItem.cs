/*
 * Writes an order's product lines for the current store through a shared Manager. The Manager
 * supplies the order number, seller id, store code and price table, and it runs each SQL string.
 * Most insert variants build two statements: an INSERT for a new line, and an UPDATE that adds +1
 * or -1 to Qtde on a matching line. They choose between them with a session flag and an existence
 * query. Return (troca) lines are stored with negative quantity. Item must be assigned before any
 * method that reads it.
 */
namespace jalriren.libvloja {
  /// <summary>
  /// Works on one product at a time, held in Item, against whichever order the Manager currently
  /// points at.
  /// </summary>
  public class PedidoItem : jalriren.data.IPedidoItem {
    /// <summary>
    /// Every statement reads the order number, seller id and store code from this object when it
    /// runs, so the values follow the Manager's state at call time.
    /// </summary>
    private Manager _manager;

    private jalriren.data.IPedidoProduto _mItem;

    /// <summary>
    /// Builds its own Manager when the caller does not supply one to share.
    /// </summary>
    public PedidoItem() : this(new Manager()) {
    }

    public PedidoItem(Manager pManager) {
      _manager = pManager;
      // Starts empty; the insert methods and RemoveItem dereference Item, so it must be set before
      // they are called.
      Item = null;
    }

    /// <summary>
    /// Turns a value into text for a quoted SQL literal. Null becomes an empty string, and each
    /// single quote is doubled, so O'Neil becomes O''Neil. Numeric values elsewhere are
    /// concatenated without it.
    /// </summary>
    private static string SqlText(object value) {
      return value == null ? string.Empty : value.ToString().Replace("'", "''");
    }

    public bool InsertItem() {
      try {
        // Defaults to a sale line, with positive quantity.
        return InsertItem(false);
      }
      catch (System.Exception ex) {
        // Only the message is kept; the original exception type and stack trace are not passed on.
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    public bool InsertItem(bool pTroca) {
      // A sale gives +1 and a return gives -1. The value is the quantity of a new line and also
      // the delta applied to an existing one.
      int multiplier = pTroca ? (-1) : (1);
      // The three money values are printed with ToString and then commas become dots, so a culture
      // that prints 12,50 yields 12.50 for SQL. GetNextItem queries the database here, while the
      // string is built, even when the UPDATE branch is chosen later.
      string sql = "Insert into Loja_pedido_produto (Pedido, Codigo_filial_origem, Item, Id_vendedor,Codigo_barra, produto, cor_produto, Tamanho, Qtde, Preco_liquido,CUSTO , Desconto_item)" + " Values ("
                   + _manager.Pedido.PedNumber + ", '"
                   + SqlText(_manager.Config.CodLoja) + "',"
                   + GetNextItem() + ", "
                   + _manager.Pedido.IdSaler + ", '"
                   + SqlText(Item.Barra) + "','"
                   + SqlText(Item.Produto) + "','"
                   + SqlText(Item.CorProduto) + "','"
                   + SqlText(Item.TamProduto) + "',"
                   + multiplier + " ," +
                   Item.PrecoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.CustoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.DescPrecoItem.ToString().Replace(",", ".") +
                   ")";
      // Targets the non-cancelled line with the same product, color, size and seller and the same
      // quantity sign. A sale onto Qtde 2 gives 3, and a return onto Qtde -1 gives -2. The
      // transfer date is set to five days before the current server time.
      string sql2 = "Update loja_pedido_produto Set DATA_PARA_TRANSFERENCIA = GETDATE()-5, " +
                    "Qtde = Qtde + " + multiplier + " Where pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '"
                    + SqlText(_manager.Config.CodLoja) + "'  and " +
                    "Produto = '" + SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '"
                    + SqlText(Item.TamProduto) + "'  and Id_Vendedor = " + _manager.Pedido.IdSaler + " And Cancelado <> 1 And Qtde " +
                    (pTroca ? "<0" : ">0");
      try
      {
        // When the session flag is absent it is stored as false, so later reads find a value. This
        // needs HttpContext.Current, which exists only inside a web request.
        System.Web.HttpContext.Current.Session["permiteListar"] =
          System.Web.HttpContext.Current.Session["permiteListar"] == null
            ? (object)false
            : System.Web.HttpContext.Current.Session["permiteListar"];
        // With the flag on, every call inserts a separate line and nothing is merged.
        if (System.Convert.ToBoolean(System.Web.HttpContext.Current.Session["permiteListar"])) _manager.SqlExecute(sql);
        else
        {
          // With the flag off, a matching line only has its quantity moved and no new item number
          // is used.
          if (ItemExist(pTroca)) _manager.SqlExecute(sql2);
          else
          {
            // After a new line is inserted, the transfer date of all product and seller rows of
            // the order is reset for this store.
            _manager.SqlExecute(sql);
            _manager.SqlExecute(
              "UPDATE LOJA_PEDIDO_PRODUTO SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " +
              _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
            _manager.SqlExecute(
              "UPDATE LOJA_PEDIDO_VENDEDOR SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " +
              _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
          }
        }

        // Every path that does not throw returns true.
        return true;
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Same flow as InsertItem, against the OMNI product table, with its own item numbering. The
    /// trailing Format produces "0,0 )", so cancelado and StatusOMNI are both inserted as 0.
    /// </summary>
    public bool InsertItemOMNI(bool pTroca) {
      int multiplier = pTroca ? (-1) : (1);
      string sql = "Insert into [LOJA_PEDIDO_PRODUTO_OMNI] (Pedido, Codigo_filial_origem, Item, Id_vendedor,Codigo_barra, produto, cor_produto, Tamanho, Qtde, Preco_liquido,CUSTO , Desconto_item,cancelado, StatusOMNI)" + " Values ("
                   + _manager.Pedido.PedNumber + ", '"
                   + SqlText(_manager.Config.CodLoja) + "',"
                   + GetNextItemOMNI() + ", "
                   + _manager.Pedido.IdSaler + ", '"
                   + SqlText(Item.Barra) + "','"
                   + SqlText(Item.Produto) + "','"
                   + SqlText(Item.CorProduto) + "','"
                   + SqlText(Item.TamProduto) + "',"
                   + multiplier + " ," +
                   Item.PrecoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.CustoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.DescPrecoItem.ToString().Replace(",", ".") +
                   ", " +
                   string.Format("0,{0} )", 0);

      // Matches like the regular update, but in the OMNI table.
      string sql2 = "Update [LOJA_PEDIDO_PRODUTO_OMNI] Set DATA_PARA_TRANSFERENCIA = GETDATE()-5, " +
                    "Qtde = Qtde + " + multiplier + " Where pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '"
                    + SqlText(_manager.Config.CodLoja) + "'  and " +
                    "Produto = '" + SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '"
                    + SqlText(Item.TamProduto) + "'  and Id_Vendedor = " + _manager.Pedido.IdSaler + " And Cancelado <> 1 And Qtde " +
                    (pTroca ? "<0" : ">0");

      try {
        // Defaults the session flag to false when missing, as in InsertItem.
        System.Web.HttpContext.Current.Session["permiteListar"] = System.Web.HttpContext.Current.Session["permiteListar"] == null ? (object)false : System.Web.HttpContext.Current.Session["permiteListar"];
        if (System.Convert.ToBoolean(System.Web.HttpContext.Current.Session["permiteListar"])) _manager.SqlExecute(sql);
        else {
          // ItemExistOMNI takes no troca argument; it matches non-cancelled lines of either
          // quantity sign.
          if (ItemExistOMNI()) _manager.SqlExecute(sql2);
          else {
            _manager.SqlExecute(sql);
            // These two transfer-date updates touch the regular LOJA_PEDIDO_PRODUTO and
            // LOJA_PEDIDO_VENDEDOR tables, not the OMNI one.
            _manager.SqlExecute("UPDATE LOJA_PEDIDO_PRODUTO SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " + _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
            _manager.SqlExecute("UPDATE LOJA_PEDIDO_VENDEDOR SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " + _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
          }
        }

        return true;
      } catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Builds a voucher line with an empty product, an empty barcode, ValeProduto '1' and the
    /// voucher number from Item.NumeroCartao. Qtde is the literal 1, whatever pTroca says.
    /// </summary>
    public bool InsertValeProdutoItem(bool pTroca) {
      int multiplier = pTroca ? (-1) : (1);
      string sql = "Insert into Loja_pedido_produto (Pedido, Codigo_filial_origem, Item, Id_vendedor,produto, Qtde, Preco_liquido, ValeProduto, codigo_barra, Numero_Vale_Produto)" + " Values ("
                   + _manager.Pedido.PedNumber + ", '"
                   + SqlText(_manager.Config.CodLoja) + "',"
                   + GetNextItem() + ", "
                   + _manager.Pedido.IdSaler + ", '',1," +
                   Item.PrecoProduto.ToString().Replace(",", ".") +
                   ", '1','', '" +
                   SqlText(Item.NumeroCartao) +
                   "')";
      // The merge UPDATE finds the line by voucher number instead of product, color and size.
      string sql2 = "Update loja_pedido_produto Set DATA_PARA_TRANSFERENCIA = GETDATE()-5, " +
                    "Qtde = Qtde + " + multiplier + " Where pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '"
                    + SqlText(_manager.Config.CodLoja) + "'  and " +
                    "NUMERO_VALE_PRODUTO = '" + SqlText(Item.NumeroCartao) + "' and Id_Vendedor = " + _manager.Pedido.IdSaler +
                    " And Cancelado <> 1 And Qtde " + (pTroca ? "<0" : ">0");
      try
      {
        System.Web.HttpContext.Current.Session["permiteListar"] =
          System.Web.HttpContext.Current.Session["permiteListar"] == null
            ? (object)false
            : System.Web.HttpContext.Current.Session["permiteListar"];
        if (System.Convert.ToBoolean(System.Web.HttpContext.Current.Session["permiteListar"])) _manager.SqlExecute(sql);
        else
        {
          // The existence check is ItemExist, which compares Item's product, color and size, not
          // the voucher number used by the UPDATE.
          if (ItemExist(pTroca)) _manager.SqlExecute(sql2);
          else
          {
            _manager.SqlExecute(sql);
            _manager.SqlExecute(
              "UPDATE LOJA_PEDIDO_PRODUTO SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " +
              _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
            _manager.SqlExecute(
              "UPDATE LOJA_PEDIDO_VENDEDOR SET DATA_PARA_TRANSFERENCIA = GETDATE()-5 WHERE PEDIDO = " +
              _manager.Pedido.PedNumber + " AND CODIGO_FILIAL_ORIGEM = '" + SqlText(_manager.Config.CodLoja) + "'");
          }
        }

        return true;
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Assigns one order line to the seller in itemPedido. It first ensures the seller has a row in
    /// LOJA_PEDIDO_VENDEDOR, then repoints the line and removes sellers left without lines.
    /// </summary>
    public jalriren.entities.Pedido UpdateItem(
      jalriren.entities.Pedido pedido,
      jalriren.entities.ItemPedido itemPedido) {
      // Inserts the seller only if the order lacks one with that VENDEDOR code. The new
      // ID_VENDEDOR is the order's current maximum plus one.
      string sql = ("BEGIN\r\n" + "\t\t                    IF NOT EXISTS (select * from LOJA_PEDIDO_VENDEDOR \r\n" +
                    "\t\t                    where PEDIDO='{1}' AND VENDEDOR = \'{3}\')\r\n" +
                    "\t\t                    BEGIN\r\n" +
                    "\t\t\t                     INSERT INTO  LOJA_PEDIDO_VENDEDOR (CODIGO_FILIAL_ORIGEM, PEDIDO, ID_VENDEDOR, VENDEDOR, DATA_PARA_TRANSFERENCIA, TIPO_VENDEDOR, CODIGO_CLIENTE, AUSENTE) \r\n" +
                    "\t\t\t                    VALUES (\'{0}\', \'{1}\', (select max(ID_VENDEDOR) + 1 from LOJA_PEDIDO_VENDEDOR where PEDIDO =\'{2}\'), \'{3}\', getdate(), \'{4}\', {5}, \'{6}\') \r\n" +
                    "\t\t                    END\r\n" + "\t\t                END");
      // Placeholders map as follows: {0} branch, {1} and {2} order number, {3} seller code, {4}
      // type '1', {5} client code left unquoted, {6} absent flag '0'.
      sql = string.Format(sql,
        SqlText(pedido.Filial.Codigo),
        SqlText(pedido.Numero),
        SqlText(pedido.Numero),
        SqlText(itemPedido.Vendedor.Codigo),
        '1',
        pedido.Cliente.Codigo,
        '0');
      _manager.SqlExecute(sql);

      // Must run after the first batch, because the subselect looks up the seller row inserted
      // there. The DELETE then drops every seller of the order whose ID no product line references
      // any more.
      sql = ("UPDATE LOJA_PEDIDO_PRODUTO SET ID_VENDEDOR = (SELECT ID_VENDEDOR FROM LOJA_PEDIDO_VENDEDOR WHERE VENDEDOR= " +
             "\'{0}\' AND PEDIDO = \'{1}\') WHERE PEDIDO = \'{1}\' AND PRODUTO = \'{2}\' AND ITEM = \'{3}\';\r\n" +
             "                            DELETE LOJA_PEDIDO_VENDEDOR WHERE PEDIDO = \'{1}\' AND ID_VENDEDOR NOT IN " +
             " (select ID_VENDEDOR from LOJA_PEDIDO_PRODUTO WHERE PEDIDO = \'{1}\')");
      sql = string.Format(sql, SqlText(itemPedido.Vendedor.Codigo), SqlText(pedido.Numero), SqlText(itemPedido.Produto.Codigo), SqlText(itemPedido.Item));
      _manager.SqlExecute(sql);
      // The same pedido object comes back; nothing in it is changed here.
      return pedido;
    }

    /// <summary>
    /// A variant that also records the origin exchange ticket, origin branch and REFNFE. It does
    /// not read the session flag.
    /// </summary>
    public bool InsertItem(bool pTroca, bool brinde) {
      int multiplier = pTroca ? (-1) : (1);
      string sql = "Insert into Loja_pedido_produto (Pedido, Codigo_filial_origem, Item, Id_vendedor,Codigo_barra, produto, cor_produto, Tamanho, Qtde, Preco_liquido,CUSTO , Desconto_item,TicketTrocaOrigem , FilialTrocaOrigem ,REFNFE)" + " Values ("
                   + _manager.Pedido.PedNumber + ", '"
                   + SqlText(_manager.Config.CodLoja) + "',"
                   + GetNextItem() + ", "
                   + _manager.Pedido.IdSaler + ", '"
                   + SqlText(Item.Barra) + "','"
                   + SqlText(Item.Produto) + "','"
                   + SqlText(Item.CorProduto) + "','"
                   + SqlText(Item.TamProduto) + "',"
                   + multiplier + " ," +
                   Item.PrecoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.CustoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.DescPrecoItem.ToString().Replace(",", ".") +
                   ",'" +
                   SqlText(Item.TicketTrocaOrigem) +
                   "','" + SqlText(Item.FilialTrocaOrigem) + "','" +
                   SqlText(Item.REFNFE) +
                   "')";
      // Like the other merges, but it also skips lines marked as gifts, with a null brinde counted
      // as 0.
      string sql2 = "Update loja_pedido_produto Set DATA_PARA_TRANSFERENCIA = GETDATE()-5, " +
                    "Qtde = Qtde + " + multiplier + " Where pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '"
                    + SqlText(_manager.Config.CodLoja) + "'  and " +
                    "Produto = '" + SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '"
                    + SqlText(Item.TamProduto) + "'  and Id_Vendedor = " + _manager.Pedido.IdSaler + " And Cancelado <> 1 And Qtde " +
                    (pTroca ? "<0" : ">0") + "and isnull(brinde, 0) <> 1";
      try
      {
        // When brinde is true, no statement runs and the method still returns true. Otherwise it
        // inserts when no matching non-gift line exists, and increments that line when one does.
        if (!brinde && !ItemExist(pTroca, true)) _manager.SqlExecute(sql);
        else if (!brinde)
        {
          _manager.SqlExecute(sql2);
        }

        return true;
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Inserts a new line on every call, with no session flag and no existence check, so repeated
    /// calls add separate lines. gerenteValidado is not read.
    /// </summary>
    internal bool InsertItemGerenteValidado(bool gerenteValidado, bool pTroca) {
      int multiplier = pTroca ? (-1) : (1);
      string sql = "Insert into Loja_pedido_produto (Pedido, Codigo_filial_origem, Item, Id_vendedor,Codigo_barra, produto, cor_produto, Tamanho, Qtde, Preco_liquido,CUSTO , Desconto_item)" + " Values ("
                   + _manager.Pedido.PedNumber + ", '"
                   + SqlText(_manager.Config.CodLoja) + "',"
                   + GetNextItem() + ", "
                   + _manager.Pedido.IdSaler + ", '"
                   + SqlText(Item.Barra) + "','"
                   + SqlText(Item.Produto) + "','"
                   + SqlText(Item.CorProduto) + "','"
                   + SqlText(Item.TamProduto) + "',"
                   + multiplier + " ," +
                   Item.PrecoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.CustoProduto.ToString().Replace(",", ".") +
                   ", " +
                   Item.DescPrecoItem.ToString().Replace(",", ".") +
                   ")";
      string sql2 = "Update loja_pedido_produto Set DATA_PARA_TRANSFERENCIA = GETDATE()-5, " +
                    "Qtde = Qtde + " + multiplier + " Where pedido = " + _manager.Pedido.PedNumber + " and Codigo_filial_origem = '"
                    + SqlText(_manager.Config.CodLoja) + "'  and " +
                    "Produto = '" + SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '"
                    + SqlText(Item.TamProduto) + "'  and Id_Vendedor = " + _manager.Pedido.IdSaler +
                    " And Cancelado <> 1 And Qtde > 0";
      try
      {
        _manager.SqlExecute(sql);
        return true;
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Marks the line as cancelled instead of removing it, filtering on order and item but not on
    /// store. Cancelled lines are skipped by every existence check and merge, so adding the same
    /// product again creates a new line.
    /// </summary>
    public void Cancel(int pItem) {
      try {
        string sql = ((("Update Loja_pedido_produto set Cancelado = 1  where pedido = " + _manager.Pedido.PedNumber) +
                       " and item = ") + pItem.ToString());
        _manager.SqlExecute(sql);
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// Deletes the row outright, matching on order and item only.
    /// </summary>
    public void CancelItemGrippon(int pItem) {
      try {
        string sql =
          (("delete Loja_pedido_produto where pedido = " + _manager.Pedido.PedNumber) + " and item = " +
           pItem.ToString());
        _manager.SqlExecute(sql);
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    public void RemoveItem() {
      try
      {
        // Removes every line of the order and store with this product, color and size, whatever
        // its seller, sign or cancelled state.
        string sql =
          "Delete from Loja_pedido_produto  Where pedido = " + _manager.Pedido.PedNumber +
          " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'  and " + "Produto = '" + SqlText(Item.Produto) +
          "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '" + SqlText(Item.TamProduto) + "' ";
        _manager.SqlExecute(sql);
      }
      catch {
        // Any failure is reported with this fixed message, and the original message is dropped.
        throw new System.DataAccessLayerException("Problemas Removendo Item");
      }
    }

    /// <summary>
    /// Validates the discount against store settings and price-table limits, then writes quantity,
    /// net unit price and unit discount for one line.
    /// </summary>
    public void UpdateItem(
      int item,
      string produto,
      int quantidade,
      double percentualDesconto,
      decimal precoUnitario,
      decimal descontoUnitario) {
      // With item discounts disabled, any nonzero discount is rejected, while zero discounts pass.
      if (!_manager.Config.DescontoNoItem && ((percentualDesconto != 0.0) || (descontoUnitario != 0m))) {
        throw new System.BusinessException("Descontos nos itens não estão permitidos no momento.");
      }

      if (_manager.Config.DescontoNoItem) {
        // A negative percentage is treated as no percentage.
        if (percentualDesconto < 0) {
          percentualDesconto = 0;
        }

        if (percentualDesconto > 0) {
          // A given percentage overrides descontoUnitario: 10% of 50.00 gives 5.00.
          descontoUnitario = (decimal)percentualDesconto * precoUnitario / 100;
        }

        // Recomputes the percentage from the unit discount, so a unit discount given alone is also
        // checked: 5.00 / 50.00 * 100 = 10. A zero precoUnitario makes this decimal division throw
        // DivideByZeroException.
        percentualDesconto = (double)((double)(descontoUnitario / precoUnitario) * 100);
        // The allowed percentage is the campaign limit plus the promotion limit for the product in
        // the configured price table.
        double limiteCampanha =
          System.ConversionExtensionMethods.ToDouble(
            _manager.SqlQueryUniq(string.Format(
              "SELECT LIMITE_DESCONTO FROM PRODUTOS_PRECOS WHERE PRODUTO = \'{0}\' AND CODIGO_TAB_PRECO = \'{1}\'",
              SqlText(produto),
              SqlText(_manager.Config.TabPreco.Codigo))),
            0);
        double limitePromocao =
          System.ConversionExtensionMethods.ToDouble(
            _manager.SqlQueryUniq(string.Format(
              "SELECT PROMOCAO_DESCONTO FROM PRODUTOS_PRECOS WHERE PRODUTO = \'{0}\' AND CODIGO_TAB_PRECO = \'{1}\'",
              SqlText(produto),
              SqlText(_manager.Config.TabPreco.Codigo))),
            0);
        // With a campaign limit of 10 and a promotion limit of 5, up to 15% passes and 16% throws.
        if (percentualDesconto > (limiteCampanha + limitePromocao)) {
          throw new System.BusinessException("Desconto a ser aplicado está acima do limite permitido.");
        }
      }

      // A discount equal to the price is rejected too. This check runs even when item discounts
      // are off, so a price of 0 with a discount of 0 still throws.
      if (descontoUnitario >= precoUnitario) {
        throw new System.DataAccessLayerException("Desconto não pode ser maior que o preço da mercadoria.");
      }

      // The stored price is net: 50.00 - 5.00 = 45.00 goes to Preco_liquido and 5.00 to
      // Desconto_item. The percentage itself is not stored.
      precoUnitario -= descontoUnitario;
      // The line is found by store, order and item number; product is used only for the limit
      // lookup.
      string sql = string.Format("update loja_pedido_produto set \r\n" +
                                 "                        Qtde = '{0}', \r\n" +
                                 "                        Preco_liquido = '{1}', \r\n" +
                                 "                        Desconto_item = '{2}' \r\n" +
                                 "                        Where codigo_filial_origem = '{3}'\r\n" +
                                 "                            and pedido = '{4}' \r\n" +
                                 "                            and Item = '{5}'",
        quantidade,
        System.ConversionExtensionMethods.ToSqlString(precoUnitario),
        System.ConversionExtensionMethods.ToSqlString(descontoUnitario),
        SqlText(_manager.Config.CodLoja),
        SqlText(_manager.Pedido.PedNumber),
        item);
      _manager.SqlExecute(sql);
    }

    private bool ItemExist(bool boolTroca) {
      try {
        // The query yields a single "1" or "0". For a sale it also requires importadoomni to be
        // null, so lines with that column set are never merged into.
        string sql =
          "Select Case when count(*) > 0 then 1 else 0 End as Exist From loja_pedido_produto  Where pedido = " +
          _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'  and " + "Produto = '" +
          SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '" + SqlText(Item.TamProduto) +
          "'  and Id_Vendedor = " + _manager.Pedido.IdSaler +
          " and Cancelado <> 1 And " + (boolTroca ? " Qtde < 0 " : " Qtde > 0 and  importadoomni is null");
        return _manager.SqlQueryUniq(sql) == "1";
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    private bool ItemExistOMNI() {
      try {
        // Matches by product, color, size and seller in the OMNI table, with no filter on quantity
        // sign.
        string sql =
          "Select Case when count(*) > 0 then 1 else 0 End as Exist From loja_pedido_produto_omni  Where pedido = " +
          _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'  and " + "Produto = '" +
          SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '" + SqlText(Item.TamProduto) +
          "'  and Id_Vendedor = " + _manager.Pedido.IdSaler + " and Cancelado <> 1  ";
        return _manager.SqlQueryUniq(sql) == "1";
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    private bool ItemExist(bool boolTroca, bool brinde) {
      try {
        // The brinde argument does not change the query. A sale excludes gift lines, and a return
        // matches any negative line.
        string sql =
          "Select Case when count(*) > 0 then 1 else 0 End as Exist From loja_pedido_produto  Where pedido = " +
          _manager.Pedido.PedNumber + " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'  and " + "Produto = '" +
          SqlText(Item.Produto) + "' and cor_produto = '" + SqlText(Item.CorProduto) + "'  and Tamanho = '" + SqlText(Item.TamProduto) +
          "'  and Id_Vendedor = " + _manager.Pedido.IdSaler +
          " and Cancelado <> 1 And " + (boolTroca ? " Qtde < 0 " : " Qtde > 0 and isnull(brinde, 0) <> 1");
        return _manager.SqlQueryUniq(sql) == "1";
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    public string GetNextItem() {
      try {
        // Gives one more than the highest item number for this order and store, or 1 for an empty
        // order. Items 1, 2 and 5 give "6". The result is returned as text and concatenated
        // straight into the INSERT.
        string sql = ("Select Isnull(Max(Item) + 1, 1) as Id_Item From loja_pedido_produto where Pedido = " +
                      _manager.Pedido.PedNumber) +
                     " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'";
        return _manager.SqlQueryUniq(sql);
      }
      catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    public string GetNextItemOMNI() {
      try {
        // Same numbering against the OMNI table, independent of the regular table's numbers.
        string sql = ("Select Isnull(Max(Item) + 1, 1) as Id_Item From loja_pedido_produto_OMNI where Pedido = " +
                      _manager.Pedido.PedNumber) +
                     " and Codigo_filial_origem = '" + SqlText(_manager.Config.CodLoja) + "'";
        return _manager.SqlQueryUniq(sql);
      } catch (System.Exception ex) {
        throw new System.DataAccessLayerException(ex.Message);
      }
    }

    /// <summary>
    /// The product the insert, merge and remove methods read; a plain stored reference with no
    /// checks.
    /// </summary>
    public jalriren.data.IPedidoProduto Item {
      get {
        return _mItem;
      }

      set {
        _mItem = value;
      }
    }
  }
}
