/*
 * Records error log rows and decides which machine and physical path may run a named service, by
 * building T-SQL text with single quotes doubled and running it through a Manager.
 * ValidaServicoLiberado either registers a service the first time it is seen or compares the
 * caller's machine and path with the stored row. IniciarForcado archives the stored 'Troca'
 * location and then replaces it with the caller's.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Data;
using System.Linq;

namespace jalriren.nativedata
{
    public class LOG : ILOG
    {
        private Manager _manager;

        public LOG()
            : this(new Manager())
        {

        }

        public LOG(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubling each quote keeps a value such as O'Neil inside its literal as O''Neil; null
        /// stays null, which concatenation renders as an empty literal.
        /// </summary>
        private static string Escape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public bool GenerateProcessLog(string MSGErro, string Trace, string Processo)
        {
            try
            {
                // SQL's + joins the three texts into one Event value.
                string Query = @"insert into Log
									(ID, CustomerID, GetOn, Event, CreatedByID)
									values
									(NEWID(), null, GETDATE(), '" + Escape(MSGErro) + "' + '" + Escape(Trace) + "' + '" + Escape(Processo) + "' , '0F2C465D-F1DA-44F5-A468-8778B8CF5C5A')";

                // Success means at least one affected row; any exception becomes false instead of
                // propagating.
                return _manager.SqlExecute(Query) > 0;
            }
            catch
            {
                return false;
            }
        }

        public void IniciarForcado(LogInicioServico log)
        {
            // The insert copies the old columns before the update in the same batch overwrites
            // them; swapping the statements would archive the new values as old. The service name
            // is always 'Troca', not log.Servico.
            string sql = @"insert into [LogTrocaCaminhoServico](	[MaquinaAntiga] ,[CaminhoFisicoAntigo] ,[ConfiguracaoAntiga] ,[ServicoAntigo] ,
																	[MaquinaNova] ,[CaminhoFisicoNovo] , [ConfiguracaoNova] ,[ServicoNovo] ,[Data])
																	select [MaquinaAntiga] ,[CaminhoFisicoAntigo] ,[ConfiguracaoAntiga] ,[ServicoAntigo],
																	'" + Escape(log.Maquina) + "','" + Escape(log.CaminhoFisico) + "','','Troca',GETDATE()" + 
				@"
																 from InstanciaServico where servico = 'Troca'

																update InstanciaServico set  [Maquina] = '" + Escape(log.Maquina) + "' ,[CaminhoFisico] = '" + Escape(log.CaminhoFisico) + "'   where servico = 'Troca'";
            
            _manager.SqlExecute(sql);
        }

        public LogResponse ValidaServicoLiberado(LogInicioServico log)
        {
            // {0} machine, {1} path, {2} configuration entries joined by ';', {3} service. An
            // unknown service is inserted and answers '1', as does a matching machine and path;
            // otherwise '0' plus the stored machine and path.
            string sql = string.Format(@"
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
				      	
				      end"
                      , Escape(log.Maquina), Escape(log.CaminhoFisico), Escape(log.Configuracao == null ? null : string.Join(";", log.Configuracao)), Escape(log.Servico));

            data.Data.TableControl tb = this._manager.SqlQuery(sql);
            // Each branch returns one row, but columns 1 and 2 exist only in the '0' case.
            if (tb.DataTable.Rows[0][0].ToString() == "1")
                return new LogResponse { ServicoLiberado = true };
            return new LogResponse { ServicoLiberado = false, Maquina = tb.DataTable.Rows[0][1].ToString(), CaminhoFisico = tb.DataTable.Rows[0][2].ToString() };
        }
    }
}
