/*
 * Reads series kinds from the database and maps them to entities. The Query property joins
 * KindSerie with Object on id, taking Code and Name from Object and ModelNumber from KindSerie.
 * Get and GetAll wrap that query in an outer select, run it through the Manager, and pass the
 * table to ConvertData.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.nativedata
{
    public class EspecieSerie : IEspecieSerie
    {
        private readonly Manager _manager;

        /// <summary>
        /// The parameterless constructor builds a Manager from the current HTTP context.
        /// </summary>
        public EspecieSerie()
            : this(new Manager(System.Web.HttpContext.Current))
        {

        }
        public EspecieSerie(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside the quoted SQL literal; null comes
        /// back as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Maps each row to an entity and trims trailing spaces from every field.
        /// </summary>
        private List<entities.EspecieSerie> ConvertData(jalriren.data.Data.TableControl data)
        {
            List<entities.EspecieSerie> items = data.DataTable.Select()
                                .ToList()
                                .Select((item) =>
                                {
                                    entities.EspecieSerie model = new entities.EspecieSerie();
                                    model.Codigo = item["Code"]?.ToString()?.TrimEnd();
                                    model.Nome = item["Name"]?.ToString()?.TrimEnd();
                                    model.NumeroModeloFiscal = item["ModelNumber"]?.ToString()?.TrimEnd();

                                    // The display name joins the trimmed parts: Code "A1 " and
                                    // Name "Serie " give "A1 - Serie".
                                    model.NomeFormatado = item["Code"]?.ToString()?.TrimEnd() + " - " + item["Name"]?.ToString()?.TrimEnd();
                                    return model;
                                })
                                .ToList();



            return items;
        }

        private string Query
        {
            get
            {
                return "select a1.Code, a1.Name, a.ModelNumber from KindSerie a join Object a1 on a1.id = a.id";
            }
        }
        public entities.EspecieSerie Get(string codigo)
        {
            // The code filter goes on the outer select, so it matches the Code column of the
            // joined query.
            var query = string.Format("select * from ({0}) as sw where code = '{1}'", Query, EscapeSql(codigo));

            // FirstOrDefault yields null when no row matches.
            var item = ConvertData(_manager.SqlQuery(query))
                                     .FirstOrDefault();

            return item;
        }

        /// <summary>
        /// Returns every series kind ordered by name.
        /// </summary>
        public List<entities.EspecieSerie> GetAll()
        {
            var query = string.Format("select * from ({0}) as sub order by name", Query);

            var items = ConvertData(_manager.SqlQuery(query));

            return items;
        }
    }
}
