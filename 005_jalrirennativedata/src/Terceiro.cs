/*
 * Reads business partners by wrapping a fixed select over Businesspartner, Object and Address in
 * outer selects with filters. Each result row becomes a Terceiro entity with a nested Endereco,
 * Cidade and Estado. Every lookup builds its SQL text from the Query property, sends it through
 * the shared Manager and passes the returned table to ConvertData. Single-item lookups keep only
 * the first mapped row. Code and CNPJ filters are embedded as quoted literals after their single
 * quotes are doubled.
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

    public class Terceiro : ITerceiro
    {
        /// <summary>
        /// Database access helper that every query in this class goes through; it is set once by a
        /// constructor.
        /// </summary>
        private Manager _manager;

        /// <summary>
        /// Builds its own Manager from HttpContext.Current; the other constructor lets a caller
        /// supply one instead.
        /// </summary>
        public Terceiro()
        {
            this._manager = new Manager(HttpContext.Current);
        }

        public Terceiro(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
        /// becomes O''Neil; null stays null.
        /// </summary>
        private static string EscapeSql(string value) => value?.Replace("'", "''");

        /// <summary>
        /// Reads each DataRow by the aliases defined in Query, so renaming an alias there breaks
        /// this mapping, because the DataRow indexer throws on an unknown column. TrimEnd with an
        /// empty array strips trailing whitespace.
        /// </summary>
        private static List<jalriren.entities.Terceiro> ConvertData(TableControl data)
        {
            return data.DataTable.Select().ToList()
                .Select<DataRow, jalriren.entities.Terceiro>(delegate (DataRow item) {
                    return new jalriren.entities.Terceiro { 
                        Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd(new char[0]), 
                        CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd(new char[0]), 
                        InscricaoEstadual = item["RG_IE"].ToString(), 
                        Nome = item["NOME_CLIFOR"]?.ToString()?.TrimEnd(new char[0]), 
                        RazaoSocial = item["RAZAO_SOCIAL"]?.ToString()?.TrimEnd(new char[0]), 
                        Endereco = new jalriren.entities.Endereco { 
                            Linha1 = item["Linha1"]?.ToString()?.TrimEnd(new char[0]), 
                            Bairro = item["Bairro"]?.ToString()?.TrimEnd(new char[0]), 
                            Cidade = new jalriren.entities.Cidade { 
                                Nome = item["Cidade"]?.ToString()?.TrimEnd(new char[0]), 
                                CodigoIBGE = item["CodigoIBGECidade"]?.ToString()?.TrimEnd(new char[0]) 
                            }, 
                            CEP = item["CEP"]?.ToString()?.TrimEnd(new char[0]), 
                            Estado = new jalriren.entities.Estado { 
                                Sigla = item["Sigla"]?.ToString()?.TrimEnd(new char[0]), 
                                CodigoIBGE = item["CodigoIBGEEstado"]?.ToString()?.TrimEnd(new char[0]) 
                            } 
                        } 
                    };
                })
                .ToList<jalriren.entities.Terceiro>();
        }

        /// <summary>
        /// cod_clifor is the alias of Object.code in Query. The method returns the first matching
        /// row, or null when none match.
        /// </summary>
        public jalriren.entities.Terceiro Get(string codigo)
        {
            string qry = string.Format("select * from ({0}) as sub where cod_clifor = '{1}'", this.Query, EscapeSql(codigo));
            return ConvertData(this._manager.SqlQuery(qry)).FirstOrDefault<jalriren.entities.Terceiro>();
        }

        public jalriren.entities.Terceiro GetByCNPJ(string cnpj)
        {
            string qry = this.GetQueryByCNPJ(cnpj);
            return ConvertData(this._manager.SqlQuery(qry)).FirstOrDefault<jalriren.entities.Terceiro>();
        }

        /// <summary>
        /// Removes dots, slashes and dashes before comparing, so 12.345/0001-9 is matched as
        /// 1234500019. A blank cnpj adds no filter and returns the unfiltered Query.
        /// </summary>
        public string GetQueryByCNPJ(string cnpj)
        {
            string whereClause = string.Empty;
            string str2 = this.Query;
            if (!string.IsNullOrWhiteSpace(cnpj))
            {
                whereClause = whereClause + string.Format(" and cgc_cpf = '{0}'", EscapeSql(cnpj.Replace(".", string.Empty).Replace("/", string.Empty).Replace("-", string.Empty)));
            }
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                // Substring(5) drops the leading " and " (five characters), so the first condition
                // follows where directly.
                str2 = string.Format("select * from ({0}) as a where {1}", str2, whereClause.Substring(5));
            }
            return str2;
        }

        /// <summary>
        /// Same shape as GetQueryByCNPJ, but it matches RAZAO_SOCIAL with LIKE against the result
        /// of ToSqlSearchKey; a blank chaves returns the base Query.
        /// </summary>
        public string GetQueryLookup(string chaves)
        {
            string whereClause = string.Empty;
            string str2 = this.Query;
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                whereClause = whereClause + string.Format(" and RAZAO_SOCIAL like '{0}'", chaves.ToSqlSearchKey());
            }
            if (!string.IsNullOrWhiteSpace(whereClause))
            {
                str2 = string.Format("select * from ({0}) as a where {1}", str2, whereClause.Substring(5));
            }
            return str2;
        }

        public List<jalriren.entities.Terceiro> GetLookup(string chaves)
        {
            string qry = this.GetQueryLookup(chaves);
            return ConvertData(this._manager.SqlQuery(qry));
        }

        /// <summary>
        /// Paged variant: nome_clifor goes to Manager as the sort column together with skip and
        /// take, so paging and ordering happen there.
        /// </summary>
        public List<jalriren.entities.Terceiro> GetLookup(string chaves, int skip, int take)
        {
            string qry = this.GetQueryLookup(chaves);
            return ConvertData(this._manager.SqlQuery(qry, "nome_clifor", skip, take, null, 0, 0, null));
        }

        /// <summary>
        /// The aliases here are the column names that ConvertData reads and the outer filters
        /// reference. The left join on ShipToID keeps partners without a shipping address; their
        /// address columns come back null.
        /// </summary>
        public string Query =>
            "select \r\n                                                a1.code as COD_CLIFOR,\r\n\t                                            a.FederalIdentity as CGC_CPF,\r\n\t                                            a.RegionalIdentity as RG_IE,\r\n\t                                            a1.Name as NOME_CLIFOR,\r\n\t                                            a.FullName as RAZAO_SOCIAL,\r\n\t\t                                        Line1 as Linha1,\r\n\t\t                                        Region as Bairro,\r\n\t\t                                        City as Cidade,\r\n\t\t                                        State as Sigla,\r\n\t\t                                       \tPostalCode as CEP, \r\n\t\t                                        CityFederalCode as CodigoIBGECidade,\r\n\t\t                                        StateFederalCode as CodigoIBGEEstado\r\n                                            from Businesspartner a\r\n                                            join Object a1 on a1.ID = a.ID\r\n                                            left join Address ad on a.ShipToID = ad.ID";

    }
}
