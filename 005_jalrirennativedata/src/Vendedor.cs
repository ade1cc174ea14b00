/*
 * Handles sellers through a Manager, which runs SQL strings and supplies the store code and the
 * logged-in user id. Query selects active sellers of the configured store from CContato. The
 * search, list, count and lookup methods wrap it in outer selects, and ConvertData maps the rows
 * to entities. Authentication and password changes work on the Seller table. Most text arguments
 * pass through EscapeSql before they are placed in quoted literals.
 */
using System.Web;
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public class Vendedor : IVendedor
    {
        private Manager _manager;

        /// <summary>
        /// Builds its Manager from the current HttpContext, so it needs a web request in progress.
        /// </summary>
        public Vendedor()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public Vendedor(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal; null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// The three flags IndicaGerente, ConfiguraSistema and PermiteConfigurarSistema all come
        /// from the same column, Vendedor.PossuiAcessoGerencial.
        /// </summary>
        public static System.Collections.Generic.List<jalriren.entities.Vendedor> ConvertData(TableControl source)
        {
            List<jalriren.entities.Vendedor> lista = source.DataTable.Select().ToList().Select(item => new jalriren.entities.Vendedor()
            {
                ID = item["ID"].ToGuid(),
                Codigo = item["Codigo"]?.ToString()?.TrimEnd(),
                Nome = item["Nome"]?.ToString()?.TrimEnd(),
                NomeCompleto = item["NomeCompleto"]?.ToString()?.TrimEnd(),
                AtivadoEm = null,
                DesativadoEm = null,
                IndicaGerente = item["Vendedor.PossuiAcessoGerencial"].ToBoolean(),
                ConfiguraSistema = item["Vendedor.PossuiAcessoGerencial"].ToBoolean(),
                Filial = new jalriren.entities.Filial()
                {
                    ID = item["Vendedor.Filial.Empresa.ID"].ToGuid(),
                    Codigo = item["Vendedor.Filial.CodigoLoja"]?.ToString()?.TrimEnd(),
                    Nome = item["Vendedor.Filial.Empresa.Nome"]?.ToString()?.TrimEnd()
                },
                IndicaOperador = item["Vendedor.IndicaCaixa"].ToBoolean(),
                Email = item["Email"].ToString(),
                PermiteConfigurarSistema = item["Vendedor.PossuiAcessoGerencial"].ToBoolean()
            }).ToList();

            return lista;
        }

        /// <summary>
        /// The store code comes from the Manager config each time the property is read.
        /// </summary>
        public string Query
        {
            get
            {
                return @"select *
                        from [CContato] a (nolock)
                        where a.[IndicaVendedor] = 1  and a.[Vendedor.Ativo] = 1
                            and a.[Vendedor.Filial.CodigoLoja] = '" + _manager.Config.CodLoja + @"'
                        ";
            }
        }

        /// <summary>
        /// Same filter as Query, but with no active check and with the store condition negated, so
        /// it selects sellers of every other store.
        /// </summary>
        [Obsolete]
        public string QueryDemaisFiliais
        {
            get
            {
                return @"select *
                        from [CContato] a (nolock)
                        where a.[IndicaVendedor] = 1 
                            and a.[Vendedor.Filial.CodigoLoja] != '" + _manager.Config.CodLoja + @"'
                        ";
            }
        }

        /// <summary>
        /// Each filter is built with a leading " and ". Substring(5) removes those five characters
        /// from the first one: for codigo 12 the text " and [Codigo] = '12'" becomes "[Codigo] =
        /// '12'". Without any filter, Query is returned unchanged.
        /// </summary>
        public string GetQueryAll(string chaves, string codigo)
        {
            var sql = Query;
            string where = string.Empty;

            // The search key is matched against code, name and full name joined together, with
            // null names treated as empty.
            if (!string.IsNullOrWhiteSpace(chaves))
                where += string.Format(" and [Codigo] + coalesce([Nome], '') + coalesce([NomeCompleto], '') like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(codigo))
                where += string.Format(" and [Codigo] = '{0}'", EscapeSql(codigo));

            if (!string.IsNullOrWhiteSpace(where))
                sql = string.Format("select * from ({0}) as a where {1}", sql, where.Substring(5));

            return sql;
        }

        public List<jalriren.entities.Vendedor> GetDemaisFiliais()
        {
            var sql = Query;

            return ConvertData(_manager.SqlQuery(sql));
        }

        /// <summary>
        /// Matches the value against code, name, full name or email, and returns the first seller
        /// found or null.
        /// </summary>
        public jalriren.entities.Vendedor Get(string codigo)
        {
            string queryCodigo = @"select * from ({0}) as sub where (([Codigo] = '{1}' or [Nome] = '{1}' or [NomeCompleto] = '{1}' or [Email] = '{1}'))";
            var sql = string.Format(queryCodigo, Query, EscapeSql(codigo));

            var vendedor = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return vendedor;
        }

        /// <summary>
        /// Orders the result by Nome and then NomeCompleto.
        /// </summary>
        public List<jalriren.entities.Vendedor> GetAll(string chaves, string codigo, string vendedor)
        {
            var sql = GetQueryAll(chaves, codigo);
            sql = string.Format("select * from ({0}) as sub order by [Nome], [NomeCompleto]", sql);
            var lista = ConvertData(_manager.SqlQuery(sql));

            return lista;
        }

        /// <summary>
        /// Passes the sort expression through ToDefault with "Nome, NomeCompleto" as the fallback,
        /// together with skip and take, to the Manager's paged query.
        /// </summary>
        public List<jalriren.entities.Vendedor> GetAll(string chaves, string codigo, string sortExpression, int skip, int take)
        {
            var sql = GetQueryAll(chaves, codigo);
            var lista = ConvertData(_manager.SqlQuery(sql, sortExpression.ToDefault("Nome, NomeCompleto"), skip, take));

            return lista;
        }

        /// <summary>
        /// Counts over the same filtered query that GetAll uses, so the count and the pages stay
        /// consistent.
        /// </summary>
        public int Count(string chaves, string codigo)
        {
            var sql = GetQueryAll(chaves, codigo);
            var valor = _manager.SqlQueryUniq(string.Format("select count(0) from ({0}) subcount", sql)).ToInt32(0);

            return valor;
        }

        /// <summary>
        /// Checks the access key against the seller's stored Password for the configured store,
        /// looking only at active sellers.
        /// </summary>
        public bool AuthenticateVendedor(string codigoVendedor, string chaveAcesso)
        {
            bool pass = false;

            string sql = @"SELECT 
                        Password
                    from Seller a
                        join Object a1 on a1.ID = a.ID
                        join BusinessUnit b on b.ID = a.BusinessUnitID
                        join Object b1 on b1.ID = b.ID
                    where b1.Code = '{0}'
                        and a1.code = '{1}'
                        and a.Active = 1";

            string strPassword;
            string strPasswordCompare;

            sql = string.Format(sql, _manager.Config.CodLoja, EscapeSql(codigoVendedor));

            strPassword = _manager.SqlQueryUniq(sql);
            // The first check compares the stored value with the SHA1 text of the key.
            strPasswordCompare = chaveAcesso.ToSHA1();

            pass = (strPassword == strPasswordCompare);

            // When that fails, the server's pwdcompare checks the key against the stored hash, the
            // form written by pwdencrypt in SaveCredentialsVendedor.
            if (!pass)
            {
                sql = @"SELECT 
                            pwdcompare('{0}', Password) 
                        from Seller a
                            join Object a1 on a1.ID = a.ID
                            join BusinessUnit b on b.ID = a.BusinessUnitID
                            join Object b1 on b1.ID = b.ID
                        where b1.Code = '{1}'
                            and a1.code = '{2}'
                            and a.Active = 1";

                sql = string.Format(sql, EscapeSql(chaveAcesso), _manager.Config.CodLoja, EscapeSql(codigoVendedor));

                pass = _manager.SqlQueryUniq(sql).ToBoolean();
            }

            return pass;
        }

        /// <summary>
        /// Hashes the new password with the server's pwdencrypt and always returns true.
        /// </summary>
        public bool SaveCredentialsVendedor(jalriren.entities.Vendedor vendedor)
        {
            string sql = @"update a set 
                    Password = pwdencrypt('" + EscapeSql(vendedor.Acesso.Senha) + @"') 
                    from [Seller] a 
                        join [Object] b on a.[ID] = b.[ID] 
                    where b.[Code] = '" + EscapeSql(vendedor.Codigo) + @"'
                    ";


            _manager.SqlExecute(sql);

            return true;
        }

        /// <summary>
        /// Moves the seller to the businessunit given by vendedor.Filial.ID.
        /// </summary>
        public void SaveVendedorVolante(jalriren.entities.Vendedor vendedor)
        {
            string sql = String.Format(@"update a set 
                    BusinessUnitID ='{0}' 
                    from [Seller] a
                        join [Object] b on a.[ID] = b.[ID]
                    where b.[Code] = '{1}'
                    ",
                vendedor.Filial.ID,
                EscapeSql(vendedor.Codigo));

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// The hash is the id of a CControleLembrancaSenha row, and that row's Vendedor.ID selects
        /// the seller whose password changes.
        /// </summary>
        public bool SaveCredentialsVendedor(string senha, string hash)
        {
            string sql = @"update [Seller] set 
                    [Password] = pwdencrypt('" + EscapeSql(senha) + @"') 
                    where [ID] = (select [Vendedor.ID] from [CControleLembrancaSenha] (nolock) where [ID] = '" + EscapeSql(hash) + @"')
                    ";

            _manager.SqlExecute(sql);

            return true;
        }

        /// <summary>
        /// The email is written to the [user] row that shares its object code with the seller.
        /// </summary>
        public void SaveVendedor(jalriren.entities.Vendedor vendedor)
        {
            var sql = string.Format(@"update a set email = '{0}' from [user] a join object b on b.id = a.id where b.code = '{1}'",
                EscapeSql(vendedor.Email), EscapeSql(vendedor.Codigo));

            _manager.SqlExecute(sql);
        }

        /// <summary>
        /// Returns true when at least one [user] row has this email.
        /// </summary>
        public bool ValidateEmail(string email)
        {
            var objConta = _manager.SqlQueryUniq(string.Format("select COUNT(*) from [user] where EMAIL ='{0}'", EscapeSql(email))).ToInt32(0);

            return (objConta > 0 ? true : false);
        }

        /// <summary>
        /// Uses the Manager's UsuarioLogadoId as the value matched against code, name, full name or
        /// email.
        /// </summary>
        public jalriren.entities.Vendedor Get()
        {
            string queryCodigo = @"select * from ({0}) as sub where ([Codigo] = '{1}' or [Nome] = '{1}' or [NomeCompleto] = '{1}' or [Email] = '{1}')";
            var sql = string.Format(queryCodigo, Query, _manager.UsuarioLogadoId);

            var vendedor = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return vendedor;
        }
        /// <summary>
        /// Update no campo AllowsConfiguration da tabela Seller.
        /// </summary>
        public void UpdateConfiguraSistema(string codigo)
        {
            // Toggles the flag: null or 0 becomes 1, and any other value becomes 0.
            string sql =
            string.Format(@"update [Seller] set AllowsConfiguration = (case when isnull(AllowsConfiguration, 0 ) = 0 then 1 else 0 end)
                       from [Seller] a
                       join [Object] b on a.ID = b.ID
                       where b.Code =  '" + EscapeSql(codigo) + "'");

            _manager.SqlExecute(sql);

        }

    }
}
