/*
 * Reads and changes retail orders and their items through SQL text sent to a Connection. Get reads
 * an order header with Query and then its lines with QueryItens, turning rows into entities.
 * OpenOrder takes the next order code from GetNextPed and inserts the object row and the
 * retailorder row in one batch. AddItem, DeleteItem and SetQtty each change RetailOrderItem rows
 * and, in the same batch, recompute TotalQtty, Subtotal and Total of the order from the sum of its
 * items. Errors are rethrown as BusinessException, except in GetNextPed, which throws
 * DataAccessLayerException.
 */
using System;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;
using jalriren.nativedata.DataApp.Data;
using System.Collections.Generic;

namespace jalriren.nativedata.DataApp
{
    public class Pedido
    {
        /// <summary>
        /// Created in the constructor, so each Pedido instance uses its own Connection.
        /// </summary>
        private Connection Connection;

        public Pedido()
        {
            this.Connection = new Connection();
        }

        /// <summary>
        /// Base header select with RetailOrder aliased as a; callers append a where on a.id. The
        /// aliases emissao, ValorTotal and QuantidadeVenda are the names ConvertData reads back.
        /// </summary>
        public string Query
        {
            get
            {
                return @" select a.id ,
                                a.dateofissue emissao,
                                a.total ValorTotal,
                                a.TotalQtty as QuantidadeVenda
                                from RetailOrder a";
            }
        }

        /// <summary>
        /// The bracketed dotted aliases follow the property paths of the item entity. The left join
        /// on [File] keeps items whose product has no picture, with a null Url. Callers append a
        /// where on g.[id], the order id.
        /// </summary>
        public string QueryItens
        {
            get
            {
                return @" 	select
		                        [ID] = a.ID,
		                        [PedidoVarejo.ID] = a.[RetailOrderID],
		                        [PedidoVarejo.Codigo] = go_.Code,
 
		                        [Sequencia] = a.Sequence,
		                        [SKU.ID] = a.SKUID,
		                        [SKU.Produto.ID] = c.ID,
		                        [SKU.Produto.Codigo] = co.Code,
		                        [SKU.Produto.Nome] = co.Name,
		                        [SKU.Produto.Imagem.ID] = h.ID,
		                        [SKU.Produto.Imagem.Url] = h.Url, 
		                        [PrecoUnitario] = a.UnitPrice, 
		                        [PrecoLiquido] = a.NetPrice, 
		                        [Quantidade] = a.Qtty,
	                            [ValorTotal] = a.Amount,
		                        [CodigoBarra] = a.BarCode
		                        from RetailOrderItem a (nolock)
			                        join [RetailOrder] g (nolock) on a.[RetailOrderID] = g.[ID]
			                        join [Object] go_ (nolock) on g.[ID] = go_.[ID] 
			                        join [SKU] b (nolock) on a.[SKUID] = b.[ID]
			                        join product c (nolock) on c.id = b.productid
			                        join [Object] co (nolock) on co.[ID] = c.[ID]
			 
			                        left join [File] h (nolock) on co.[PictureID] = h.[ID]
	                         ";
            }
        }

        /// <summary>
        /// Needs two round trips: the header first, then the items. An id with no header row ends
        /// in BusinessException before any item query runs.
        /// </summary>
        public jalriren.entities.Pedido Get(Guid id)
        {
            string query = this.Query;
            query += string.Format(" where a.id = '{0}'", id);

            TableControl deltaPedido = Connection.SqlQuery(query);

            // FirstOrDefault gives null on an empty result, which is what the check below tests.
            jalriren.entities.Pedido pedido = ConvertData(deltaPedido).FirstOrDefault();
            if (pedido == null)
                throw new BusinessException("Pedido não encontrado");

            // The header query does not fill Itens, so the list from GetItens is attached here.
            List<ItemPedido> itensSource = GetItens(id);
            pedido.Itens = itensSource;

            return pedido;
        }

        /// <summary>
        /// Returns an empty list when the order has no item rows.
        /// </summary>
        public List<ItemPedido> GetItens(Guid pedidoId)
        {
            string query = this.QueryItens;
            query += string.Format(" where g.[id] = '{0}' ", pedidoId);

            TableControl deltaPedido = Connection.SqlQuery(query);
            List<ItemPedido> itensSource = ConvertDataItens(deltaPedido);

            return itensSource;
        }

        /// <summary>
        /// Maps each header row to an order, passing 0 as the default to the numeric conversions
        /// for Qtde and Subtotal.
        /// </summary>
        private List<jalriren.entities.Pedido> ConvertData(TableControl source)
        {
            // Converte os dados das linhas do DataSet para entidades.
            var lista = source.DataTable.Select().ToList().Select(item => new jalriren.entities.Pedido()
            {
                ID = item["id"].ToGuid(),
                Emissao = item["Emissao"].ToDateTime(),
                Qtde = item["QuantidadeVenda"].ToInt32(0),
                Subtotal = item["ValorTotal"].ToDecimal(0)
            }).ToList();

            return lista;
        }

