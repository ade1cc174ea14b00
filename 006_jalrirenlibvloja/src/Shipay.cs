/*
 * Records wallet payments for store orders in SHIPAY and links them to order payments in
 * loja_pedido_pgto. Add creates a SHIPAY row with a fresh Guid. CloseTransection inserts the
 * payment line and sets STATUS 1 with the approval time. CancelarShipay and CancelIgnoredOrder
 * delete the payment line and set STATUS 2. GetPaysPendente looks for STATUS 0 rows, and
 * ChecksShiPayPayment looks for STATUS 1. Each write runs in a T-SQL transaction that rolls back
 * and re-raises, and the C# catch replaces the error with a fixed message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class Shipay:IShipay
    {
        private readonly Manager _manager;

        public Shipay()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public entities.Shipay Add(entities.Shipay shipay)
        {
            try
            {
                 // Overwrites any incoming ID, so the returned object carries the key that
                 // CloseTransection and CancelarShipay need later.
                 shipay.ID = Guid.NewGuid();
                // Valor has its commas turned into dots, so 12,50 under a comma culture is written
                // as 12.50. DATA_CRIACAO is the local time formatted by ToSqlString.
                var insert = string.Format(@"
		            begin try
	                    begin transaction
                             Insert into SHIPAY  (ID,Codigo_filial_origem,Pedido,Valor ,Operador, TERMINAL, WALLET,
		                    DATA_CRIACAO, ORDERID,STATUS) 
						    Values ('{0}','{1}','{2}','{3}',
                           '{4}','{5}','{6}','{7}','{8}','{9}')   
                         
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", shipay.ID,Escape(shipay.CodigoFilialOrigem),Escape(shipay.Pedido), shipay.Valor.ToString().Replace(",","."), Escape(shipay.Operador), Escape(shipay.Terminal),Escape(shipay.Wallet),DateTime.Now.ToSqlString(),Escape(shipay.OrderID),(int)shipay.Status);

                _manager.SqlExecute(insert);
                return shipay;
            }
            catch (Exception )
            {

                // Callers see only this message, because the caught exception is not attached to
                // it.
                throw new Exception("Ocorreu erro ao tentar inserir a carteira Shipay ! ");
            }
        }

        /// <summary>
        /// Writes one log row with a new id and the current time. When idShipay is null, Escape
        /// returns null and Guid.Empty is stored as SHIPAYID.
        /// </summary>
        public void AddLogShipay(string request,string response,string codigofilial,string pedido,StatusLogShipay statusProcesso,string idShipay )
        {
            try
            {

                var insert = string.Format(@"
		            begin try
	                    begin transaction
                             Insert into LogShipay(ID,DATA,REQUEST,RESPONSE ,CODIGO_FILIAL_ORIGEM, PEDIDO,STATUSLOG,SHIPAYID) 
						    Values ('{0}','{1}','{2}','{3}',
                           '{4}','{5}','{6}','{7}')   
                         
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ",Guid.NewGuid(),DateTime.Now.ToSqlString(), Escape(request) , Escape(response) , Escape(codigofilial),Escape(pedido),(int)statusProcesso,Escape(idShipay) ?? (object)Guid.Empty);

                _manager.SqlExecute(insert);

            }
            catch (Exception)
            {

                throw new Exception("Ocorreu erro ao tentar inserir Log Shipay ! ");
            }
        }

        /// <summary>
        /// Deletes the payment line matching order, SHIPAY id and order id, then stamps the
        /// cancellation time and STATUS 2 on the matching SHIPAY row. Both statements commit or
        /// roll back together.
        /// </summary>
        public void CancelarShipay(string idShipay,string idOrderShipay,string idPedido)
        {
            try
            {

                var sql = $@"
		            begin try
	                    begin transaction
                            Delete from loja_pedido_pgto Where Pedido = '{Escape(idPedido)}'  AND IDSHIPAY = '{Escape(idShipay)}' AND IDORDER = '{Escape(idOrderShipay)}' 
                            Update SHIPAY Set DATA_HORA_CANCELAMENTO = '{DateTime.Now.ToSqlString()}', STATUS  = '2' where Id = '{Escape(idShipay)}' AND ORDERID =  '{Escape(idOrderShipay)}' ;      
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ";

                _manager.SqlExecute(sql);

            }
            catch (Exception)
            {

                throw new Exception("Ocorreu erro ao tentar inserir  o pagamento e atualizar a carteira  Shipay ! ");
            }
        }

        /// <summary>
        /// Inserts a loja_pedido_pgto row with tipo_pgto Q and currency R$. In the same
        /// transaction, it marks the SHIPAY row with STATUS 1 and the approval time.
        /// </summary>
        public void CloseTransection(entities.Shipay shipay)
        {
            try
            {
                // Parcela is the count of existing payments for this order and branch plus one,
                // left-padded to two digits, so 2 existing rows give 03. Vencimento is today's
                // date formatted yyyyMMdd, and valor_moeda repeats Valor.
                var insert = string.Format(@"
		            begin try
	                    begin transaction
                            Insert into loja_pedido_pgto  (IdShipay,IdOrder,Wallet,Pedido, Codigo_filial_origem, Parcela, tipo_pgto, Valor, Vencimento,
		                          Moeda, Cotacao, valor_moeda) 
						    Values ('{0}','{1}','{2}','{3}','{4}',
                             (select RIGHT('0000'+ cast(((select COUNT(*) from  loja_pedido_pgto (nolock) where  Pedido ='{5}' and CODIGO_FILIAL_ORIGEM = '{6}') + 1) as  varchar(2)),2)),
                            'Q','{7}','{8:yyyyMMdd}','R$','0','{9}') 
                             Update SHIPAY Set DATA_HORA_APROVACAO = '{10}', STATUS  = '1' where Id = '{11}' ;      
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", shipay.ID,Escape(shipay.OrderID),Escape(shipay.Wallet),Escape(shipay.Pedido),Escape(shipay.CodigoFilialOrigem) ,Escape(shipay.Pedido), Escape(shipay.CodigoFilialOrigem),shipay.Valor.ToString().Replace(",","."), DateTime.Now, shipay.Valor.ToString().Replace(",","."), DateTime.Now.ToSqlString(),shipay.ID);

                _manager.SqlExecute(insert);
            }
            catch (Exception)
            {

                throw new Exception("Ocorreu erro ao tentar inserir  o pagamento e atualizar a carteira  Shipay ! ");
            }
        }

        /// <summary>
        /// Reads columns by the aliases used in GetShipayByTicket and GetPaysPendente, such as
        /// CodigoFilialOrigem and DataHoraTransacao. Renaming an alias breaks this mapping.
        /// </summary>
        private List<entities.Shipay> ConvertData(TableControl data)
        {
            var list = data.DataTable.Select().ToList().Select(item => new entities.Shipay
            {
                ID = item["ID"].ToGuid(),
                OrderID = item["OrderID"]?.ToString().TrimEnd(),
                CodigoFilialOrigem = item["CodigoFilialOrigem"]?.ToString().TrimEnd(),
                Pedido = item["Pedido"]?.ToString().TrimEnd(),
                Valor = item["Valor"].ToDecimal(),
                Operador = item["Operador"]?.ToString().TrimEnd(),
                Terminal = item["Terminal"]?.ToString().TrimEnd(),
                DataHoraTransacao = item["DataHoraTransacao"]?.ToString().TrimEnd(),
                Wallet = item["Wallet"]?.ToString().TrimEnd()
                
            }).ToList();
            return list;
        }

        /// <summary>
        /// Returns every SHIPAY row, in any status, whose PEDIDO belongs to the sale with this
        /// ticket, read with nolock.
        /// </summary>
        public List<entities.Shipay> GetShipayByTicket(string ticket)
        {
            string query = $@"select 
            sh.CODIGO_FILIAL_ORIGEM as CodigoFilialOrigem,
            sh.DATA_CRIACAO,
            sh.DATA_HORA_APROVACAO as DataHoraTransacao,
            sh.ID,
            sh.VALOR,
            sh.Wallet,
            sh.TERMINAL,
            sh.OPERADOR,
            sh.ORDERID,
            sh.PEDIDO,
            sh.STATUS,
            sh.DATA_HORA_CANCELAMENTO
            from  LOJA_PEDIDO_VENDA (nolock) as lpv  join SHIPAY (nolock) as sh
            on sh.PEDIDO = lpv.PEDIDO   where lpv.TICKET =  '{Escape(ticket)}'";

            return ConvertData(_manager.SqlQuery(query));
        }

        /// <summary>
        /// Returns true only when SqlQueryUniq yields "1", which needs a STATUS 1 row for this
        /// order and branch. An empty order returns false before any query runs.
        /// </summary>
        public Boolean ChecksShiPayPayment(string pedido, string filialOrigem)
        {
            if (string.IsNullOrEmpty(pedido)) return false;

             string query = $@"SELECT TOP 1  ISNULL(STATUS,'-1')
                                    FROM SHIPAY  	 
                                    WHERE  PEDIDO = '{Escape(pedido)}' and CODIGO_FILIAL_ORIGEM =  '{Escape(filialOrigem)}'
                                    AND  STATUS = '1'";

            var status = _manager.SqlQueryUniq(query);

            return status == "1";
        }

        /// <summary>
        /// Unlike CancelarShipay, this matches by order id alone. It cancels every SHIPAY row with
        /// that ORDERID, whatever its id or branch.
        /// </summary>
        public void CancelIgnoredOrder(string idOrderShipay, string pedido)
        {
			try
            {

                var sql = $@"
		            begin try
	                    begin transaction
                            Delete from loja_pedido_pgto Where Pedido = '{Escape(pedido)}'  AND IDORDER = '{Escape(idOrderShipay)}' 
                            Update SHIPAY Set DATA_HORA_CANCELAMENTO = '{DateTime.Now.ToSqlString()}', STATUS  = '2' where  ORDERID =  '{Escape(idOrderShipay)}'      
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ";

                _manager.SqlExecute(sql);
             }
            catch (Exception)
            {

                throw new Exception("Ocorreu erro ao tentar inserir  o pagamento e atualizar a carteira  Shipay ! ");
            }
		}

        /// <summary>
        /// Returns one STATUS 0 row for this order and branch, or null when there is none. With
        /// several rows the choice is not fixed, because the query has no ORDER BY.
        /// </summary>
        public entities.Shipay GetPaysPendente(string pedido,string codigofilial)
        {
            string query = $@"select 
             sh.CODIGO_FILIAL_ORIGEM as CodigoFilialOrigem,
            sh.DATA_CRIACAO,
            sh.DATA_HORA_APROVACAO as DataHoraTransacao,
            sh.ID,
            sh.VALOR,
            sh.Wallet,
            sh.TERMINAL,
            sh.OPERADOR,
            sh.ORDERID,
            sh.PEDIDO,
            sh.STATUS,
            sh.DATA_HORA_CANCELAMENTO
            from SHIPAY  (nolock) as sh WHERE    sh.PEDIDO  = '{Escape(pedido)}' AND sh.STATUS = '0' AND sh.CODIGO_FILIAL_ORIGEM = '{Escape(codigofilial)}'";

            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();

        }

        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }

    }
}
