/*
 * Reads rows of CADASTRO_CLI_FOR and maps them to entities.Terceiro. Each lookup starts from the
 * base Query, wraps it in a subselect with a filter, and sends the SQL text through the Manager.
 * ConvertData then turns every returned row into a Terceiro with a nested address, city and state.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.libvloja
{
    public class Terceiro : ITerceiro
    {
        /// <summary>
        /// Runs every query in this class. It is built from the current HTTP context by the
        /// parameterless constructor, or passed in by the other one.
        /// </summary>
        private Manager _manager;

        public Terceiro()
        {
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        public Terceiro(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, e.g. O'Brien
        /// becomes O''Brien. A null input returns null, which string.Format renders as empty text.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Reads each column by name and trims trailing spaces, except RG_IE, which is copied as
        /// is. The same UF value fills both Sigla and Nome of the state. The state code is the
        /// first two characters of COD_MUNICIPIO_IBGE, taken by SafeSubstring(0, 2). The city's
        /// state and the address's own Estado are separate but identical instances.
        /// </summary>
        private static List<entities.Terceiro> ConvertData(TableControl data)
        {
            List<entities.Terceiro> result = data.DataTable.Select().ToList().Select(item => new entities.Terceiro
            {
                Codigo = item["COD_CLIFOR"]?.ToString()?.TrimEnd()
                , CNPJ = item["CGC_CPF"]?.ToString()?.TrimEnd()
                , InscricaoEstadual = item["RG_IE"].ToString()
                , Nome = item["NOME_CLIFOR"]?.ToString()?.TrimEnd()
                , RazaoSocial = item["RAZAO_SOCIAL"]?.ToString()?.TrimEnd()
                , Endereco = new entities.Endereco
                {
                    Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd()
                    ,
                    Linha2 = item["NUMERO"]?.ToString()?.TrimEnd()
                    ,
                    Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd()
                    ,
                    Bairro = item["BAIRRO"]?.ToString()?.TrimEnd()
                    ,
                    Cidade = new entities.Cidade
                    {
                        Nome = item["CIDADE"]?.ToString()?.TrimEnd()
                        ,
                        CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd()
                        ,
                        Estado = new entities.Estado
                        {
                            Sigla = item["UF"]?.ToString()?.TrimEnd()
                            ,
                            Nome = item["UF"]?.ToString()?.TrimEnd()
                            ,
                            CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd()?.SafeSubstring(0, 2)
                        }
                    }
                    , Estado = new entities.Estado
                    {
                        Sigla = item["UF"]?.ToString()?.TrimEnd()
                        ,
                        Nome = item["UF"]?.ToString()?.TrimEnd()
                        ,
                        CodigoIBGE = item["COD_MUNICIPIO_IBGE"]?.ToString()?.TrimEnd()?.SafeSubstring(0, 2)
                    }
                    ,
                    CEP = item["CEP"]?.ToString()?.TrimEnd()
                }
            }).ToList();

            return result;
        }

        public string Query
        {
            get
            {
                return string.Format(@"SELECT * FROM CADASTRO_CLI_FOR");
            }
        }

        /// <summary>
        /// Removes dots, slashes and hyphens before comparing, so "12.345.678/0001-90" is matched
        /// as "12345678000190". Substring(5) drops the leading " and " (five characters) so the
        /// WHERE clause starts with the condition. A blank cnpj returns the unfiltered Query, so
        /// GetByCNPJ then yields the first row of the whole table.
        /// </summary>
        public string GetQueryByCNPJ(string cnpj)
        {
            string result = this.Query;

            string filter = string.Empty;

            if (!string.IsNullOrWhiteSpace(cnpj))
                filter += " and cgc_cpf = '" + EscapeSql(cnpj.Replace(".", string.Empty).Replace("/", string.Empty).Replace("-", string.Empty)) + "'";

            if (!string.IsNullOrWhiteSpace(filter))
                result = string.Format("select * from ({0}) as a where {1}", result, filter.Substring(5));

            return result;
        }

        /// <summary>
        /// The search key is matched against name, code and CNPJ joined into one string. coalesce
        /// keeps a NULL CNPJ from turning the whole expression NULL. The INDICA_FORNECEDOR = 1 and
        /// INATIVO = 0 conditions are added only when chaves is not blank; a blank key returns
        /// every row of Query.
        /// </summary>
        public string GetQueryLookup(string chaves)
        {
            string result = this.Query;

            string filter = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
                filter += " and nome_clifor + cod_clifor + coalesce(cgc_cpf, '') like '" + chaves.ToSqlSearchKey() + "'";

            if (!string.IsNullOrWhiteSpace(filter))
                result = string.Format("select * from ({0}) as a where {1} and INDICA_FORNECEDOR = 1 and INATIVO = 0", result, filter.Substring(5));

            return result;
        }

        /// <summary>
        /// Returns null when no row has that code.
        /// </summary>
        public entities.Terceiro Get(string codigo)
        {
            string qry = string.Format("select * from ({0}) as sub where cod_clifor = '{1}'", this.Query, EscapeSql(codigo));

            var result = ConvertData(_manager.SqlQuery(qry)).FirstOrDefault();

            return result;
        }

        public entities.Terceiro GetByCNPJ(string cnpj)
        {
            string qry = this.GetQueryByCNPJ(cnpj);

            var result = ConvertData(_manager.SqlQuery(qry)).FirstOrDefault();

            return result;
        }

        public List<entities.Terceiro> GetLookup(string chaves)
        {
            string qry = this.GetQueryLookup(chaves);

            var result = ConvertData(this._manager.SqlQuery(qry));

            return result;
        }

        /// <summary>
        /// Sends the same lookup SQL with "nome_clifor" as the ordering column, plus skip and take,
        /// so the Manager can return one page instead of the full list.
        /// </summary>
        public List<entities.Terceiro> GetLookup(string chaves, int skip, int take)
        {
            string qry = this.GetQueryLookup(chaves);

            var result = ConvertData(this._manager.SqlQuery(qry, "nome_clifor", skip, take));

            return result;
        }

    }
}
