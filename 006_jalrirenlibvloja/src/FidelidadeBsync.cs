/*
 * Reads a named value from FLASH_PARAMETER and adds clients to LogEnvioFidelidade as unsent rows.
 */
using System;
using System.Linq;
using System.Web;
using jalriren.data.Data;

namespace jalriren.libvloja
{
    public class FidelidadeBsync
    {
        private readonly Manager _manager;
        public FidelidadeBsync()
        {
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Returns whatever SqlQueryUniq yields for this parameter name.
        /// </summary>
        public string GetParameter(string parameter)
        {
            string query = $@"select value from FLASH_PARAMETER where parameter = '{Escape(parameter)}'";
            return _manager.SqlQueryUniq(query);
                
        }


        public void insertFilaBsync(string codigo)
        {
            
        
            // Selecting from CLIENTES_VAREJO means an unknown code inserts nothing. Each call with
            // a known code adds a new row with Enviado 0 and the server time, even when one
            // already exists.
            string query = $@"    insert into LogEnvioFidelidade(Enviado, Data, CodigoCliente)
                            select 
                            0 ,
                            GETDATE(),
                            CODIGO_CLIENTE
                            from CLIENTES_VAREJO where CODIGO_CLIENTE = '{Escape(codigo)}'";

            _manager.SqlExecute(query);
        }

        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }


    }


}
