/*
 * Builds SQL text over the PRODUTOS_TAMANHOS table and runs it through one Manager that is chosen
 * at construction and shared by every method. GetQueryAll adds optional LIKE filters around the
 * base Query. Count wraps that filtered query in a row count. Get reads a single GRADE row and
 * turns its 48 TAMANHO columns into positioned Tamanho entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data;
using System.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class Grade : IGrade
    {
        private Manager _manager;

        public Grade()
        {
            // HttpContext.Current is null outside an ASP.NET request, so code running outside a
            // request should use the other constructor and supply its own Manager.
            _manager = new Manager(System.Web.HttpContext.Current);
        }
        public Grade(Manager pManager)
        {
            _manager = pManager;
        }

        public string Query
        {
            get
            {
                return "SELECT * FROM PRODUTOS_TAMANHOS";
            }
        }
        public string GetQueryAll(string chave, string codigo, string nome)
        {
            string returnQuery = Query;

            string where = string.Empty;

            // The key is matched against GRADE joined with all 48 size columns. Each coalesce
            // turns a NULL size into an empty string, because adding NULL with + would make the
            // whole joined value NULL.
            if (!string.IsNullOrWhiteSpace(chave)) where +=
                string.Format(@" and GRADE 
                    + coalesce(TAMANHO_1, '') + coalesce(TAMANHO_2, '') + coalesce(TAMANHO_3, '') + coalesce(TAMANHO_4, '') + coalesce(TAMANHO_5, '') + coalesce(TAMANHO_6, '') + coalesce(TAMANHO_7, '') + coalesce(TAMANHO_8, '') + coalesce(TAMANHO_9, '') + coalesce(TAMANHO_10, '') 
                    + coalesce(TAMANHO_11, '') + coalesce(TAMANHO_12, '') + coalesce(TAMANHO_13, '') + coalesce(TAMANHO_14, '') + coalesce(TAMANHO_15, '') + coalesce(TAMANHO_16, '') + coalesce(TAMANHO_17, '') + coalesce(TAMANHO_18, '') + coalesce(TAMANHO_19, '') + coalesce(TAMANHO_20, '') 
                    + coalesce(TAMANHO_21, '') + coalesce(TAMANHO_22, '') + coalesce(TAMANHO_23, '') + coalesce(TAMANHO_24, '') + coalesce(TAMANHO_25, '') + coalesce(TAMANHO_26, '') + coalesce(TAMANHO_27, '') + coalesce(TAMANHO_28, '') + coalesce(TAMANHO_29, '') + coalesce(TAMANHO_30, '') 
                    + coalesce(TAMANHO_31, '') + coalesce(TAMANHO_32, '') + coalesce(TAMANHO_33, '') + coalesce(TAMANHO_34, '') + coalesce(TAMANHO_35, '') + coalesce(TAMANHO_36, '') + coalesce(TAMANHO_37, '') + coalesce(TAMANHO_38, '') + coalesce(TAMANHO_39, '') + coalesce(TAMANHO_40, '') 
                    + coalesce(TAMANHO_41, '') + coalesce(TAMANHO_42, '') + coalesce(TAMANHO_43, '') + coalesce(TAMANHO_44, '') + coalesce(TAMANHO_45, '') + coalesce(TAMANHO_46, '') + coalesce(TAMANHO_47, '') + coalesce(TAMANHO_48, '') 
                    like '{0}'", chave.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(codigo)) where +=
                string.Format(" and GRADE like '{0}'", codigo.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(nome)) where +=
                string.Format(" and GRADE like '{0}'", nome.ToSqlSearchKey());

            // Every filter begins with " and ", which is five characters, and Substring(5) removes
            // the first one. For example, " and GRADE like 'x'" becomes "GRADE like 'x'". With no
            // filters, the bare Query is returned.
            if (!string.IsNullOrWhiteSpace(where))
                returnQuery = string.Format("select * from ({0}) as a where {1}", Query, where.Substring(5));

            return returnQuery;
        }

        public List<Tamanho> Get(string codigo)
        {
            // Single quotes are doubled to fit the SQL literal. A null codigo leaves the literal
            // empty, so the query compares GRADE = ''.
            string returnQuery = string.Format("select * from ({0}) as sub where GRADE = '{1}'", Query, codigo?.Replace("'", "''"));

            // grade is the first matching row, or null when the result, its table or its rows are
            // null.
            var grade = null == _manager.SqlQuery(returnQuery) ? null : null == _manager.SqlQuery(returnQuery).DataTable ? null : null == _manager.SqlQuery(returnQuery).DataTable.Select() ? null : _manager.SqlQuery(returnQuery).DataTable.Select().ToList() == null ? null : _manager.SqlQuery(returnQuery).DataTable.Select().ToList().FirstOrDefault();

            var returnTamanho = new List<Tamanho>();

            if (null != grade)
            {
                // i runs from 1 to 48 and becomes Posicao, so gaps are kept. With TAMANHO_1 "P",
                // TAMANHO_2 blank and TAMANHO_3 "M", the result is P at 1 and M at 3.
                for(int i = 1; i <= 48; i++)
                {
                    // DBNull converts to an empty string, so NULL columns fail the blank check.
                    // Sizes containing '.' are also skipped.
                    var _tamanho = grade["TAMANHO_" + i.ToString()]?.ToString()?.TrimEnd();
                    if (!string.IsNullOrWhiteSpace(_tamanho) && !_tamanho.Contains('.')) returnTamanho
                            .Add(new Tamanho
                            {
                                Nome = _tamanho,
                                Posicao = i
                            });
                }
            }

            return returnTamanho;
        }
        
        public int Count(string chave, string codigo, string nome)
        {
            string returnQuery = GetQueryAll(chave, codigo, nome);

            // The filtered query becomes a derived table aliased subcount, and its count is read
            // as one value.
            int count = _manager
                .SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", returnQuery))
                .ToInt32();

            return count;
        }
    }
}
