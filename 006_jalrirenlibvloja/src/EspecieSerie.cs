/*
 * Reads fiscal document species from CTB_ESPECIE_SERIE through the injected Manager and turns each
 * row into an entities.EspecieSerie. Get and GetAll wrap the base Query in an outer select that
 * filters or sorts it, then pass the result table through ConvertData.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class EspecieSerie : IEspecieSerie
    {
        private readonly Manager _manager;

        public EspecieSerie()
            : this(new Manager(HttpContext.Current))
        {
        }

        public EspecieSerie(Manager pManager)
        {
            _manager = pManager;
        }

        private List<entities.EspecieSerie> ConvertData(TableControl data)
        {
            // DataRow returns DBNull for null columns, so those fields become empty strings rather
            // than null, and a missing column throws. NomeFormatado joins code and description,
            // for example "55" and "Nota" give "55 - Nota".
            var result = data.DataTable.Select().ToList().Select(item => new entities.EspecieSerie
            {
                Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                NomeFormatado = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd() + " - " + item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
            }).ToList();

            return result;
        }

        private string Query
        {
            get
            {
                return @"SELECT * FROM CTB_ESPECIE_SERIE";
            }
        }

        public entities.EspecieSerie Get(string codigo)
        {
            // Single quotes are doubled so codigo stays inside the SQL literal. A null codigo is
            // formatted as an empty string, and FirstOrDefault yields null when no row matches.
            var query = string.Format("select * from ({0}) as sw where ESPECIE_SERIE = '{1}'", Query, codigo?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        public List<entities.EspecieSerie> GetAll()
        {
            var query = string.Format("select * from ({0}) as sub order by DESC_ESPECIE_SERIE", Query);
            return ConvertData(_manager.SqlQuery(query));
        }
    }
}
