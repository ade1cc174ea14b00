/*
 * Reads invoice series from SERIES_NF joined to CTB_ESPECIE_SERIE and maps each row to a SerieNF
 * with its species nested inside. The private GetQueryAll builds an optional filter around the
 * base Query. GetAll(chaves, codigoEspecie), the paged GetAll and Count all reuse it, so the
 * listing, the page and the total apply the same conditions. The remaining methods compose their
 * own SQL, and all of them except GetAllFiltroSerie pass through ConvertData.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class Serie : ISerie
    {
        private readonly Manager _manager;

        public Serie()
            : this(new Manager(HttpContext.Current))
        {
        }

        public Serie(Manager pManager)
        {
            _manager = pManager;
        }

        private List<SerieNF> ConvertData(TableControl data)
        {
            // Null columns map to empty strings, and any result missing one of these columns
            // throws.
            var result = data.DataTable.Select().ToList().Select(item => new SerieNF
            {
                Codigo = item["SERIE_NF"]?.ToString()?.TrimEnd(),
                Nome = item["DESCRICAO"]?.ToString()?.TrimEnd(),

                Especie = new entities.EspecieSerie
                {
                    Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                    Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                    NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                }
            }).ToList();

            return result;
        }

        private string Query
        {
            get
            {
                return @"SELECT A.*, B.DESC_ESPECIE_SERIE, B.NUMERO_MODELO_FISCAL FROM SERIES_NF A JOIN CTB_ESPECIE_SERIE B ON A.ESPECIE_SERIE = B.ESPECIE_SERIE";
            }
        }

        private string GetQueryAll(string chaves, string codigoEspecie)
        {
            // Each condition is appended with a leading " and ". Substring(5) removes the first
            // one before the WHERE. For example, chaves "A%" and especie "55" become "SERIE_NF +
            // ... like 'A%' and ESPECIE_SERIE = '55'". chaves is used as the LIKE pattern exactly
            // as given, so wildcards must come from the caller. With both arguments blank, the
            // base Query is returned unwrapped.
            var query = Query;
            var w = string.Empty;
            if (!string.IsNullOrWhiteSpace(chaves))
                w += string.Format(
                    " and SERIE_NF + coalesce(DESCRICAO, '') + coalesce(NUMERO_MODELO_FISCAL, '') like '{0}'", chaves.Replace("'", "''"));
            if (!string.IsNullOrWhiteSpace(codigoEspecie))
                w += string.Format(" and ESPECIE_SERIE = '{0}'", codigoEspecie.Replace("'", "''"));

            if (!string.IsNullOrWhiteSpace(w))
                query = string.Format("select * from ({0}) as sw where {1}", query, w.Substring(5));

            return query;
        }

        public SerieNF Get(string codigo)
        {
            var query = string.Format("select * from ({0}) as sw where SERIE_NF = '{1}'", Query, codigo?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query)).FirstOrDefault();
        }

        public List<SerieNF> GetSeriesParametro()
        {
            // Returns only species with fiscal model 65 or 59. DESCRICAO is replaced by "SERIE_NF
            // - DESCRICAO", so Nome receives the combined text, and the rows are sorted by series
            // in descending order.
            var str = @"select SERIE_NF, (SERIE_NF + ' - ' + DESCRICAO) as DESCRICAO, ces.ESPECIE_SERIE, DESC_ESPECIE_SERIE, NUMERO_MODELO_FISCAL from SERIES_NF snf 
		                    inner join CTB_ESPECIE_SERIE ces on
			                    snf.ESPECIE_SERIE = ces.ESPECIE_SERIE
	                    where ces.NUMERO_MODELO_FISCAL in ('65', '59') order by SERIE_NF desc";

            return ConvertData(_manager.SqlQuery(str));
        }

        public List<SerieNF> GetAll()
        {
            // Keeps series with no DATA_FIM, or whose DATA_FIM, converted to a date, compares
            // greater than or equal to getDate().
            var query = string.Format("select * from ({0}) as sub WHERE CONVERT(DATE,DATA_FIM)  >= getDate() OR " +
                                      " DATA_FIM IS NULL order by SERIE_NF ", Query);
            return ConvertData(_manager.SqlQuery(query));
        }

        public List<SerieNF> GetAllFiltroSerie()
        {
            // Reads species only. Each returned SerieNF has just Especie filled in, with Codigo
            // and Nome left unset.
            var query = string.Format("select * from CTB_ESPECIE_SERIE order by DESC_ESPECIE_SERIE", Query);

            var tc = _manager.SqlQuery(query);
            var result =
                tc.DataTable.Select()
                    .ToList()
                    .Select(item => new SerieNF
                    {
                        Especie = new entities.EspecieSerie
                        {
                            Codigo = item["ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                            Nome = item["DESC_ESPECIE_SERIE"]?.ToString()?.TrimEnd(),
                            NumeroModeloFiscal = item["NUMERO_MODELO_FISCAL"]?.ToString()?.TrimEnd()
                        }
                    })
                    .ToList();

            return result;
        }

        public List<SerieNF> GetAll(string chaves, string codigoEspecie)
        {
            var query = string.Format("select * from ({0}) as sub order by SERIE_NF", GetQueryAll(chaves, codigoEspecie));
            return ConvertData(_manager.SqlQuery(query));
        }

        public List<SerieNF> GetAll(string chaves, string codigoEspecie, string sortExpression, int skip, int take)
        {
            var query = GetQueryAll(chaves, codigoEspecie);
            // Filtering comes from GetQueryAll. Sorting and paging are delegated to the Manager,
            // with "SERIE_NF" given to ToDefault as the fallback sort.
            return ConvertData(_manager.SqlQuery(query, @sortExpression.ToDefault("SERIE_NF"), skip, take));
        }

        public int Count(string chaves, string codigoEspecie)
        {
            // Counts the rows of the same filtered query used by the listing methods, so the total
            // matches their paging.
            var query = string.Format("select count(0) from ({0}) as sc", GetQueryAll(chaves, codigoEspecie));
            var retorno = _manager.SqlQueryUniq(query).ToInt32();

            return retorno;
        }

        public List<SerieNF> GetLookup(string chaves, string codigoEspecie)
        {
            // Unlike GetQueryAll, the species condition is always applied here, and chaves is
            // turned into a pattern through ToSqlSearchKey.
            var query = string.Format("select * from ({0}) as sw where SERIE_NF + coalesce(DESCRICAO, '') + coalesce(NUMERO_MODELO_FISCAL, '') like '{1}' and ESPECIE_SERIE = '{2}' order by SERIE_NF", 
                Query, chaves.ToSqlSearchKey(), codigoEspecie?.Replace("'", "''"));
            return ConvertData(_manager.SqlQuery(query));
        }
    }
}
