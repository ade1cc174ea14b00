/*
 * Looks up size positions held in CPosicao: all sizes of one grid, a single size by its code, or a
 * count of rows matching optional search filters. Every query wraps Query in a subselect so that
 * its bracketed column names can be filtered on. Get and GetByCodigo map each row to a Tamanho
 * holding the name and the numeric position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using jalriren.data;
using jalriren.entities;
using jalriren.data.Data;
using System.Web;

namespace jalriren.nativedata
{
    public class Grade : IGrade
    {
        private Manager _manager;
        public Grade()
        {
            _manager = new Manager(HttpContext.Current);
        }
        public Grade(Manager pManager)
        {
            _manager = pManager;
        }

        public string Query
        {
            get
            {
                var consulta = @"
                    select *
					    from [CPosicao] a (nolock)
						";
                return consulta;
            }
        }

        public string GetQueryAll(string chave, string codigo, string nome)
        {
            var result = Query;
            // Each filter appends a clause starting with " and ", and Substring(5) drops those
            // five leading characters. With only codigo set, the result is select * from (...) as
            // a where [Grade.Codigo] like '...'. With no filter, the bare Query is returned.
            var where = string.Empty;
            if (!String.IsNullOrWhiteSpace(chave)) where += @" and [Grade.Codigo] + [Grade.Nome] + [Nome] like '" + chave.ToSqlSearchKey()+"'";
            if (!String.IsNullOrWhiteSpace(codigo)) where += @" and [Grade.Codigo] like '" + codigo.ToSqlSearchKey() + "'";
            if (!String.IsNullOrWhiteSpace(nome)) where += @" and [Grade.Nome] like '" + nome.ToSqlSearchKey() + "'";
            if (!String.IsNullOrWhiteSpace(where)) result = @"select * from (" + result + ") as a where " + where.Substring(5);
            return result;
        }

        public List<Tamanho> Get(string codigo)
        {
            // Converting Codigo to int sorts positions numerically, so 10 follows 9 rather than 1;
            // a non-numeric code makes the conversion fail in SQL Server.
            var consulta = @"select * from (" + Query + ") as sub where [Grade.Codigo] = '" + codigo?.Replace("'", "''") + "' order by convert(int, [Codigo])";
            TableControl dt = _manager.SqlQuery(consulta);
            List<Tamanho> resultado = dt.DataTable.Select().ToList()
                .Select(item => new Tamanho
                {
                    Nome = item["Nome"].ToString(),
                    Posicao = item["Codigo"].ToInt32(0),
                }).ToList();

            return resultado;
        }

        public Tamanho GetByCodigo(string codigo)
        {
            var consulta = @"select * from (" + Query + ") as sub where [Codigo] = '" + codigo?.Replace("'", "''") + "' ";
            TableControl dt = _manager.SqlQuery(consulta);
            return dt.DataTable.Select().ToList().Select(item => new Tamanho
            {
                Nome = item["Nome"].ToString(),
                Posicao = item["Codigo"].ToInt32(0),
            }).ToList().FirstOrDefault();
        }

        public int Count(string chave, string codigo, string nome)
        {
            string q = GetQueryAll(chave, codigo,nome);
            int resultado = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", q)).ToInt32(0);
            return resultado;
        }
    }
}
