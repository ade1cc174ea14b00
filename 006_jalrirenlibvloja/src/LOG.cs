/*
 * Writes service error rows and keeps a registry, InstanciaServico, of the machine and physical
 * path each service instance runs from. ValidaServicoLiberado runs a batch per service, or per
 * service and configuration. The batch registers the instance when none exists and returns '1'. It
 * also returns '1' when the same machine and path are registered, and otherwise returns '0' with
 * the registered machine and path. IniciarForcado takes an instance over: it copies the current
 * registration into LogTrocaCaminhoServico next to the new values, then overwrites Maquina and
 * CaminhoFisico. Both methods work per configuration when log.Configuracao has entries, and per
 * service otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;

namespace jalriren.libvloja
{
    public class LOG : jalriren.data.ILOG
    {
        private Manager _manager;

        public LOG()
            : this(new Manager())
        {

        }
        public LOG(Manager pManager)
        {
            this._manager = pManager;
        }

        private static string Escapar(string valor)
        {
            return valor?.Replace("'", "''");
        }

        /// <summary>
        /// Inserts one row stamped with the server's GETDATE(). It returns true when at least one
        /// row was affected. Any exception, including one from building the text, is caught and
        /// turned into false, so logging errors do not reach the caller.
        /// </summary>
        public bool GenerateProcessLog(string MSGErro, string Trace, string Processo)
        {
            try
            {
                string query = "insert into  ServiceLogError(Data, Erro, Trace, Processo) values\r\n                (GETDATE(), '" + Escapar(MSGErro) + "', '" + Escapar(Trace) + "', '" + Escapar(Processo) + "')";
                return _manager.SqlExecute(query) > 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// For each configuration it sends one batch. The history insert runs before the update, so
        /// it still reads the old Maquina and CaminhoFisico. Configuration values have single
        /// quotes removed rather than doubled.
        /// </summary>
        public void IniciarForcado(LogInicioServico log)
        {
            if (log.Configuracao.Count > 0)
            {
                foreach (var item in log.Configuracao)
                {
                    var query = string.Format(@"insert into [LogTrocaCaminhoServico](	[MaquinaAntiga] ,[CaminhoFisicoAntigo] ,[ConfiguracaoAntiga] ,[ServicoAntigo] ,
									[MaquinaNova] ,[CaminhoFisicoNovo] , [ConfiguracaoNova] ,[ServicoNovo] ,[Data])
									select [Maquina] ,[CaminhoFisico] ,[Configuracao] ,[Servico],
									'{0}','{1}','{2}','{3}',GETDATE()
									 from InstanciaServico where servico = '{4}' and Configuracao = '{5}'

			                        update InstanciaServico set  [Maquina] = '{6}' ,[CaminhoFisico] = '{7}'   where servico = '{8}' and configuracao = '{9}'", Escapar(log.Maquina), Escapar(log.CaminhoFisico), item.Replace("'", ""), Escapar(log.Servico), Escapar(log.Servico), item.Replace("'", ""), Escapar(log.Maquina), Escapar(log.CaminhoFisico), Escapar(log.Servico), item.Replace("'", ""));
                    _manager.SqlExecute(query);
                }
            }
            else
            {
                // The no-configuration branch acts on every row of the service. It records an
                // empty ConfiguracaoNova and the literal 'Troca' as ServicoNovo.
                var query = string.Format(@"insert into [LogTrocaCaminhoServico](	[MaquinaAntiga] ,[CaminhoFisicoAntigo] ,[ConfiguracaoAntiga] ,[ServicoAntigo] ,
									[MaquinaNova] ,[CaminhoFisicoNovo] , [ConfiguracaoNova] ,[ServicoNovo] ,[Data])
									select [Maquina] ,[CaminhoFisico] ,[Configuracao] ,[Servico],
									'{0}','{1}','{2}','Troca',GETDATE()
									 from InstanciaServico where servico = '{3}'

			                        update InstanciaServico set  [Maquina] = '{4}' ,[CaminhoFisico] = '{5}'   where servico = '{6}'", Escapar(log.Maquina), Escapar(log.CaminhoFisico), "", Escapar(log.Servico), Escapar(log.Maquina), Escapar(log.CaminhoFisico), Escapar(log.Servico));
                _manager.SqlExecute(query);
            }
        }
        /// <summary>
        /// Checking has a side effect: an unregistered instance is inserted by the batch itself.
        /// Each batch's first row is read at index 0.
        /// </summary>
        public LogResponse ValidaServicoLiberado(LogInicioServico log)
        {
            if (log.Configuracao.Any())
            {
                var itensConflito = new List<LogResponseItem>();
                foreach (var item in log.Configuracao)
                {
                    var query = QueryValidaServico(log, item);
                    var dataResponse = _manager.SqlQuery(query);

                    // Column 0 is '1' or '0'. Columns 1 and 2, the registered machine and path,
                    // are present only in the '0' row.
                    if (dataResponse.DataTable.Rows[0][0].ToString() != "1")
                    {
                        itensConflito.Add(new LogResponseItem { ServicoLiberado = false, Maquina = dataResponse.DataTable.Rows[0][1].ToString(), CaminhoFisico = dataResponse.DataTable.Rows[0][2].ToString(), Configuracao = item });
                    }
                }
                // The service counts as free only when no configuration produced a conflict.
                return new LogResponse { ItensConflito = itensConflito, ServicoLiberado = !itensConflito.Any() };
            }
            else
            {
                var query = QueryValidaServico(log);
                var dataResponse = _manager.SqlQuery(query);
                if (dataResponse.DataTable.Rows[0][0].ToString() == "1") return new LogResponse { ServicoLiberado = true };
                else return new LogResponse { ServicoLiberado = false, Maquina = dataResponse.DataTable.Rows[0][1].ToString(), CaminhoFisico = dataResponse.DataTable.Rows[0][2].ToString() };
            }
        }

        /// <summary>
        /// Per-service batch. It loads the registered row for the service. If there is none, it
        /// inserts the current machine, path and configuration and selects '1'. If the machine and
        /// path both match, it selects '1'. Otherwise it selects '0' with the stored machine and
        /// path.
        /// </summary>
        private static string QueryValidaServico(LogInicioServico log)
        {
            return string.Format(@"
                      declare  @id int, @Maquina varchar(256), @caminhoFisico varchar(256), @configuracao varchar(512),   @servico varchar(128)
                      select @servico = servico, @id = id, @Maquina = Maquina, @caminhoFisico = caminhoFisico, @configuracao = configuracao  from [InstanciaServico] where servico = '{3}'
					  if(isnull(@servico, '') = '')
					  begin
					  	insert into [InstanciaServico] (maquina,caminhofisico,configuracao, servico) values
					  		('{0}','{1}','{2}', '{3}')
					  		select '1'
					  end
				      else
				      begin 
				      		if(@maquina = '{0}' and @caminhoFisico = '{1}' )
				      		begin
				      			select '1'
				      		end
				      		else
				      		    select '0', maquina,caminhofisico from [InstanciaServico] where id = @id
				      		
				      end", Escapar(log.Maquina), Escapar(log.CaminhoFisico), log.Configuracao, Escapar(log.Servico));
        }

        /// <summary>
        /// Same batch as the per-service version, but it matches and inserts on both service and
        /// configuration, so each configuration of one service has its own registration.
        /// </summary>
        private static string QueryValidaServico(LogInicioServico log, string configuracao)
        {
            return string.Format(@"
                      declare  @id int, @Maquina varchar(256), @caminhoFisico varchar(256), @configuracao varchar(512),   @servico varchar(128)
                      select @servico = servico, @id = id, @Maquina = Maquina, @caminhoFisico = caminhoFisico, @configuracao = configuracao  from [InstanciaServico] where servico = '{3}' and configuracao = '{2}'
					  if(isnull(@servico, '') = '')
					  begin
					  	insert into [InstanciaServico] (maquina,caminhofisico,configuracao, servico) values
					  		('{0}','{1}','{2}', '{3}')
					  		select '1'
					  end
				      else
				      begin 
				      		if(@maquina = '{0}' and @caminhoFisico = '{1}' )
				      		begin
				      			select '1'
				      		end
				      		else
				      		    select '0', maquina,caminhofisico from [InstanciaServico] where id = @id
				      		
				      end", Escapar(log.Maquina), Escapar(log.CaminhoFisico), Escapar(configuracao), Escapar(log.Servico));
        }
    }
}
