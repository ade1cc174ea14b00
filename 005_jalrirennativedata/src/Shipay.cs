/*
 * Stores and reads Shipay digital-wallet payments in a SQL database by building each T-SQL batch
 * as text and running it through a Manager created from the current HTTP context. Add inserts a
 * Pay row with the entity's status, resolving the store, order, seller and terminal codes to IDs.
 * CloseTransection records a RetailOrderPayment row and marks the Pay row approved with status
 * '1', while CancelarShipay and CancelIgnoredOrder remove that payment row and set status '2'.
 * GetPaysPendente looks for status '0' rows, and GetShipayByTicket and ChecksShiPayPayment look
 * only at status '1' rows. Caller-supplied strings pass through Escape before being placed inside
 * quoted SQL literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.entities;

namespace jalriren.nativedata
{
    public class Shipay : IShipay
    {
        /// <summary>
        /// Runs every query and statement in this class; it is created once per instance, in the
        /// constructor.
        /// </summary>
        private readonly Manager _manager;
        public Shipay()
        {
            // HttpContext.Current is read once here, so the manager is tied to the request active
            // on the constructing thread; outside a request that property is null.
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a T-SQL '...' literal, e.g. a'b becomes
        /// a''b. Null stays null, and string.Format then writes it as nothing, giving ''.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
        
        /// <summary>
        /// Assigns a new ID, inserts one Pay row and returns the same entity with that ID set.
        /// Store, order, seller and terminal are stored as IDs found by TOP(1) lookups on their
        /// codes, so a code with no match makes that subquery yield NULL. AprovadoEm and
        /// CanceladoEm start as NULL and ChaveExterna as empty. Valor is formatted with the current
        /// culture and its commas are turned into dots, so 12,5 becomes 12.5.
        /// </summary>
        public entities.Shipay Add(entities.Shipay shipay)
        {

            try
            {
                shipay.ID = Guid.NewGuid();

                // The batch runs the insert in its own transaction. On error, the CATCH block
                // rolls back and re-raises with the original message, severity and state, so the
                // failure reaches SqlExecute and then this method's catch. The other write methods
                // use the same wrapper.
                var sql = string.Format(
                @"
		           begin try
	                    begin transaction
                           Insert into Pay (ID,PayOrder, [Filial.Empresa.ID], [PedidoVarejo.ID], Valor, [Vendador.Contato.ID], [Terminal.ID], Status, CarteiraDigital, AprovadoEm, CriadoEm,ChaveExterna, CanceladoEm)
						       Values ( 
							 '{0}',
                             '{1}',
							 (SELECT Top(1) [Empresa.ID] FROM CFilial Where CodigoLoja = '{2}'),
							 (SELECT Top(1) ID FROM CPedidoVarejo Where Codigo = '{3}'),
							 '{4}',
							 (SELECT Top(1) [Contato.ID] FROM CVendedor Where [Contato.Codigo] =  '{5}'),
							 (SELECT Top(1) ID FROM CTerminal Where Codigo = '{6}'),
							 '{7}',
							 '{8}',
							 NULL,
							 '{9}',
							 '',
							 NULL)   
                         
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", shipay.ID, Escape(shipay.OrderID), Escape(shipay.CodigoFilialOrigem), Escape(shipay.Pedido),
                                                      shipay.Valor.ToString().Replace(",","."),
                                                      Escape(shipay.Operador), Escape(shipay.Terminal),(int)shipay.Status, Escape(shipay.Wallet), DateTime.Now.ToSqlString()
                );
                _manager.SqlExecute(sql);
                
                return shipay;
            }
            catch (Exception)
            {
                // Any failure, including the re-raised SQL error, is replaced by this generic
                // message; the original exception is not attached as an inner exception.
                throw new Exception("Ocorreu erro ao tentar inserir a carteira Shipay ! ");
            }
        }

        /// <summary>
        /// Inserts one Logpay row with a new ID and the current time, storing the escaped request
        /// and response text as given. Store and order are turned into IDs by TOP(1) lookups on
        /// their codes.
        /// </summary>
        public void AddLogShipay(string request,string response, string codigofilial, string pedido,StatusLogShipay statusProcesso, string idpay)
        {
            try
            {
              

                var sql = string.Format(
                @"
		            begin try
	                    begin transaction
                             Insert into Logpay(ID,CRIADOEM,REQUEST,RESPONSE ,[Filial.Empresa.ID], [PedidoVarejo.ID],Status,[Pay.ID]) 
						    Values ('{0}','{1}','{2}','{3}',
                            (SELECT Top(1) [Empresa.ID]  FROM CFilial Where CodigoLoja = '{4}'),
                            (SELECT Top(1) ID FROM CPedidoVarejo Where Codigo = '{5}'),
                           '{6}','{7}')    
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", Guid.NewGuid(),DateTime.Now.ToSqlString(),Escape(request),Escape(response),Escape(codigofilial), Escape(pedido),(int)statusProcesso, Escape(idpay) ?? (object)Guid.Empty);
                _manager.SqlExecute(sql);
            }
            catch (Exception)
            {
                throw new Exception("Ocorreu erro ao tentar inserir Log Shipay ! ");
            }
            }
        /// <summary>
        /// Runs three statements in one transaction, and their order matters. The first subtracts
        /// this payment's Amount from RetailOrder.PaidAmount for the order in the configured store,
        /// reading the same RetailOrderPayment row that the third statement deletes. If the delete
        /// ran first, COALESCE would yield 0 and leave PaidAmount unchanged. For example,
        /// PaidAmount 100 and Amount 30 gives 70. The Pay row is updated only when both Id and
        /// PayOrder match.
        /// </summary>
        public void CancelarShipay(string idpay, string payorder, string pedido)
        {
          
            try
            {
                var sql = @"
		            begin try
	                    begin transaction 
                        
                        update a
                            set a.PaidAmount = (a.PaidAmount - COALESCE (
                            (select Amount from [RetailOrderPayment]  where PayID = '" + Escape(idpay) + @"'  and RetailOrderID =   (select ID from CPedidoVarejo (nolock) where Codigo = '" + Escape(pedido) + @"' ))
                            ,0))
                            from [RetailOrder] a
	                        join [CPedidoVarejo] b (nolock) on a.[ID] = b.[ID]
                            where b.Codigo = '" + Escape(pedido) + @"' 
                            and b.[Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'  
                            Update Pay Set CanceladoEm = '" + DateTime.Now.ToSqlString() + @"', STATUS  = '2' where Id = '" + Escape(idpay) + @"' AND PayOrder =  '" + Escape(payorder) + @"' ;      
                            delete from [RetailOrderPayment] where [PayID] = '" + Escape(idpay) + @"' and RetailOrderID =   (select ID from CPedidoVarejo where Codigo = '" + Escape(pedido) + @"')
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
        /// Records an approved payment as one RetailOrderPayment row of type '11' for the Pay ID,
        /// with Amount taken from Valor, installment '1' and DueDate set to today as yyyyMMdd. It
        /// then sets Pay status '1' and AprovadoEm. Sequence is the count of the order's items in
        /// this store, padded to two digits: 3 items gives '00003', and RIGHT(...,2) keeps '03'.
        /// </summary>
        public void CloseTransection(entities.Shipay shipay)
        {

            try
            {
                var sql = string.Format(
                @"
		            begin try
	                    begin transaction
                            insert into RetailOrderPayment 
	                        (PayID,ID,RetailOrderID,TypeCode,Amount,Installment,DueDate,Number,AgencyCode,BankCode,BankAccountCode, AuthorizationNumber,CardBrandID,Sequence, TEFID)
                            select
                           '{0}',
	                         newid(),
	                        (select ID from CPedidoVarejo (nolock) where Codigo = '{1}'), 
	                        '11',
	                        '{2}',
	                        '1',
	                        '{3:yyyyMMdd}',
	                        '',
                            '','','',
	                        '',
	                        null,
                            (select RIGHT('0000'+ cast((select COUNT(*) from  CItemPedidoVarejo    where  [PedidoVarejo.Codigo] ='{4}' and [PedidoVarejo.Filial.CodigoLoja] = '{5}') as  varchar(2)),2)),
                            null  
                            Update Pay Set AprovadoEm = '{6}', STATUS  = '1' where Id = '{7}' ;      
                        commit transaction
                    end try
                    begin catch
	                    rollback transaction
	                    declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
	                    select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
	                    raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", shipay.ID,Escape(shipay.Pedido),shipay.Valor.ToString().Replace(",","."),
                DateTime.Now,Escape(shipay.Pedido),Escape(shipay.CodigoFilialOrigem),DateTime.Now.ToSqlString(),shipay.ID
                );
                _manager.SqlExecute(sql);

                // Reached only after the batch has succeeded, because a failed SqlExecute throws
                // into the catch before this line runs.
                _manager.Pedido.UpdateTotOrder(true);
            }
            catch (Exception)
            {
                throw new Exception("Ocorreu erro ao tentar inserir  o pagamento e atualizar a carteira  Shipay ! ");
            }
        }

        /// <summary>
        /// Returns approved (status '1') Pay rows whose order has a retail sale coded as the
        /// ticket. The inner joins drop rows that lack a matching sale, seller or store, while the
        /// terminal LEFT JOIN keeps rows without a terminal. An unknown ticket gives an empty list.
        /// </summary>
        public List<entities.Shipay> GetShipayByTicket(string ticket)
        {
            var sql =  @"select 
            *,
            cf.CodigoLoja,
			cv.Codigo Pedido,
            cve.[Contato.Codigo] Operador,
			sh.CarteiraDigital Wallet,
            t.Codigo Terminal
            from Pay as sh  
			join CVendaVarejo (nolock) as cv on cv.[PedidoVarejo.ID] =  sh.[PedidoVarejo.ID] and sh.Status = '1'
            join CVendedor as cve on cve.[Contato.ID] =  SH.[Vendador.Contato.ID]
            LEFT join CTerminal as t on sh.[Terminal.ID]  = t.ID     
			join CFilial as  cf  on cf.[Empresa.ID] = sh.[Filial.Empresa.ID] and cv.Codigo  =  '" + Escape(ticket) + "' ";

            return ConvertData(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Maps each result row to an entity by column name, so any query feeding it must expose
        /// ID, PayOrder, CodigoLoja, Valor and AprovadoEm plus the aliases Pedido, Operador,
        /// Terminal and Wallet. Text values lose their trailing spaces, and AprovadoEm is kept as
        /// text in DataHoraTransacao.
        /// </summary>
        private List<entities.Shipay> ConvertData(jalriren.data.Data.TableControl data)
        {
            var result = data.DataTable.Select().ToList().Select(item => new entities.Shipay()
            {
                ID =  (item["ID"]).ToGuid(),
                OrderID = item["PayOrder"]?.ToString().TrimEnd(),
                CodigoFilialOrigem = item["CodigoLoja"]?.ToString().TrimEnd(),
                Pedido =item["Pedido"]?.ToString().TrimEnd(),
                Valor = item["Valor"].ToDecimal(),
                Operador = item["Operador"]?.ToString().TrimEnd(),
                Terminal =item["Terminal"]?.ToString().TrimEnd(),
                DataHoraTransacao = item["AprovadoEm"]?.ToString().TrimEnd(),
                Wallet = item["Wallet"]?.ToString().TrimEnd()
            }).ToList();

            return result;
        }


       /// <summary>
       /// Returns true only when the single value read back is the string "1". The query already
       /// filters on status '1', so any matching row for the order and store codes produces that
       /// value. A null or empty pedido returns false without querying.
       /// </summary>
       public bool ChecksShiPayPayment(string pedido, string filialOrigem)
        {
            if (!string.IsNullOrEmpty(pedido))
            {
                var sql = @"SELECT TOP 1  ISNULL(Pay.STATUS,'-1')
                                    FROM Pay  		 
                                     JOIN     CPedidoVarejo  as  cpv on cpv.ID =Pay.[PedidoVarejo.ID]								 
	         					     JOIN     CFilial  as  cf on cf.[Empresa.ID] = Pay.[Filial.Empresa.ID]
	         						Where   cpv.Codigo = '" + Escape(pedido) + "' and cf.CodigoLoja =  '" + Escape(filialOrigem) + @"'
                                    AND  Pay.STATUS = '1'";
                var data =_manager.SqlQueryUniq(sql);
                if (data == "1") return true;
                else
                    return false;
            }
            else
                return false;
        }

        /// <summary>
        /// Cancels by PayOrder instead of by Pay ID. It deletes the order's RetailOrderPayment row
        /// linked to the Pay with that PayOrder, then sets status '2' and CanceladoEm on every Pay
        /// row with that PayOrder. Unlike CancelarShipay, it leaves RetailOrder.PaidAmount
        /// unchanged.
        /// </summary>
        public void CancelIgnoredOrder(string orderId, string pedido)
        {

            try
            {
                var sql = @"
		            begin try
	                    begin transaction
                            delete from [RetailOrderPayment] where [PayID] = (select Id from Pay where PayOrder = '" + Escape(orderId) + @"') and RetailOrderID =   (select ID from CPedidoVarejo where Codigo = '" + Escape(pedido) + @"')
                            Update PAY Set CanceladoEm = '" + DateTime.Now.ToSqlString() + @"', STATUS  = '2' where  PayOrder =  '" + Escape(orderId) + @"'      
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
        /// Returns the first pending (status '0') Pay for the order code and store, or null when
        /// there is none. Although the joins are LEFT, the WHERE conditions on cv.Codigo and
        /// cf.[Empresa.Codigo] drop rows with no order or store match. Here the store is matched on
        /// Empresa.Codigo rather than on CodigoLoja as in the other methods.
        /// </summary>
        public entities.Shipay GetPaysPendente(string pedido, string codigofilial)
        {
            var sql = @"select 
            *,
            cf.CodigoLoja,
			cv.Codigo Pedido,
            sh.CarteiraDigital Wallet,
            cve.[Contato.Codigo] Operador,
            t.Codigo Terminal
            from Pay as sh  
			LEFT join CPedidoVarejo (nolock) as cv on sh.[PedidoVarejo.ID] =cv.[ID] 
            LEFT join CVendedor as cve on   SH.[Vendador.Contato.ID] =cve.[Contato.ID] 
            LEFT join CTerminal as t on sh.[Terminal.ID]  = t.ID 
			LEFT join CFilial as  cf  on sh.[Filial.Empresa.ID] = cf.[Empresa.ID]    WHERE sh.STATUS = '0' and    cv.Codigo  = '" + Escape(pedido) + @"'   AND cf.[Empresa.Codigo]= '"+ Escape(codigofilial) +"'"; 

            return  ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

        }
    }

   
}
