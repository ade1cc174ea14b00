/*
 * Reads the CSerieNF table through a Manager and maps each row to a SerieNF with a nested
 * EspecieSerie. Every query starts from the same base select and may be wrapped in an outer select
 * that adds filters, ordering or a count. Only the private helpers build SQL text and map rows;
 * the public methods combine them.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace jalriren.nativedata
{
    public class Serie : jalriren.data.ISerie
    {
        private readonly Manager _manager;
        /// <summary>
        /// Chains to the other constructor with a Manager built over HttpContext.Current.
        /// </summary>
        public Serie()
            : this(new Manager(HttpContext.Current))
        {
        }
        public Serie(Manager pManager)
        {
            _manager = pManager;


        }

        private List<SerieNF> ConvertData(data.Data.TableControl data)
        {
            // Reads the flat columns named "Especie.Codigo" and so on into the nested object. A
            // DBNull cell becomes an empty string, because DBNull.ToString returns "". TrimEnd
            // strips trailing padding.
            List<SerieNF> users = data.DataTable.Select().ToList().Select(item =>
                        new SerieNF
                        {
                            Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                            Nome = item["Nome"]?.ToString()?.TrimEnd(),
                            Especie = new entities.EspecieSerie
                            {
                                Codigo = item["Especie.Codigo"]?.ToString()?.TrimEnd(),
                                Nome = item["Especie.Nome"]?.ToString()?.TrimEnd(),
                                NumeroModeloFiscal = item["Especie.NumeroModeloFiscal"]?.ToString()?.TrimEnd()
                            }
                        }
            ).ToList();
            return users;
        }

        string Query { get { return @"
                    select a.* 
                        from [CSerieNF] a (nolock)
                    "; } }
        string GetQueryAll(string chaves, string codigoEspecie)
        {
            string sql = Query;
            // Each filter is added with a leading " and ". For example, chaves "A%" gives " and
            // Codigo + ... like 'A%'", and Substring(5) then removes that first five-character "
            // and ".
            string and = string.Empty;
            if (!string.IsNullOrWhiteSpace(chaves))
            { and += $" and Codigo + Nome + coalesce([Especie.NumeroModeloFiscal], '') like '{chaves.Replace("'", "''")}'"; }

            if (!string.IsNullOrWhiteSpace(codigoEspecie))
            { and += $" and [Especie.Codigo] like '{codigoEspecie.Replace("'", "''")}'"; }

            if (!string.IsNullOrWhiteSpace(and)) { sql = $"select * from ({sql}) as sw where {and.Substring(5)}"; }
            return sql;
        }


        public SerieNF Get(string codigo)
        {
            // A null codigo becomes Codigo = ''. FirstOrDefault returns null when no row matches.
            var query = "select * from (" + Query + ") as sw where Codigo = '" + codigo?.Replace("'", "''") + "'";
            var obj = ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
            return obj;
        }

        public List<SerieNF> GetAll()
        {
            string sql = "select * from (" + Query + ") as sub order by Codigo";
            var list = ConvertData(_manager.SqlQuery(sql));
            return list;
        }
        public List<SerieNF> GetAll(string chaves, string codigoEspecie)
        {
            string sql = "select * from (" + GetQueryAll(chaves, codigoEspecie) + ") as sub order by Codigo";
            var list = ConvertData(_manager.SqlQuery(sql));
            return list;
        }
        public List<SerieNF> GetAll(string chaves, string codigoEspecie, string sortExpression, int skip, int take)
        {
            string sql = GetQueryAll(chaves, codigoEspecie);
            // Ordering and paging are passed to the Manager rather than written into the SQL.
            var list = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("Codigo"), skip, take));
            return list;
        }

        public int Count(string chaves, string codigoEspecie)
        {
            var sql = $"select count(0) from ({GetQueryAll(chaves, codigoEspecie)}) as sc";
            int number = _manager.SqlQueryUniq(sql).ToInt32(0);
            return number;
        }

        public List<SerieNF> GetLookup(string chaves, string codigoEspecie)
        {
            // Same filters as GetAll, but without an order by clause.
            string sql = GetQueryAll(chaves, codigoEspecie);
            var list = ConvertData(_manager.SqlQuery(sql));
            return list;
        }

        public List<SerieNF> GetAllFiltroSerie()
        {
            return GetAll();
        }

        public List<SerieNF> GetSeriesParametro()
        {
            // Loads every series, then keeps in memory only those with these exact trimmed model
            // numbers.
            return GetAll().Where(a => a.Especie.NumeroModeloFiscal == "65" || a.Especie.NumeroModeloFiscal == "59").ToList();
        }

    }
}
