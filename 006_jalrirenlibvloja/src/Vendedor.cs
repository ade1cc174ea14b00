/*
 * Reads and updates salespeople in LOJA_VENDEDORES, joined to LOJAS_VAREJO for the branch name.
 * The base Query keeps rows of the configured store that are not deactivated and computes
 * PermiteConfigurarSistema. The list, lookup, page and count methods wrap that query in subselects
 * with filters, ordering or count(0). Passwords are checked and written only inside SQL Server,
 * through PWDCOMPARE and PWDENCRYPT.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.libvloja
{
    public class Vendedor : IVendedor
    {
        //Atriburo
        private Manager _manager;

        //Construtor
        public Vendedor()
        {
            // Manager built from the current HTTP context, so a request must be active.
            _manager = new Manager(System.Web.HttpContext.Current);
        }

        public Vendedor(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes so a value like O'Neil is sent as O''Neil. Null is returned as
        /// null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Rewrites a comma-separated ORDER BY list with every name bracket-quoted and any trailing
        /// ASC or DESC kept outside the brackets. Example: "a.nome_vendedor desc, vendedor_apelido"
        /// becomes "[a].[nome_vendedor] DESC, [vendedor_apelido]".
        /// </summary>
        private static string QuoteSortExpression(string sortExpression)
        {
            var termos = sortExpression.Split(',').Select(termo =>
            {
                var partes = termo.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                string direcao = string.Empty;
                // A single word is never taken as a direction because Count must exceed 1, so a
                // column literally named desc is still quoted as a column.
                if (partes.Count > 1 && (partes.Last().Equals("ASC", StringComparison.OrdinalIgnoreCase) || partes.Last().Equals("DESC", StringComparison.OrdinalIgnoreCase)))
                {
                    direcao = " " + partes.Last().ToUpperInvariant();
                    partes.RemoveAt(partes.Count - 1);
                }
                string coluna = string.Join(" ", partes);
                // Existing outer brackets are stripped first so "[vendedor]" is not wrapped twice.
                // Any remaining ']' is doubled, so it cannot close the quoted identifier early.
                return string.Join(".", coluna.Split('.').Select(p => "[" + p.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]")) + direcao;
            });
            return string.Join(", ", termos);
        }

        //Metodo de ConvertData
        public static List<entities.Vendedor> ConvertData(TableControl source)
        {
            // Expects the columns produced by both Query and QueryDemaisFiliais, including FILIAL
            // and the computed PermiteConfigurarSistema. Nome is taken from VENDEDOR_APELIDO with
            // NOME_VENDEDOR given to ToDefault, while NomeCompleto is always NOME_VENDEDOR.
            // IndicaGerente comes from ACESSO_GERENCIAL and IndicaEspecial from GERENTE.
            List<entities.Vendedor> result = source.DataTable.Select().ToList().Select(item => new entities.Vendedor
           {
               Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd()
               , Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd().ToDefault(item["NOME_VENDEDOR"]?.ToString()?.TrimEnd())
               , NomeCompleto = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
               , AtivadoEm = item["DATA_ATIVACAO"].ToDateTimeNullable()
               , DesativadoEm = item["DATA_DESATIVACAO"].ToDateTimeNullable()
               , IndicaGerente = item["ACESSO_GERENCIAL"].ToBoolean()
               , IndicaOperador = item["OPERA_CAIXA"].ToBoolean()
               , IndicaEspecial = item["GERENTE"].ToBoolean()
               , Email = item["EMAIL"].ToString()
               , ConfiguraSistema = item["ConfiguraSistema"].ToBoolean()
               , PermiteConfigurarSistema = item["PermiteConfigurarSistema"].ToBoolean()
               , Filial = new entities.Filial
               {
                   Codigo = item["CODIGO_FILIAL"]?.ToString()?.TrimEnd()
                   , Nome = item["FILIAL"]?.ToString()?.TrimEnd()
               },

           }).ToList();

            return result;
        }

        public string Query
        {
            get
            {
                // PermiteConfigurarSistema is 1 for a seller flagged ConfiguraSistema, or for
                // everyone while no active seller of the store is flagged. Example: with nobody
                // flagged, every row gets 1; once one seller is flagged, only that seller gets 1.
                // Active means DATA_DESATIVACAO is NULL or not yet past.
                return string.Format(@"SELECT A.*, B.FILIAL,
                          PermiteConfigurarSistema = 
                                (
                                    case when A.ConfiguraSistema = 1 or 
                                              not exists
                                                (
                                                    select null from LOJA_VENDEDORES where ConfiguraSistema = 1
                                                      AND CODIGO_FILIAL = '{0}' and (DATA_DESATIVACAO is null or DATA_DESATIVACAO >= getdate())
                                                ) 
                                    then 1 else 0 end
                               )
                        from LOJA_VENDEDORES A (nolock)
                            join LOJAS_VAREJO B  (nolock) on A.CODIGO_FILIAL = B.CODIGO_FILIAL
                        where A.CODIGO_FILIAL = '{0}' and (DATA_DESATIVACAO is null or DATA_DESATIVACAO >= getdate())", _manager.Config.CodLoja);

            }
        }

        public string QueryDemaisFiliais
        {
            get
            {
                // Active sellers of every other store, with PermiteConfigurarSistema fixed at 1.
                return string.Format(@"SELECT A.*, PermiteConfigurarSistema  = 1, B.FILIAL
                        from LOJA_VENDEDORES A
                            join LOJAS_VAREJO B on A.CODIGO_FILIAL = B.CODIGO_FILIAL
                        where A.CODIGO_FILIAL <> '{0}' and (DATA_DESATIVACAO is null or DATA_DESATIVACAO >= getdate())", _manager.Config.CodLoja);

            }
        }

        /// <summary>
        /// Both filters are ANDed. Substring(5) removes the first " and " so the WHERE clause
        /// starts with a condition. When both arguments are blank, the plain Query is returned.
        /// </summary>
        public string GetQueryAll(string chaves, string codigo)
        {
            string result = this.Query;

            string filter = string.Empty;

            if (!string.IsNullOrWhiteSpace(chaves))
                filter += " and vendedor + coalesce(nome_vendedor, '') + coalesce(vendedor_apelido, '') like '" + chaves.ToSqlSearchKey() + "'";

            if (!string.IsNullOrWhiteSpace(codigo))
                filter += " and vendedor = '" + EscapeSql(codigo) + "'";

            if (!string.IsNullOrWhiteSpace(filter))
                result = string.Format("select * from ({0}) as a where {1}", result, filter.Substring(5));

            return result;
        }

        public List<entities.Vendedor> GetDemaisFiliais()
        {
            string qry = this.QueryDemaisFiliais;

            qry += " order by A.NOME_VENDEDOR";

            return ConvertData(_manager.SqlQuery(qry));
        }

        /// <summary>
        /// One value is tried as code, nickname, full name or email. If several rows match, the
        /// first row read is returned; with no match the result is null.
        /// </summary>
        public entities.Vendedor Get(string codigo)
        {
            string qry = string.Format("select * from ({0}) as sub where (vendedor = '{1}' or vendedor_apelido = '{1}' or nome_vendedor = '{1}' or email = '{1}')",
                this.Query, EscapeSql(codigo));

            var result = ConvertData(_manager.SqlQuery(qry)).FirstOrDefault();

            return result;
        }

        public entities.Vendedor Get()
        {
            // Replaces the instance's Manager, including one given to the constructor, for this
            // and all later calls on this object.
            _manager = new Manager(System.Web.HttpContext.Current);

            string qry = string.Format("select * from ({0}) as sub where (vendedor = '{1}' or vendedor_apelido = '{1}' or nome_vendedor = '{1}' or email = '{1}')",
                this.Query, EscapeSql(System.Web.HttpContext.Current.User.Identity.Name));
            var result = ConvertData(_manager.SqlQuery(qry)).FirstOrDefault();

            return result;
        }

        /// <summary>
        /// The optional vendedor filter is applied on top of the chaves and codigo filters. Results
        /// are ordered by nickname, then full name.
        /// </summary>
        public List<entities.Vendedor> GetAll(string chaves, string codigo, string vendedor)
        {
            string qry = this.GetQueryAll(chaves, codigo);

            qry = string.Format("select * from ({0}) as sub ", qry);

            if (!string.IsNullOrWhiteSpace(vendedor))
                qry = string.Format("{0} WHERE vendedor = '{1}'", qry, EscapeSql(vendedor));

            qry += " order by vendedor_apelido, nome_vendedor";

            var result = ConvertData(this._manager.SqlQuery(qry));

            return result;
        }

        public List<entities.Vendedor> GetAll(string chaves, string codigo, string sortExpression, int skip, int take)
        {
            string qry = this.GetQueryAll(chaves, codigo);

            // The sort defaults to nickname then full name. It is then bracket-quoted before being
            // handed to the Manager with skip and take.
            var result = ConvertData(this._manager.SqlQuery(qry, QuoteSortExpression(sortExpression.ToDefault("vendedor_apelido, nome_vendedor")), skip, take));

            return result;
        }

        /// <summary>
        /// Uses the same filters as GetAll, so the count matches the total behind the paged
        /// results.
        /// </summary>
        public int Count(string chaves, string codigo)
        {
            string qry = this.GetQueryAll(chaves, codigo);

            var result = this._manager.SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", qry)).ToInt32();

            return result;
        }

        /// <summary>
        /// PWDCOMPARE returns 1 when the password matches the stored hash. The row must belong to
        /// the configured store and be active today. A NULL DATA_DESATIVACAO is coalesced to today,
        /// so it passes the &gt;= test.
        /// </summary>
        public bool AuthenticateVendedor(string codigoVendedor, string chaveAcesso)
        {
            string qry = string.Format(@"SELECT pwdcompare('{0}', senha) 
                        FROM LOJA_VENDEDORES 
                        WHERE CODIGO_FILIAL = '{1}' 
                            and VENDEDOR = '{2}' 
                            and DATA_ATIVACAO <= '{3}' 
                            and coalesce(DATA_DESATIVACAO, '{3}') >= '{3}'",
                            EscapeSql(chaveAcesso),
                            _manager.Config.CodLoja,
                            EscapeSql(codigoVendedor),
                            DateTime.Today.ToSqlString());

            return this._manager.SqlQueryUniq(qry).ToBoolean();
        }

        public bool SaveCredentialsVendedor(entities.Vendedor vendedor)
        {
            string qry = string.Format("update LOJA_VENDEDORES set SENHA = PWDENCRYPT('{0}') WHERE VENDEDOR = '{1}'", EscapeSql(vendedor.Acesso.Senha), EscapeSql(vendedor.Codigo));

            // The old password is verified only when SenhaAntiga is not null; a null SenhaAntiga
            // sets the new password without a check. On a mismatch, false is returned before the
            // UPDATE runs.
            if (vendedor.Acesso.SenhaAntiga != null)
             if (!validateSenha(vendedor))
                 return false;

            _manager.SqlExecute(qry);

            return true;
        }

        /// <summary>
        /// Sets the password of the seller whose VENDEDOR is recorded under that HASH in
        /// CONTROLE_LEMBRAR_SENHA. It returns true whether or not any row was updated.
        /// </summary>
        public bool SaveCredentialsVendedor(string senha, string hash)
        {
            string qry = string.Format("update LOJA_VENDEDORES set SENHA = PWDENCRYPT('{0}') WHERE VENDEDOR = (SELECT VENDEDOR FROM CONTROLE_LEMBRAR_SENHA WHERE HASH = '{1}')", EscapeSql(senha), EscapeSql(hash));

            _manager.SqlExecute(qry);

            return true;
        }

        /// <summary>
        /// Checks the old password by seller code alone, across all stores.
        /// </summary>
        private bool validateSenha(entities.Vendedor vendedor)
        {
            string qry = string.Format(@"SELECT pwdcompare('{0}', senha) 
                        FROM LOJA_VENDEDORES  where VENDEDOR = '{1}'"
                , EscapeSql(vendedor.Acesso.SenhaAntiga)
                , EscapeSql(vendedor.Codigo));

            return this._manager.SqlQueryUniq(qry).ToBoolean();
        }

        public void SaveVendedor(entities.Vendedor vendedor)
        {

            string qry = string.Format("UPDATE LOJA_VENDEDORES set EMAIL ='{0}' WHERE VENDEDOR = '{1}'", EscapeSql(vendedor.Email), EscapeSql(vendedor.Codigo));

            _manager.SqlExecute(qry);
        }

        public void UpdateConfiguraSistema(string codigo)
        {
            // Flips the flag, treating NULL as 0, so a NULL or 0 becomes 1 and a 1 becomes 0.
            // Flagging a seller changes PermiteConfigurarSistema for the whole store in Query.
            string query = string.Format(@"update LOJA_VENDEDORES set ConfiguraSistema = (case when isnull(ConfiguraSistema, 0 ) = 0 then 1 else 0 end)
	                    where VENDEDOR = '{0}'", EscapeSql(codigo));

            this._manager.SqlExecute(query);
        }

        public void SaveVendedorVolante(entities.Vendedor vendedor)
        {

            // Moves the seller into the configured store, so from then on they appear in Query and
            // no longer in QueryDemaisFiliais.
            string qry = string.Format("UPDATE LOJA_VENDEDORES set CODIGO_FILIAL ='{0}' WHERE VENDEDOR = '{1}'", _manager.Config.CodLoja, EscapeSql(vendedor.Codigo));

            _manager.SqlExecute(qry);
        }

        public bool ValidateEmail (string email)
        {
            // Counts matches in every store, so true means the email is already used by at least
            // one seller anywhere.
            var nUsuario = _manager.SqlQueryUniq(string.Format("select COUNT(*) from LOJA_VENDEDORES where EMAIL ='{0}'", EscapeSql(email))).ToInt32();
            return (nUsuario > 0 ?  true : false);
        }
    }
}
