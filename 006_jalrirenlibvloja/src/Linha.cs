/*
 * Returns every distinct LINHA value of PRODUTOS as an entities.Linha, with trailing spaces
 * trimmed from the name.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.data.Data;
using jalriren.data;

namespace jalriren.libvloja
{
    public class Linha : jalriren.data.ILinha
    {

        private Manager _manager;
        public Linha():this(new Manager())
        {
            
        }
        public Linha(Manager pManager)
        {
            this._manager = pManager;
        }

        private List<entities.Linha> ConvertData(TableControl source)
        {
            // Reads the Nome alias defined in Query; a database null becomes an empty name.
            var list = source.DataTable.Select().ToList().Select(item => new entities.Linha
            {
                Nome = item["Nome"]?.ToString()?.TrimEnd()
            })
            .ToList();
            return list;
        }

        private string Query
        {
            get
            {
                return @"SELECT * FROM (
					SELECT  DISTINCT
                         [LINHA] as Nome
						FROM  PRODUTOS
					) as Linhas
	                    ";
            }
        }

        public List<entities.Linha> GetAll()
        {
            // string.Format with no arguments returns the text unchanged, which holds as long as
            // Query contains no braces.
            var query = string.Format(Query);
            var result = ConvertData(_manager.SqlQuery(query));
            return result;
        }
    }
}
