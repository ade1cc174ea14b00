/*
 * Reads cash entry types from CTipoLancamentoCaixa through the shared Manager and maps them to
 * TipoLancamentoCaixa entities. Query limits rows to TipoMovimentacao 0 or 1. GetQueryAll wraps it
 * with optional LIKE and exclusion filters, and GetAll orders that result by Nome before
 * ConvertData maps it. The movement type text is translated through a fixed E/S dictionary.
 */
namespace jalriren.nativedata
{
    using jalriren.data;
    using jalriren.data.Data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Web;

    public class TipoLancamentoCaixa : ITipoLancamentoCaixa
    {
        private Manager _manager;

        public TipoLancamentoCaixa()
        {
            this._manager = new Manager(HttpContext.Current);
        }

        public TipoLancamentoCaixa(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Returns null, not an empty list, when Manager returns no table, so GetAll callers must
        /// handle null.
        /// </summary>
        private List<jalriren.entities.TipoLancamentoCaixa> ConvertData(TableControl source)
        {
            if (source == null)
            {
                return null;
            }
            return source.DataTable.Select().ToList<DataRow>().Select<DataRow, jalriren.entities.TipoLancamentoCaixa>(delegate (DataRow item) {
                // TipoMovimentacao is the trimmed column text looked up in
                // TipoMovimentacaoConverter: E gives Entrada, S gives Saida, and any other text
                // gives the enum's default value through SingleOrDefault.
                return new jalriren.entities.TipoLancamentoCaixa { 
                    ID = item["ID"].ToGuid(), 
                    Codigo = item["Codigo"].ToString()?.TrimEnd(new char[0]), 
                    Nome = item["Nome"].ToString()?.TrimEnd(new char[0]), 
                    TipoMovimentacao = (from a in this.TipoMovimentacaoConverter
                        where a.Key == item["TipoMovimentacao"]?.ToString()?.TrimEnd(new char[0])
                        select a.Value).SingleOrDefault<jalriren.entities.IndicaTipoMovimentacao>(), 
                    Ativo = item["Ativo"].ToBoolean()
                };
            }).ToList<jalriren.entities.TipoLancamentoCaixa>();
        }

        public jalriren.entities.TipoLancamentoCaixa Get(string codigo)
        {
            // Single quotes are doubled inline here, the same escaping as the EscapeSql helpers in
            // the other classes.
            string qry = $"select * from ({this.Query}) as sub where [Codigo] = '{codigo?.Replace("'", "''")}'";
            return this.ConvertData(this._manager.SqlQuery(qry, null, 0, 0, null, 0, 0, null)).FirstOrDefault<jalriren.entities.TipoLancamentoCaixa>();
        }

        public List<jalriren.entities.TipoLancamentoCaixa> GetAll(string chaves, string codigo, string nome, jalriren.entities.IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos)
        {
            string qry = this.GetQueryAll(chaves, codigo, nome, indicaTipoMovimentacao, permitidos);
            return this.ConvertData(this._manager.SqlQuery(string.Format("select * from ({0}) as sub order by [Nome]", qry), null, 0, 0, null, 0, 0, null));
        }

        /// <summary>
        /// Each active filter appends " and ..."; Substring(5) at the end drops the first " and "
        /// so the where clause starts with a condition.
        /// </summary>
        public string GetQueryAll(string chaves, string codigo, string nome, jalriren.entities.IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos)
        {
            string whereClause = string.Empty;
            string str1 = this.Query;
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                object[] objArray1 = new object[] { chaves.ToSqlSearchKey() };
                // chaves is matched against Codigo and Nome joined together; coalesce keeps a null
                // Nome from making the whole expression null. For example, code 10 with name Troco
                // is searched as 10Troco.
                whereClause = whereClause + string.Format(" and [Codigo] + coalesce([Nome], '') like '{0}'", objArray1);
            }
            if (!string.IsNullOrWhiteSpace(codigo))
            {
                object[] objArray2 = new object[] { codigo.ToSqlSearchKey() };
                whereClause = whereClause + string.Format(" and [Codigo] like '{0}'", objArray2);
            }
            if (!string.IsNullOrWhiteSpace(nome))
            {
                object[] objArray3 = new object[] { nome.ToSqlSearchKey() };
                whereClause = whereClause + string.Format(" and [Nome] like '{0}'", objArray3);
            }
            if (indicaTipoMovimentacao.HasValue)
            {
                object[] objArray4 = new object[] { 0 };
                whereClause = whereClause + string.Format(" and [TipoMovimentacao] = '{0}'", objArray4);
            }
            // Only an explicit true excludes the codes 00, 99 and RT and every code starting with
            // F; false or null adds nothing.
            if (permitidos.HasValue && permitidos.Value)
            {
                whereClause = whereClause + " and (Codigo not in ('00', '99', 'RT') and [Codigo] not like 'F%')";
            }
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                str1 = string.Format("select * from ({0}) as a where {1}", this.Query, whereClause.Substring(5));
            }
            return str1;
        }

        /// <summary>
        /// Base query for every read; the filters in GetQueryAll apply on top of its
        /// TipoMovimentacao restriction.
        /// </summary>
        public string Query =>
            "select *\r\n\t                    from [CTipoLancamentoCaixa] a (nolock)\r\n                        where a.[TipoMovimentacao] in (0, 1) \r\n                    ";

        /// <summary>
        /// Maps the stored one-letter codes to IndicaTipoMovimentacao. A new dictionary is built on
        /// every access, so once for each row ConvertData maps.
        /// </summary>
        private Dictionary<string, jalriren.entities.IndicaTipoMovimentacao> TipoMovimentacaoConverter =>
            new Dictionary<string, jalriren.entities.IndicaTipoMovimentacao> { 
                { 
                    "E",
                    jalriren.entities.IndicaTipoMovimentacao.Entrada
                },
                { 
                    "S",
                    jalriren.entities.IndicaTipoMovimentacao.Saida
                }
            };
    }
}
