/*
 * Reads and updates store payment methods and their NFe flag. Each read runs the Query select,
 * either alone or inside an outer filter, and maps the rows through ConvertData.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace jalriren.libvloja
{
    public class FormaPGTO : IFormaPGTO
    {
        Manager _manager;
        public FormaPGTO() : this(new Manager()){}
        public FormaPGTO(Manager pManager)
        {
            _manager = pManager;
        }
        string Query
        {
            // Keeps forms whose DESATIVAR_EM is null or falls on or before today; a null NFE reads
            // as 0.
            get { return @"select forma_pgto, cod_forma_pgto,DESATIVAR_EM , isnull( NFE, 0 ) as NFE  from LOJA_FORMAS_PGTO where DESATIVAR_EM is Null or DESATIVAR_EM <= cast(getdate() as date)"; }
        }
        public List<entities.FormaPGTO> GetByStatusNFE(bool statusnfe)
        {
            var query = string.Format(@"select * from ({0}) as sub
                where nfe = {1}", Query, statusnfe ? '1' : '0');
            var result = ConvertData(_manager.SqlQuery(query));

            return result;
        }
        /// <summary>
        /// bool.Parse accepts only "True" or "False" text, in any case, so an NFE value that
        /// renders as "1" or "0" throws FormatException.
        /// </summary>
        public List<entities.FormaPGTO> ConvertData(TableControl source)
        {

            var result = source.DataTable.Select().ToList().Select(item => new entities.FormaPGTO
            {
                Codigo = item["cod_forma_pgto"]?.ToString()?.TrimEnd(),
                Nome = item["forma_pgto"]?.ToString()?.TrimEnd(),
                NFe = bool.Parse(item["NFE"]?.ToString()?.TrimEnd())
            }).ToList();

            return result;
        }
        public void UpdateStatusNFE(bool statusnfe, string codFormaPgto)
        {
            // The code is quote-escaped before being placed in the literal; the flag is written as
            // the character 1 or 0.
            var query = string.Format("update LOJA_FORMAS_PGTO set nfe = '{0}' where COD_FORMA_PGTO = '{1}'", statusnfe ? '1' : '0', codFormaPgto?.Replace("'", "''"));
            _manager.SqlExecute(query);
        }

        public List<entities.FormaPGTO> GetAll()
        {           
            var result = ConvertData(_manager.SqlQuery(Query));
            return result;
        }
    }
}