        /// <summary>
        /// Maps each item row to an ItemPedido with a nested Produto. UrlFoto uses null-conditional
        /// calls, so a missing picture stays null, and TrimEnd strips padding from a stored URL.
        /// </summary>
        private List<ItemPedido> ConvertDataItens(TableControl source)
        {
            // Converte os dados das linhas do DataSet para entidades.
            var lista = source.DataTable.Select().ToList().Select(item => new ItemPedido()
            {
                ID = item["id"].ToGuid(),
                Produto = new jalriren.entities.Produto()
                {
                    ID = item["id"].ToGuid(),
                    Codigo = item["SKU.Produto.Codigo"].ToString(),
                    Nome = item["SKU.Produto.Nome"].ToString(),
                    UrlFoto = item["SKU.Produto.Imagem.Url"]?.ToString()?.TrimEnd()
                },
                PrecoOriginal = item["PrecoUnitario"].ToDecimal(0),
                PrecoLiquido = item["PrecoUnitario"].ToDecimal(0),
                Total = item["ValorTotal"].ToDecimal(0),
                Quantidade = item["Quantidade"].ToInt32(0),
                CodigoBarras = item["CodigoBarra"].ToString()
            }).ToList();

            return lista;
        }



        /// <summary>
        /// Returns the new order id, created here with Guid.NewGuid before anything is written.
        /// </summary>
        public Guid OpenOrder(string codLoja, string Terminal)
        {
            try {
                // Single quotes are doubled because both values are later placed inside quoted SQL
                // literals.
                codLoja = codLoja?.Replace("'", "''");
                Terminal = Terminal?.Replace("'", "''");

                var idPedido = Guid.NewGuid();
                var idBusinessUnity = new Guid("836653d2-eb85-4731-a1cd-d2f6f1869b3f");
                var idStorePaymentTerm = new Guid("c39ad94f-5ddc-486e-bf7e-a33c1b2b64e1");
                var idDeposito = new Guid("0f2c465d-f1da-44f5-a468-8778b8cf5c5a");
                // The code comes from the sequence kept in the class table, read and advanced by
                // GetNextPed before the insert batch runs.
                var codPedido = GetNextPed();
                // Takes the largest PeriodoFechamento among today's cash entries for this store
                // and terminal.
                var periodo = "select max(PeriodoFechamento) " +
                              "from [CLancamentoCaixa] (nolock)\r\n" +
                              $"where [Filial.CodigoLoja] = '{codLoja}'\r\n" +
                              $"    and [Terminal.Codigo] = '{Terminal}'\r\n" +
                              "    and [Emissao] = '"+DateTime.Today.ToSqlString()+ "'\r\n" +
                              " ";
                var p = Connection.SqlQueryUniq(periodo);
                // The period falls back to "01" both through ToDefault and through the null check
                // below.
                var period = p?.ToString().ToDefault("01");

                if (period == null) period = "01";
                // These are the literal text null, placed unquoted in the SQL, so customerid and
                // billtoid get SQL NULL.
                var contato = "null";
                var restrictedContactId = "null";

                // The batch first resolves the sale preset, price table and seller through the
                // store's businessunit; the seller is the contact with code '000999'. It then
                // inserts the object row and the retailorder row with the same id. {3} and {0} are
                // interpolated integer literals, so typecode becomes '3' and statuscode '0'. The
                // seller fills both sellerid and managerid, and the totals start at zero.
                var sql = $@"
                    declare @sellerid uniqueidentifier, @priceTableID uniqueidentifier, @salepresetID uniqueidentifier

                    select @salepresetID = a.ID,
                    @sellerid = d.[Contato.ID],
                    @priceTableID = c.ID
                    from [salepreset] a 
                    left join businessunit b on a.id = b.salepresetid
                    left join pricetable c on c.id = a.pricetableid
                    left join cvendedor d on d.[filial.empresa.id] = b.id and d.[contato.codigo] = '000999'
                    where b.StoreCode = '{codLoja}'

					insert into object (id,classid,code,name,description,pictureid,createdbyid,createdon,modifiedbyid,modifiedon)
					    values ('{idPedido}','{idBusinessUnity}','{codPedido}','{codPedido}','','{idStorePaymentTerm}','{idDeposito}',getdate(),'{idDeposito}',getdate())

					insert into retailorder 
						(id, typecode, 
						businessunitid, customerid, salepresetid, sellerid, managerid, pricetableid, cashregisterid,
						paymenttermid, totalqtty, cancelledqtty, subtotal, totalfreight, totaldiscount, total, discountrate, commissionrate, shiptoid, billtoid, 
						startedon, cardmessage, trackingcode, changeqtty, changeamount, paidamount, statuscode, discharged, period,
                        dateofissue, IsAutoNumber)
					    select
						    '{idPedido}','{3}',
						    (select top (1) a.id from [businessunit] a (nolock) join object a1 (nolock) on a1.id = a.id where a1.code = '{codLoja}'), 
						    {restrictedContactId},
						     @salepresetID, 
						     @sellerid, 
						     @sellerid, 
						     @priceTableID,
                            (select top (1) a.id from [CTerminal] a (nolock) where a.[Filial.CodigoLoja] = '{codLoja}' and a.[Codigo] = '{Terminal}'),
						    null, 0, 0, 0, 0, 0, 0, '0', '0', null, {contato}, 
						    '{DateTime.Now.ToSqlString()}', '', '', 0, 0, 0, '{0}', 0, '{period}',
                            '{DateTime.Today.ToSqlString()}', 1
					    ";

                //INSERE A NOVA VENDA
                Connection.SqlExecute(sql);

                return idPedido;

            } catch (Exception ex) {
                // Only the message of the caught exception is carried into the BusinessException.
                throw new BusinessException(ex.Message);
            }
        }

