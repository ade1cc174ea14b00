/*
 * Each request becomes one T-SQL batch run through the shared Manager. The three GenerateRomaneio
 * overloads find the id of an outgoing movement, an incoming movement or a retail sale. They match
 * it by code and by the store code taken from Manager.Config, then pass that id to the matching
 * stored procedure. CancelRomaneio zeroes the quantities and totals of a StockIO record, its items
 * and its SKU rows, then runs an adjustment procedure.
 */
using jalriren.data;
using jalriren.entities;
using System;

namespace jalriren.nativedata
{
    public class Romaneio
    {
        private readonly Manager _manager;

        public Romaneio()
            : this(new Manager())
        {
            
        }

        public Romaneio(Manager pManager)
        {
            _manager = pManager;
        }

        private static string Escape(object value)
        {
            // Doubles every apostrophe so the text can sit inside a single-quoted T-SQL literal,
            // e.g. O'Neil becomes O''Neil; a null value is returned as null.
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        public void GenerateRomaneio(entities.Saida saida)
        {
            // Because of top 1, an arbitrary row wins when several match. When none match, @id
            // stays null and the procedure is executed with null.
            this._manager.SqlExecute(
                @"
                declare @id uniqueidentifier

                set @id = (
                    select top 1 id 
                        from CSaida (nolock) 
                        where Codigo = '" + Escape(saida.Codigo) + @"' 
                            and [Emitente.CodigoLoja] = '" + Escape(this._manager.Config.CodLoja) + @"'
                    )

                exec dbo.GenerateRomaneioSaidaPOS @id

                ");
        }

        public void GenerateRomaneio(entities.Entrada entrada)
        {
            this._manager.SqlExecute(
                @"
                declare @id uniqueidentifier

                set @id = (
                    select top 1 id 
                        from CEntrada (nolock) 
                        where Codigo = '" + Escape(entrada.Codigo) + @"' 
                            and [Destinatario.CodigoLoja] = '" + Escape(this._manager.Config.CodLoja) + @"'
                    )

                exec dbo.GenerateRomaneioEntradaPOS @id

                ");
        }

        public void GenerateRomaneio(entities.Pedido pedido)
        {
            // Unlike the other overloads this subquery has no top 1, so more than one matching
            // sale makes SQL Server fail the batch. The code value comes from the Pedido object's
            // ToString.
            this._manager.SqlExecute(
                string.Format(@"
                declare @id uniqueidentifier

                set @id = (
                    select ID 
                        from CVendaVarejo (nolock)
                        where [PedidoVarejo.Codigo] = '{0}'
                            and [Filial.CodigoLoja] = '{1}'
                    )

                exec dbo.GenerateRomaneioVendaVarejo @id

                ", Escape(pedido), Escape(this._manager.Config.CodLoja)));
        }

        /// <summary>
        /// Each of the three updates reaches its table through inner joins from StockIO to
        /// StockIOItem to StockIOSKU. Only rows connected through all three tables are changed, so
        /// a StockIO with no items or no SKUs keeps its values, but the adjustment procedure still
        /// runs for that ID.
        /// </summary>
        public void CancelRomaneio(Guid ID)
        {
            string sql1 =
                string.Format(@"
                        UPDATE A 
	                        SET A.[Date] = GETDATE(), A.TotalQtty = 0, A.Total = 0
                        FROM StockIO A
	                        INNER JOIN StockIOItem B on A.ID = B.StockIOID
	                        INNER JOIN StockIOSKU  C on B.ID = C.StockIOItemID
                        WHERE A.ID = '{0}'", ID);

            string sql2 =
                string.Format(@"
                        UPDATE B
	                        SET B.Qtty = 0, B.Total = 0
                        FROM StockIO A
	                        INNER JOIN StockIOItem B on A.ID = B.StockIOID
	                        INNER JOIN StockIOSKU  C on B.ID = C.StockIOItemID
                        WHERE A.ID = '{0}'", ID);

            string sql3 =
                string.Format(@"
                        UPDATE C 
	                        SET C.Qtty = 0
                        FROM StockIO A
	                        INNER JOIN StockIOItem B on A.ID = B.StockIOID
	                        INNER JOIN StockIOSKU  C on B.ID = C.StockIOItemID
                        WHERE A.ID = '{0}'", ID);

            string sqlAditional =
                string.Format(@"exec dbo.AdjustEstoqueRomaneio '{0}'", ID);

            // The updates run as separate batches, SKU rows first, then items, then the header,
            // with the stored procedure last.
            this._manager.SqlExecute(sql3);
            this._manager.SqlExecute(sql2);
            this._manager.SqlExecute(sql1);

            this._manager.SqlExecute(sqlAditional);
        }
    }
}