        /// <summary>
        /// Adds one unit of a product to an order when add is true, or removes one when it is
        /// false, all in one SQL batch.
        /// </summary>
        public Guid AddItem(Guid idPedido,Guid idProduto,string codLoja,string Terminal,bool add)
        {
            try
            {
                codLoja = codLoja?.Replace("'", "''");

                // modificador is +1 or -1 and is written straight into the SQL arithmetic below.
                var modificador = 1;
                if (!add)
                    modificador = -1;

                // Only used when no line for this product exists yet; in every other case the
                // returned id matches no row.
                var idItem = Guid.NewGuid();

                // Matches the line by product through the sku join, not by SKU. The right-hand
                // expressions in an SQL UPDATE read values from before the update. With Qtty 2,
                // NetPrice 10 and add true, the line becomes Qtty 3 and Amount (2+1)*10 = 30.
                var UpdateItem = string.Format($@"
                update a set 
                    Qtty = Qtty + {modificador},
                    Amount = (Qtty + {modificador}) * NetPrice
                    from [RetailOrderItem] a 
                    join sku b on a.skuid = b.id
                    Where a.retailorderid = '{idPedido}' 
                        and b.productid = '{idProduto}'   
                    ");

                // OUTER APPLY with SUM still yields one row when the order has no items, with null
                // sums, which ISNULL turns into 0. Items with Amount 30 and 5 give Subtotal and
                // Total 35.
                var UpdatePedido = string.Format($@" UPDATE ro
                                        SET
                                            TotalQtty = ISNULL(x.Qtty, 0),
                                            ChangeQtty = 0,
                                            Subtotal = ISNULL(x.Amount, 0),
                                            Total = ISNULL(x.Amount, 0)
                                        FROM RetailOrder ro
                                        OUTER APPLY
                                        (
                                            SELECT
                                                SUM(roi.Amount) AS Amount,
                                                SUM(roi.Qtty) AS Qtty
                                            FROM RetailOrderItem roi
                                            WHERE roi.RetailOrderID = ro.ID
                                        ) x
                                        WHERE ro.ID = '{ idPedido }' ");

                // Looks for an existing line of this product in the order. If there is none, it
                // takes Preco1 from the price table of the store's sale preset, plus the first SKU
                // and barcode of the product, and inserts a line with quantity equal to the
                // modifier. A line with quantity 1 that receives -1 is deleted. Any other line
                // goes through UpdateItem. The order totals are always recomputed at the end.
                string VendaItem = $@"
                                declare @Quantidade int = 0, @retailOrderItemID uniqueidentifier
                                select @Quantidade = Quantidade, @retailOrderItemID = id from CItemPedidoVarejo where [pedidovarejo.id] = '{idPedido}' and [sku.produto.id] = '{idProduto}'
                                
                                if( @retailOrderItemID is  null)
                                begin
                                    declare @preco money
                                    select top 1 @preco = c.Preco1 from BusinessUnit a join 
                                    salepreset b on a.salepresetid = b.id 
                                    join cprecoproduto c on c.[tabelapreco.id] = b.pricetableid and c.[Produto.ID] = '{idProduto}'
                                    and a.storecode = '{codLoja}'

                                    declare @barcode varchar(64), @skuid uniqueidentifier
                                    select top 1 @skuid = a.id, @barcode = b.Code  from [CSKU] a (nolock)
                                    join BarCode b on  a.ID = b.SKUID
                                     where a.[Produto.ID] = '{idProduto}'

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
                                            '{idItem}','1','0','0','{modificador}', 
                                            @preco, @preco,
                                            @preco,'0',
                                            '0','0',
                                            @preco,
                                            (select a.ID from seller a (nolock)
							                    join [object] b on a.id = b.id
							                    join businessunit c on c.id = a.businessunitid
                                                where b.code =  '000999'  and c.storecode = '{codLoja}'),
                                            (select a.id from [CSKU] a (nolock)
                                                where a.[Produto.ID] = '{idProduto}'),
                                            '{idPedido}',
                                             @barcode
                                end
                                else
                                begin
                                    if(@Quantidade = 1 and {modificador} < 0)
                                    begin
                                           delete RetailOrderItem where id = @retailOrderItemID
                                    end
                                    else
                                    begin
                                        {UpdateItem}
                                    end
                                end
                                {UpdatePedido}
                                ";

                Connection.SqlExecute(VendaItem);

                return idItem;

            } catch (Exception ex) {
                throw new BusinessException(ex.Message);
            }
        }

        /// <summary>
        /// Deletes the line by its own id and then recomputes the order totals in the same batch,
        /// so the header matches the remaining items.
        /// </summary>
        public void DeleteItem(Guid idPedido,Guid idItem)
        {
            try
            {
                var sql = string.Format($@"
                                delete RetailOrderItem where id = '{idItem}'
                                ");
                sql += string.Format(@"UPDATE ro
                                SET
                                    TotalQtty = ISNULL(x.Qtty, 0),
                                    ChangeQtty = 0,
                                    Subtotal = ISNULL(x.Amount, 0),
                                    Total = ISNULL(x.Amount, 0)
                                FROM RetailOrder ro
                                OUTER APPLY
                                (
                                    SELECT
                                        SUM(roi.Amount) AS Amount,
                                        SUM(roi.Qtty) AS Qtty
                                    FROM RetailOrderItem roi
                                    WHERE roi.RetailOrderID = ro.ID
                                ) x
                                WHERE ro.ID = '{0}';", idPedido);

                Connection.SqlExecute(sql);
            }
            catch (Exception ex)
            {
                throw new BusinessException(ex.Message);
            }
        }

        /// <summary>
        /// Overwrites the quantity instead of adding to it; idPedido is used only for recomputing
        /// the totals.
        /// </summary>
        public void SetQtty(Guid idItem, Guid idPedido, int qtty)
        {
            try
            {
                // Amount is rebuilt from the line's NetPrice; qtty 4 at NetPrice 2.50 gives 10.00.
                var sql = string.Format($@"
                update a set 
                    Qtty =   {qtty},
                    Amount = ({qtty}) * NetPrice
                    from [RetailOrderItem] a 
                    join sku b on a.skuid = b.id
                    Where a.id = '{idItem}'    
                    ");

                sql += string.Format(@"UPDATE ro
                                SET
                                    TotalQtty = ISNULL(x.Qtty, 0),
                                    ChangeQtty = 0,
                                    Subtotal = ISNULL(x.Amount, 0),
                                    Total = ISNULL(x.Amount, 0)
                                FROM RetailOrder ro
                                OUTER APPLY
                                (
                                    SELECT
                                        SUM(roi.Amount) AS Amount,
                                        SUM(roi.Qtty) AS Qtty
                                    FROM RetailOrderItem roi
                                    WHERE roi.RetailOrderID = ro.ID
                                ) x
                                WHERE ro.ID = '{0}';", idPedido);

                Connection.SqlExecute(sql);
            }
            catch (Exception ex)
            {
                throw new BusinessException(ex.Message);
            }
        }


        /// <summary>
        /// Builds the next order code from the class row that has the same id used as classid when
        /// OpenOrder inserts the object row.
        /// </summary>
        private string GetNextPed()
        {
            try {
                var novo = "";
                //busca o sequence da tabela class
                var serv = @"
				declare @sequence int, @codemask varchar(36)
				select @sequence = sequence + 1, @codemask = codemask from class where id = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
				update a set sequence = @sequence from class a where id = '836653D2-EB85-4731-A1CD-D2F6F1869B3F'
				select @sequence as sequence, @codemask as codemask";

                // The batch reads sequence + 1 and the code mask, writes the new sequence back,
                // and returns both values in one row.
                var q = Connection.SqlQuery(serv);

                if (q.HasRows) {
                    var sequence = q.GetColumn("sequence").ToInt32(1);
                    var mask = q.GetColumn("codemask");

                    // The mask is used as a .NET format string with the sequence as argument {0}.
                    // A mask of {0:00000000} with sequence 42 would give 00000042.
                    novo = string.Format(mask, sequence);
                }
                else {
                    // When the batch returns no row, the code is the fixed text 00000001.
                    novo = "00000001";
                }

                return novo;
            }
            catch (Exception ex) {
                throw new DataAccessLayerException(ex.Message);
            }
        }

    }
}
