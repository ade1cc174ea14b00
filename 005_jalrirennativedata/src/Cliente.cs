/*
 * Reads, searches, reports on and saves customer records by building SQL text and running it
 * through one Manager tied to the HTTP context of construction. Read methods start from a base
 * projection (GetQuery or GetQueryFilterTelephone) that renames CContato columns to fixed
 * upper-case aliases. They wrap it in a subquery with filters, usually excluding STATUS 2, and
 * pass the resulting table to ConvertData, which maps rows onto entities.Cliente by those aliases.
 * SaveCustomer resolves or generates a customer code, finds existing IDs, and writes the Object,
 * Contact, Customer and Address rows in one SQL transaction. The aliases in the query strings must
 * stay in step with the keys read by the converters.
 */
namespace jalriren.nativedata {
    using jalriren.data;
    using jalriren.data.Data;
    using jalriren.entities;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using System.Text;
    using System.Web;

    /// <summary>
    /// Classe de Data para o cliente.
    /// </summary>
    public class Cliente : ICliente {
        /// <summary>
        /// Every query and command in this class goes through this one Manager, so all methods of
        /// an instance share its configuration (Config) and its connection handling.
        /// </summary>
        private readonly Manager _manager;

        public Cliente() {
            // HttpContext.Current is read once here, so the Manager keeps the context that was
            // current when the instance was built, not the one current at a later call.
            _manager = new Manager(HttpContext.Current);
        }

        /// <summary>
        /// Builds a new dictionary on each access. SaveCustomer indexes it with the incoming sexo
        /// letter (defaulting to "M"), so any key other than "M" or "F" makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public Dictionary<string, Genero> GeneroConverter {
            get {
                return new Dictionary<string, Genero>() {
                    {"M", Genero.Masculino},
                    {"F", Genero.Feminino}
                };
            }
        }

        /// <summary>
        /// Builds a new dictionary on each access. ConvertData looks up the TIPO_TELEFONE column
        /// here; SingleOrDefault yields default(TipoTelefone) when the code is empty or unknown.
        /// The queries in this class emit only "C", "R", "D" or an empty string, so "L" is not
        /// reached from them.
        /// </summary>
        public Dictionary<string, TipoTelefone> TipoTelefoneConverter {
            get {
                return new Dictionary<string, TipoTelefone>() {
                    {"L", TipoTelefone.Locomocao},
                    {"C", TipoTelefone.Comercial},
                    {"R", TipoTelefone.Residencial},
                    {"D", TipoTelefone.Outro}
                };
            }
        }

        #region Métodos Privados

        /// <summary>
        /// Doubles each single quote so the value can sit inside a '...' SQL literal, e.g. O'Neil
        /// becomes O''Neil. A null input returns null through the null-conditional operator, and
        /// callers then format that into the SQL string as an empty value.
        /// </summary>
        private static string EscapeSql(string value) {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Turns every row of the result table into an entities.Cliente, reading columns only by
        /// the aliases produced in GetQuery and GetQueryFilterTelephone; renaming an alias there
        /// without changing the key here makes the indexer fail at runtime. Text values are trimmed
        /// at the end because the source columns may be fixed-width.
        /// </summary>
        private List<entities.Cliente> ConvertData(TableControl data) {
            // DataTable.Select() with no filter returns all rows; the query is materialized with
            // ToList so the caller gets a list it can enumerate more than once.
            List<entities.Cliente> reto = (from item in data.DataTable.Select().ToList()
                                           select new entities.Cliente {
                                               // Nome prefers APELIDO and falls back to
                                               // CLIENTE_VAREJO when APELIDO is blank; a DBNull
                                               // APELIDO becomes an empty string via ToString, so
                                               // it also falls back. Both Estado objects take Nome
                                               // and Sigla from the same UF column, and CodigoIBGE
                                               // is left empty. UltimaCompra is null whenever
                                               // ULTIMA_COMPRA is DBNull, which is the case for
                                               // every row of the base queries, since they select
                                               // it as null.
                                               ID = item["ID"].ToGuid(),
                                               Codigo = item["CODIGO_CLIENTE"]?.ToString()?.TrimEnd(),
                                               CPF = item["CPF_CGC"]?.ToString()?.TrimEnd(),
                                               RG = item["RG_IE"]?.ToString()?.TrimEnd(),
                                               Nome = string.IsNullOrWhiteSpace(item["APELIDO"].ToString()) ? item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd() : item["APELIDO"]?.ToString()?.TrimEnd(),
                                               NomeCompleto = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                                               Aniversario = item["ANIVERSARIO"].ToDateTimeNullable(),
                                               Email = item["EMAIL"]?.ToString()?.TrimEnd(),
                                               EstadoCivil = item["ESTADO_CIVIL"].ToEnumNullable<EstadoCivil>(),
                                               Genero = item["SEXO"].ToEnum(Genero.Masculino),
                                               Observacao = item["OBS"]?.ToString()?.TrimEnd(),
                                               PessoaFisica = item["PF_PJ"].ToBoolean(),
                                               Profissao = item["PROFISSAO"]?.ToString()?.TrimEnd(),
                                               Tipo = new TipoCliente {
                                                   Nome = item["TIPO_VAREJO"].ToString()
                                               },
                                               Celular = new Telefone {
                                                   DDD = item["DDD_CELULAR"]?.ToString()?.TrimEnd(),
                                                   Numero = item["CELULAR"]?.ToString()?.TrimEnd()
                                               },
                                               Telefone = new Telefone {
                                                   DDD = item["DDD_TELEFONE"]?.ToString()?.TrimEnd(),
                                                   Numero = item["TELEFONE"]?.ToString()?.TrimEnd(),
                                                   Tipo = (from a in TipoTelefoneConverter where (a.Key == item["TIPO_TELEFONE"].ToString()) select a.Value).SingleOrDefault()
                                               },
                                               Fax = new Telefone {
                                                   DDD = item["DDD_FAX"]?.ToString()?.TrimEnd(),
                                                   Numero = item["FAX"]?.ToString()?.TrimEnd()
                                               },
                                               Endereco = new Endereco {
                                                   Bairro = item["BAIRRO"]?.ToString()?.TrimEnd(),
                                                   CEP = item["CEP"]?.ToString()?.TrimEnd(),
                                                   Cidade = new Cidade {
                                                       CodigoIBGE = "",
                                                       Nome = item["CIDADE"]?.ToString()?.TrimEnd(),
                                                       Estado = new Estado {
                                                           CodigoIBGE = "",
                                                           Nome = item["UF"]?.ToString()?.TrimEnd(),
                                                           Sigla = item["UF"].ToString()
                                                       }
                                                   },
                                                   Estado = new Estado {
                                                       CodigoIBGE = "",
                                                       Nome = item["UF"]?.ToString()?.TrimEnd(),
                                                       Sigla = item["UF"].ToString()
                                                   },
                                                   Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd(),
                                                   Linha2 = item["NUMERO"]?.ToString()?.TrimEnd(),
                                                   Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd()
                                               },
                                               UltimaCompra = (item["ULTIMA_COMPRA"] != DBNull.Value) ? new entities.Pedido { Emissao = item["ULTIMA_COMPRA"].ToDateTime(new DateTime(1900, 01, 01)) } : null,
                                               Vendedor = new entities.Vendedor { Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(), Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(), NomeCompleto = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd() }
                                           }).ToList();

            return reto;
        }
        #endregion

        /// <summary>
        /// Base projection over CContato limited to rows with IndicaCliente = 1. The single
        /// displayed phone is chosen by CASE in priority Comercial, then Residencial, then Outro,
        /// with an empty string when none has a number. PF_PJ is the bitwise NOT of IndicaEmpresa,
        /// and STATUS is 1 for active customers and 2 otherwise. Callers wrap this in a subquery,
        /// so their filters must use these alias names, not the CContato column names.
        /// </summary>
        private string GetQuery() {
            string reto = @"select 
                    [ID] = a.ID,
					[CODIGO_CLIENTE] = a.Codigo,
					[CPF_CGC] = a.CPF,
					[RG_IE] = a.RG,
					[APELIDO] = a.Nome,
					[CLIENTE_VAREJO] = a.NomeCompleto,
					[ANIVERSARIO] = a.Nascimento,
					[EMAIL] = a.Email,
					[ESTADO_CIVIL] = a.EstadoCivil,
					[SEXO] = a.Genero,
					[OBS] = a.OBS,
					[PF_PJ] = ~a.IndicaEmpresa,
					[PROFISSAO] = a.Cargo,
					[TIPO_VAREJO] = a.[Cliente.TipoCliente.Nome],
					[DDD_FAX] = a.[Telefones.Fax.DDD],
					[FAX] = a.[Telefones.Fax.Numero],
                    [DDD_TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] <> ' ' THEN a.[Telefones.Comercial.DDD]
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] <> ' ' THEN a.[Telefones.Residencial.DDD]
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] != '' THEN a.[Telefones.Outro.DDD]
							ELSE ''
						END
						),
					[TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] != '' THEN a.[Telefones.Comercial.Numero]
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] != '' THEN a.[Telefones.Residencial.Numero]
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] != '' THEN a.[Telefones.Outro.Numero]
							ELSE ''
						END
						),
					[TIPO_TELEFONE] = (
						SELECT CASE WHEN a.[Telefones.Comercial.Numero] IS NOT NULL AND a.[Telefones.Comercial.Numero] <> ' ' THEN 'C'
							WHEN a.[Telefones.Residencial.Numero] IS NOT NULL AND a.[Telefones.Residencial.Numero] <> ' ' THEN 'R'
							WHEN a.[Telefones.Outro.Numero] IS NOT NULL AND a.[Telefones.Outro.Numero] <> ' ' THEN 'R'
							ELSE ''
						END
						),
					[DDD_CELULAR] = a.[Telefones.Celular.DDD],
					[CELULAR] = a.[Telefones.Celular.Numero],
					[BAIRRO] = a.[EnderecoCobranca.Bairro],
					[CEP] = a.[EnderecoCobranca.CEP],
					[CIDADE] = a.[EnderecoCobranca.Cidade.Nome],
					[UF] = a.[EnderecoCobranca.Estado.Nome],
					[ENDERECO] = a.[EnderecoCobranca.Linha1],
					[NUMERO] = a.[EnderecoCobranca.Linha2],
					[COMPLEMENTO] = a.[EnderecoCobranca.Linha3], 
					[ULTIMA_COMPRA] = null,
					[VENDEDOR] = a.[Cliente.Vendedor.Codigo],
					[VENDEDOR_APELIDO] = a.[Cliente.Vendedor.Nome],
					[NOME_VENDEDOR] = a.[Cliente.Vendedor.Nome],
                    [STATUS] = case when a.[Cliente.Ativo] = 1 then 1 else 2 end,
                    [FILIAL] = a.[Cliente.Filial.Nome],
                    [CADASTRAMENTO] = a.[CriadoEm]
					from [CContato] a (nolock)
                    where a.[IndicaCliente] = 1
                ";

            return reto;
        }

        /// <summary>
        /// Chooses which phone columns the projection shows by probing the given customer's
        /// Comercial, Residencial and Outro numbers with separate single-value queries. The first
        /// non-empty one wins; if all are empty it falls back to Comercial. For example, an empty
        /// commercial number and a residential "33334444" give the Residencial DDD and number
        /// columns with type "R". The choice is made for one customer but applied to the whole
        /// projection, which GetQueryItem then filters to that customer.
        /// </summary>
        private string GetQueryFilterTelephone(string codigocliente) {
            #region Recupera o telefone que que sera mostrado em tela
            // These hold SQL column expressions, not values; they are spliced into the template
            // below as raw text.
            var dddvar = "";
            var varfone = "";
            var tipofone = "";

            string comercial = $@"
                    SELECT [Telefones.Comercial.Numero] 
                        FROM CContato
                    WHERE Codigo = '{EscapeSql(codigocliente)}'";

            var respcom = _manager.SqlQueryUniq(comercial);
            if (!string.IsNullOrEmpty(respcom)) {
                dddvar = "a.[Telefones.Comercial.DDD]";
                varfone = "a.[Telefones.Comercial.Numero]";
                tipofone = "C";
            }
            else {
                string residencial = $@"
                    SELECT [Telefones.Residencial.Numero] 
                        FROM CContato
                    WHERE Codigo = '{EscapeSql(codigocliente)}'";
                var respres = _manager.SqlQueryUniq(residencial);
                if (!string.IsNullOrEmpty(respres)) {
                    dddvar = "a.[Telefones.Residencial.DDD]";
                    varfone = "a.[Telefones.Residencial.Numero]";
                    tipofone = "R";
                }
                else {
                    string outro = $@"
                    SELECT [Telefones.Outro.Numero] 
                        FROM CContato
                    WHERE Codigo = '{EscapeSql(codigocliente)}'";
                    var respout = _manager.SqlQueryUniq(outro);
                    if (!string.IsNullOrEmpty(respout)) {
                        dddvar = "a.[Telefones.Outro.DDD]";
                        varfone = "a.[Telefones.Outro.Numero]";
                        tipofone = "D";
                    }
                    else {
                        // With no number in any of the three slots, Comercial is still used so the
                        // projection always has valid column expressions, and the type is reported
                        // as "C".
                        dddvar = "a.[Telefones.Comercial.DDD]";
                        varfone = "a.[Telefones.Comercial.Numero]";
                        tipofone = "C";
                    }
                }
            }
            #endregion
            // Same aliases as GetQuery, so ConvertData can read either query, but the phone
            // columns come from placeholders {0}, {1} and '{2}'. Because this template goes
            // through string.Format, any literal brace added to it would have to be doubled.
            string reto = @"select 
                    [ID] = a.ID,
					[CODIGO_CLIENTE] = a.Codigo,
					[CPF_CGC] = a.CPF,
					[RG_IE] = a.RG,
					[APELIDO] = a.Nome,
					[CLIENTE_VAREJO] = a.NomeCompleto,
					[ANIVERSARIO] = a.Nascimento,
					[EMAIL] = a.Email,
					[ESTADO_CIVIL] = a.EstadoCivil,
					[SEXO] = a.Genero,
					[OBS] = a.OBS,
					[PF_PJ] = ~a.IndicaEmpresa,
					[PROFISSAO] = a.Cargo,
					[TIPO_VAREJO] = a.[Cliente.TipoCliente.Nome],
					[DDD_FAX] = a.[Telefones.Fax.DDD],
					[FAX] = a.[Telefones.Fax.Numero],
					[DDD_TELEFONE] = {0},
					[TELEFONE] = {1},
					[TIPO_TELEFONE] = '{2}',
					[DDD_CELULAR] = a.[Telefones.Celular.DDD],
					[CELULAR] = a.[Telefones.Celular.Numero],
					[BAIRRO] = a.[EnderecoCobranca.Bairro],
					[CEP] = a.[EnderecoCobranca.CEP],
					[CIDADE] = a.[EnderecoCobranca.Cidade.Nome],
					[UF] = a.[EnderecoCobranca.Estado.Nome],
					[ENDERECO] = a.[EnderecoCobranca.Linha1],
					[NUMERO] = a.[EnderecoCobranca.Linha2],
					[COMPLEMENTO] = a.[EnderecoCobranca.Linha3], 
					[ULTIMA_COMPRA] = null,
					[VENDEDOR] = a.[Cliente.Vendedor.Codigo],
					[VENDEDOR_APELIDO] = a.[Cliente.Vendedor.Nome],
					[NOME_VENDEDOR] = a.[Cliente.Vendedor.Nome],
                    [STATUS] = case when a.[Cliente.Ativo] = 1 then 1 else 2 end,
                    [FILIAL] = a.[Cliente.Filial.Nome],
                    [CADASTRAMENTO] = a.[CriadoEm]
					from [CContato] a (nolock)
                    where a.[IndicaCliente] = 1
                ";

            // Fills the placeholders in order: DDD expression, number expression, then the
            // one-letter type inside quotes.
            reto = string.Format(reto, dddvar, varfone, tipofone);

            return reto;
        }

        /// <summary>
        /// Narrows the phone-adjusted projection to one exact customer code and drops STATUS 2
        /// rows, so an inactive customer yields no row and Get returns null.
        /// </summary>
        private string GetQueryItem(string codigocliente) {

            var reto = string.Format("select * from ({0}) as subitem where [CODIGO_CLIENTE] = '{1}' and [STATUS] != 2", GetQueryFilterTelephone(codigocliente), EscapeSql(codigocliente));
            return reto;
        }

        /// <summary>
        /// Builds the filtered listing query shared by GetAll and Count. Each active filter appends
        /// a clause beginning with " and "; afterwards the first five characters are cut off so the
        /// WHERE starts cleanly, and the STATUS 2 exclusion is always added. Filters reference the
        /// aliases of GetQuery because the base query is wrapped as subwhere.
        /// </summary>
        private string GetQueryAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial) {
            string reto = GetQuery();

            string where = string.Empty;

            // Free-text search concatenates many alias columns (with null treated as empty) and
            // applies one LIKE to the whole string. Dots and dashes are removed from both the
            // search key and the CPF column, so typing a formatted CPF still matches stored
            // formatted values.
            if (!string.IsNullOrWhiteSpace(chaves)) {
                where += string.Format(" and \r\n                    (\r\n	                    coalesce(codigo_cliente, '') + \r\n	                    coalesce(cliente_varejo, '') + \r\n	                    coalesce(replace(replace(cpf_cgc, '.', ''), '-', ''),'') + \r\n	                    coalesce(rg_ie, '') + \r\n	                    coalesce(endereco, '') + \r\n	                    coalesce(numero, '') + \r\n	                    coalesce(complemento, '') + \r\n	                    coalesce(cidade, '') + \r\n	                    coalesce(uf, '') + \r\n	                    coalesce(bairro, '') + \r\n	                    coalesce(celular, '') + \r\n	                    coalesce(ddd_celular, '') + \r\n	                    coalesce(cep, '') + \r\n	                    coalesce(ddd_telefone, '') + \r\n	                    coalesce(telefone, '') + \r\n	                    coalesce(email, '') + \r\n	                    coalesce(profissao, '') + \r\n	                    coalesce(tipo_varejo, '')\r\n                    ) like '{0}'\r\n                    ", chaves.Replace(".", "").Replace("-", "").ToSqlSearchKey());
            }

            // Prefix match: "0001" matches codes starting with 0001.
            if (!string.IsNullOrWhiteSpace(codigocliente))
                where += string.Format(" and codigo_cliente like '{0}%'", EscapeSql(codigocliente));
            // Dots and dashes are stripped from both the column and the argument before the prefix
            // comparison, so "123.456" and "123456" behave the same.
            if (!string.IsNullOrWhiteSpace(cpf))
                where += string.Format(" and replace(replace(cpf_cgc, '.', ''), '-', '') like '{0}%'", EscapeSql(cpf.Replace(".", "").Replace("-", "")));
            // Matches anywhere in DDD, phone, mobile DDD and mobile joined together, so a search
            // can span a DDD and the number, e.g. DDD "11" and phone "98765" form "1198765", which
            // "1987" matches.
            if (!string.IsNullOrWhiteSpace(fone))
                where += string.Format(" and (\r\n                        coalesce(ddd_telefone, '') + \r\n                        coalesce(telefone, '') +\r\n                        coalesce(ddd_celular, '') +\r\n                        coalesce(celular, '')\r\n                        ) like '%{0}%'", EscapeSql(fone));

            // The stored gender column is compared with '0' for Feminino and '1' for Masculino; no
            // filter is added when genero is null.
            if (genero.HasValue && genero == Genero.Feminino)
                where += @" and sexo = '0'";
            if (genero.HasValue && genero == Genero.Masculino)
                where += @" and sexo = '1'";
            // Both date bounds are inclusive and rendered through ToSqlString.
            if (ultimaCompraDe.HasValue)
                where += string.Format(" and ultima_compra >= '{0}'", ultimaCompraDe.Value.ToSqlString());
            if (ultimaCompraAte.HasValue)
                where += string.Format(" and ultima_compra <= '{0}'", ultimaCompraAte.Value.ToSqlString());
            // Filters on the month number of the birth date, 1 to 12.
            if (mesAniversario.HasValue)
                where += string.Format(" and month(aniversario) = '{0}'", mesAniversario.Value);
            // datediff(year, ...) counts calendar year boundaries crossed, not completed years, so
            // someone born on the last day of a year counts as one year old on the next day.
            if (idadeDe.HasValue)
                where += string.Format(" and datediff(year, aniversario, getdate()) >= '{0}'", idadeDe.Value);
            if (idadeAte.HasValue)
                where += string.Format(" and datediff(year, aniversario, getdate()) <= '{0}'", idadeAte.Value);
            // When apenasFilial is set, only customers whose branch name equals actFilial are
            // kept.
            if (apenasFilial)
                where += string.Format(" and [FILIAL] = '{0}'", EscapeSql(actFilial));

            // Substring(5) removes the leading " and " (five characters) of the first clause so
            // the text can follow WHERE directly.
            if (!string.IsNullOrWhiteSpace(where)) {
                where = where.Substring(5);
                reto = string.Format(@"select * from ({0}) as subwhere where {1} and status <> '2'", reto, where);
            }
            else {
                // Without filters the query still excludes STATUS 2, so inactive customers are
                // left out of GetAll and Count either way.
                reto = string.Format(@"select * from ({0}) as subwhere where  status <> '2'", reto);
            }
            return reto;
        }

        /// <summary>
        /// Quick lookup by a key that prefixes either the full name or the customer code. The key
        /// goes through ToSqlWildcard before being placed in the LIKE pattern. Both branches
        /// exclude STATUS 2, one inside the key clause and one on its own.
        /// </summary>
        private string GetQueryByCliente(string chave) {
            string reto = GetQuery();

            string where = string.Empty;
            if (!string.IsNullOrWhiteSpace(chave))
                where += string.Format(" and (cliente_varejo like '{0}%' or codigo_cliente like '{0}%') and  status <> '2'", chave.ToSqlWildcard());
            if (!string.IsNullOrWhiteSpace(where)) {
                where = where.Substring(5);
                reto = string.Format(@"select * from ({0}) as subwhere where {1}", reto, where);
            }
            else
                reto = string.Format(@"select * from ({0}) as subwhere where  status <> '2'", reto);

            return reto;
        }

        private string GetQueryByCPF(string cpf) {
            // Removes slashes, dots and dashes from both the stored CPF/CNPJ and the argument,
            // then compares for equality; "12.345.678/0001-90" and "12345678000190" match each
            // other. No STATUS filter is applied, so inactive customers are found too.
            string reto = string.Format(@"select * from ({0}) as subitem where replace(replace(replace(cpf_cgc, '/', ''), '.', ''), '-', '') = '{1}'",
               GetQuery(),
                EscapeSql(cpf.Replace(".", "").Replace("-", "").Replace("/", "")));

            return reto;
        }

        /// <summary>
        /// Returns the first mapped row, or null when the code is unknown or the customer is
        /// inactive.
        /// </summary>
        public entities.Cliente Get(string codigocliente) {
            string sql = GetQueryItem(codigocliente);
            var reto = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return reto;
        }

        /// <summary>
        /// Runs the filtered query with paging; "cadastramento desc" is given to ToDefault as the
        /// fallback sort, which orders by registration time, newest first. The sort expression uses
        /// alias names from GetQuery.
        /// </summary>
        public List<entities.Cliente> GetAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial, string sortexpression, int skip, int take) {
            string sql = GetQueryAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, apenasFilial, actFilial);
            var reto = ConvertData(_manager.SqlQuery(sql, sortexpression.ToDefault("cadastramento desc"), skip, take));

            return reto;
        }

        public int Count(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial) {
            // Wraps the same GetQueryAll text in count(0), so the total always uses the same
            // filters as GetAll; paging and sorting do not affect it.
            string sql = string.Format("select count(0) from ({0}) as subcount", GetQueryAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, apenasFilial, actFilial));
            var reto = _manager.SqlQueryUniq(sql).ToInt32();

            return reto;
        }

        /// <summary>
        /// Unpaged lookup by name or code prefix; the order of rows is whatever the database
        /// returns.
        /// </summary>
        public List<entities.Cliente> GetByCliente(string chave) {
            string sql = GetQueryByCliente(chave);
            var reto = ConvertData(_manager.SqlQuery(sql));

            return reto;
        }

        /// <summary>
        /// Paged variant sorted by full name (cliente_varejo) so that pages are stable between
        /// calls.
        /// </summary>
        public List<entities.Cliente> GetByCliente(string chave, int skip, int take) {
            string sql = GetQueryByCliente(chave);
            var reto = ConvertData(_manager.SqlQuery(sql, "cliente_varejo", skip, take));

            return reto;
        }

        /// <summary>
        /// Returns the first customer with a matching document, active or not, or null when none
        /// matches; SaveCustomerExterno relies on this to reuse an existing code.
        /// </summary>
        public entities.Cliente GetByCPF(string cpf) {
            string sql = GetQueryByCPF(cpf);
            var reto = ConvertData(_manager.SqlQuery(sql)).FirstOrDefault();

            return reto;
        }

        /// <summary>
        /// Generates the next sequential code in the form NNNNNN/suffix. The suffix is CodMatriz
        /// outside back office and CodLoja in back office, falling back to CodLoja when that is
        /// blank.
        /// </summary>
        public string GetNewCodCli() {
            var codigoTransf = !_manager.Config.IsBackOffice ? _manager.Config.CodMatriz : _manager.Config.CodLoja;//faturamento centralizado
            codigoTransf = string.IsNullOrWhiteSpace(codigoTransf) ? _manager.Config.CodLoja : codigoTransf;//não existe codigo de matriz em lojas

            // Takes the largest numeric six-character prefix among Object codes that contain a
            // slash and end with the suffix. Because right(Code, 6) is compared with the suffix,
            // only a six-character suffix can match.
            var filtroMatriz = $@"
                    select convert(int, max(left(b.Code, 6)))
	                    from [Contact] a (nolock)
		                    join [Object] b (nolock) on a.id = b.id
	                    where charindex('/', b.Code) > 0
		                    and isnumeric(left(b.Code, 6)) = 1
                            and right(b.Code, 6) = '{codigoTransf}'
                    ";

            // For example, with suffix "000123" and highest existing code "000041/000123", the
            // maximum is 41, the next number 42, and the result "000042/000123" after left-padding
            // to six digits.
            int lastCodCli = _manager.SqlQueryUniq(filtroMatriz).ToInt32() + 1;
            string codigoMaisUm = $"{lastCodCli.ToString().PadLeft(6, '0')}/{codigoTransf}";

            return codigoMaisUm;
        }

        /// <summary>
        /// Creates or updates a customer and returns the code it was saved under. A blank code is
        /// first resolved from RG, CPF or GetNewCodCli according to Config.SequenciaCliente. The
        /// code is then looked up in CContato: a found row means update, no row means insert.
        /// Object, Contact, Customer and Address statements are built with DataQuery, all keyed by
        /// the same contact ID, and executed together in one transaction.
        /// </summary>
        public string SaveCustomer(
            string codigo,
            string nome,
            string apelido,
            string cartaoAfinidade,
            string cpf,
            string rg,
            string cep,
            string endereco,
            string complemento,
            string numero,
            string bairro,
            string cidade,
            string ddd,
            string telefone,
            string dddfax,
            string fax,
            string dddCelular,
            string celular,
            string email,
            string profissao,
            string tipoVarejo,
            DateTime? aniversario,
            string observacao,
            string uf,
            string estadoCivil,
            string sexo,
            string tipoTelefone,
            bool? pfPj,
            string tipoLogradouro,
            int? statusCadastro,
            bool? fidelidade) {

            // Guid.Empty marks "not found"; the decision to insert or update below depends on
            // these staying empty when no row exists.
            var contatoId = Guid.Empty;
            var enderecoCobrancaID = Guid.Empty;
            // Only a null nickname is replaced by the full name; an empty string is kept as it is.
            apelido = apelido ?? nome;

            // The city is upper-cased and passed through RemoveDiacritical before the CCidade
            // lookup, so the comparison uses that normalized form, and the same form is saved in
            // Address.City.
            cidade = cidade?.ToUpper()?.RemoveDiacritical();
            uf = uf?.ToUpper();

            string codigoibge = string.Empty;

            // For UF "EX" or a blank city the fixed code "9999999" is used instead of a lookup. An
            // unknown city leaves codigoibge null, which the address columns below turn into empty
            // strings.
            if (uf != "EX" && !string.IsNullOrWhiteSpace(cidade))
                codigoibge = _manager.SqlQueryUniq("select CodigoIBGE from [CCidade] where Nome = '" + EscapeSql(cidade) + "'")?.ToString();
            else
                codigoibge = "9999999";

            if (string.IsNullOrWhiteSpace(codigo)) {
                // "R" derives the code from the RG without dots or dashes, "C" from the CPF
                // without dots, dashes or slashes, and any other setting uses the sequential
                // generator. The R and C modes throw when their document is missing.
                switch (_manager.Config.SequenciaCliente.TrimEnd()) {
                    case "R":
                        if (string.IsNullOrWhiteSpace(rg))
                            throw new Exception("Obrigatória a informação do R.G. para geração do código do clente.");
                        else
                            codigo = rg.Replace(".", "").Replace("-", "");
                        break;
                    case "C":
                        if (string.IsNullOrWhiteSpace(cpf))
                            throw new Exception("Obrigatória a informação do C.P.F. para a geração do código do cliente.");
                        else
                            codigo = cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                        break;
                    default:
                        codigo = GetNewCodCli();
                        break;
                }

            }

            // A null result means the existence check itself failed, which is reported as a
            // BusinessException rather than treated as a new customer.
            var tableControl = _manager.SqlQuery("select [ID], [EnderecoCobranca.ID] from [CContato] where [Codigo] = '" + EscapeSql(codigo) + "'");
            if (tableControl == null)
                throw new BusinessException("Não foi possível verificar a exitência do cliente '" + codigo + "'.");

            // With no matching row both IDs stay empty, so a new contact always gets a new address
            // as well.
            var consulta = tableControl.DataTable.Select().FirstOrDefault();
            if (consulta != null) {
                contatoId = consulta["ID"].ToGuid();
                enderecoCobrancaID = consulta["EnderecoCobranca.ID"].ToGuid();
            }

            var adicionando = contatoId == Guid.Empty;
            // The address is also inserted when the contact points at an address ID that has no
            // Address row; the count query runs only when the ID is not empty, because ||
            // short-circuits.
            var addendreco = enderecoCobrancaID == Guid.Empty || _manager.SqlQueryUniq(string.Format("select count(0) from Address (nolock) where id = '{0}'", enderecoCobrancaID)).ToInt32(0) == 0;

            if (adicionando)
                contatoId = Guid.NewGuid();

            if (addendreco)
                enderecoCobrancaID = Guid.NewGuid();

            // Each DataQuery collects column/value pairs for one table and a WHERE on ID;
            // InsertString or UpdateString later renders them, and the same sets serve both paths.
            DataQuery objectSet = new DataQuery("Object");
            DataQuery contactSet = new DataQuery("Contact");
            DataQuery customerSet = new DataQuery("Customer");
            DataQuery addressSet = new DataQuery("Address");

            objectSet.AddColumnItem(new PairColumnValue("ID", contatoId, true));
            objectSet.AddColumnItem(new PairColumnValue("Code", codigo));
            objectSet.AddColumnItem(new PairColumnValue("Name", apelido));

            // These columns are written only on creation with fixed identifiers, so an update
            // never changes the class, picture, creator or creation time.
            if (adicionando) {
                objectSet.AddColumnItem(new PairColumnValue("Description", string.Empty));
                objectSet.AddColumnItem(new PairColumnValue("ClassID", "C93BF107-9EE4-47E9-B754-400C529E28E9"));
                objectSet.AddColumnItem(new PairColumnValue("PictureID", "C39AD94F-5DDC-486E-BF7E-A33C1B2B64E1"));
                objectSet.AddColumnItem(new PairColumnValue("CreatedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
                objectSet.AddColumnItem(new PairColumnValue("CreatedOn", DateTime.Now.ToSqlString()));
            }
            // Modification metadata is written on every save, insert or update.
            objectSet.AddColumnItem(new PairColumnValue("ModifiedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
            objectSet.AddColumnItem(new PairColumnValue("ModifiedOn", DateTime.Now.ToSqlString()));
            objectSet.AddWhereItem(new PairColumnValue("ID", contatoId), Conditional.Equal, Logical.And);

            contactSet.AddColumnItem(new PairColumnValue("ID", contatoId, true));
            contactSet.AddColumnItem(new PairColumnValue("WebSiteUrl", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("CompanyRoleCode", 0));
            contactSet.AddColumnItem(new PairColumnValue("Department", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("ManagerName", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("ManagerAreaCode", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("ManagerPhone", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AssistantName", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AssistantAreaCode", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AssistantPhone", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("SpousesName", string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("IsCustomer", true));
            contactSet.AddColumnItem(new PairColumnValue("IsSupplier", false));
            contactSet.AddColumnItem(new PairColumnValue("IsSeller", false));
            contactSet.AddColumnItem(new PairColumnValue("Notes", observacao ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("FullName", nome ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("FederalIdentity", cpf ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("DocumentIdentity", rg ?? string.Empty));
            // The one phone passed in is copied into all three phone slots with the same DDD.
            contactSet.AddColumnItem(new PairColumnValue("AreaCode1", ddd ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("Telephone1", telefone ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AreaCode2", ddd ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("Telephone2", telefone ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AreaCode3", ddd ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("Telephone3", telefone ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AreaCodeFax", dddfax ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("Fax", fax ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("AreaCodeMobile", dddCelular ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("MobilePhone", celular ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("Email", email ?? string.Empty));
            contactSet.AddColumnItem(new PairColumnValue("JobTitle", profissao ?? string.Empty));
            // BirthDate is null when no birthday is given.
            contactSet.AddColumnItem(new PairColumnValue("BirthDate", aniversario?.ToSqlString()));
            contactSet.AddColumnItem(new PairColumnValue("FamilyStatusCode", estadoCivil.ToInt32()));
            // A null sexo is saved as Masculino; the enum value is stored as its integer.
            contactSet.AddColumnItem(new PairColumnValue("GenderCode", (int)GeneroConverter[sexo ?? "M"]));
            // IsCompany is the inverse of pfPj (pessoa física means not a company), matching the
            // ~IndicaEmpresa used when reading; a null pfPj stays null.
            contactSet.AddColumnItem(new PairColumnValue("IsCompany", pfPj.HasValue ? !pfPj.Value : default(bool?)));
            if (adicionando) {
                contactSet.AddColumnItem(new PairColumnValue("Anniversary", DateTime.Today.ToSqlString()));
                contactSet.AddColumnItem(new PairColumnValue("Origin", "JalriRen"));
            }
            contactSet.AddWhereItem(new PairColumnValue("ID", contatoId), Conditional.Equal, Logical.And);

            customerSet.AddColumnItem(new PairColumnValue("ID", contatoId, true));
            // The business unit is resolved from CEmpresa with the same matriz/loja rule as
            // GetNewCodCli and, like the defaults that follow, is set only when the customer is
            // created.
            if (adicionando) {
                var codigoEmpresa = !_manager.Config.IsBackOffice ? _manager.Config.CodMatriz : _manager.Config.CodLoja;
                codigoEmpresa = string.IsNullOrWhiteSpace(codigoEmpresa) ? _manager.Config.CodLoja : codigoEmpresa;
                var businessUnitId = _manager.SqlQueryUniq("select [ID] from [CEmpresa] (nolock) where [Codigo] = '" + codigoEmpresa + "'");

                customerSet.AddColumnItem(new PairColumnValue("BusinessUnitID", businessUnitId));
                customerSet.AddColumnItem(new PairColumnValue("IsBusinessDenied", false));
                customerSet.AddColumnItem(new PairColumnValue("IsFinancialDenied", false));
                customerSet.AddColumnItem(new PairColumnValue("IsPackingDenied", false));
                customerSet.AddColumnItem(new PairColumnValue("Password", string.Empty));
                customerSet.AddColumnItem(new PairColumnValue("Active", true));
                customerSet.AddColumnItem(new PairColumnValue("DiscountRate", 0));
                customerSet.AddColumnItem(new PairColumnValue("DiscountRate1", 0));
                customerSet.AddColumnItem(new PairColumnValue("DiscountRate2", 0));
                customerSet.AddColumnItem(new PairColumnValue("DiscountRate3", 0));
                customerSet.AddColumnItem(new PairColumnValue("DiscountRate4", 0));
                customerSet.AddColumnItem(new PairColumnValue("UserName", string.Empty));
                customerSet.AddColumnItem(new PairColumnValue("CreditLimit", 0));
                customerSet.AddColumnItem(new PairColumnValue("NoCredit", 0));
            }
            // The customer type is looked up by name on every save and converted with
            // ToGuidNullable, so the stored CustomerTypeID follows the current tipoVarejo value.
            var tipoVarejoId = _manager.SqlQueryUniq("select [ID] from [CTipoCliente] (nolock) where [Nome] = '" + EscapeSql(tipoVarejo) + "'").ToGuidNullable();
            customerSet.AddColumnItem(new PairColumnValue("CustomerTypeID", tipoVarejoId));

            customerSet.AddWhereItem(new PairColumnValue("ID", contatoId), Conditional.Equal, Logical.And);

            addressSet.AddColumnItem(new PairColumnValue("ID", enderecoCobrancaID, true));
            addressSet.AddColumnItem(new PairColumnValue("Line1", endereco ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Line2", numero ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Line3", complemento ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("City", cidade ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("CityFederalCode", codigoibge ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("State", uf ?? string.Empty));
            // StateFederalCode is the first two characters of the city code, e.g. "1234567" gives
            // "12". When codigoibge is null, null < 2 is false, Substring is skipped by ?., and ??
            // yields an empty string; shorter codes also give an empty string.
            addressSet.AddColumnItem(new PairColumnValue("StateFederalCode", codigoibge?.Length < 2 ? string.Empty : codigoibge?.Substring(0, 2) ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Region", bairro ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("PostalCode", cep ?? string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Country", "Brasil"));
            addressSet.AddColumnItem(new PairColumnValue("ModifiedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
            addressSet.AddColumnItem(new PairColumnValue("ModifiedOn", DateTime.Now.ToSqlString()));
            addressSet.AddColumnItem(new PairColumnValue("Name", "Endereço de Cobrança"));
            addressSet.AddColumnItem(new PairColumnValue("TypeCode", 1));
            addressSet.AddColumnItem(new PairColumnValue("ContactID", contatoId));
            addressSet.AddColumnItem(new PairColumnValue("Latitude", 0)); //precisa jogar os 0
            addressSet.AddColumnItem(new PairColumnValue("Longitude", 0));//precisa jogar os 0
            addressSet.AddColumnItem(new PairColumnValue("FreightTermsCode", 1));
            addressSet.AddColumnItem(new PairColumnValue("ShippingMethodCode", 1));
            addressSet.AddColumnItem(new PairColumnValue("ContactName", string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Telephone", string.Empty));
            addressSet.AddColumnItem(new PairColumnValue("Fax", string.Empty));
            // Creation metadata for the address is added only when the address row is new, even
            // when the contact already exists.
            if (addendreco) {
                addressSet.AddColumnItem(new PairColumnValue("CreatedByID", "0F2C465D-F1DA-44F5-A468-8778B8CF5C5A"));
                addressSet.AddColumnItem(new PairColumnValue("CreatedOn", DateTime.Now.ToSqlString()));
            }
            addressSet.AddWhereItem(new PairColumnValue("ID", enderecoCobrancaID), Conditional.Equal, Logical.And);

            string sql = string.Empty;
            // For a new customer all four rows are inserted; the BillToID update runs last, after
            // the address row exists, to link the contact to it. On any error the catch block
            // rolls back and re-raises the message with the same severity and state, so nothing is
            // left half-written and the caller sees the failure.
            if (adicionando) {
                sql = string.Format(@"
                    begin try
                        begin transaction
                        {0}
                        {1}
                        {2}
                        {3}
                        update Contact set BillToID = '{4}' where id = '{5}'
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", objectSet.InsertString(), contactSet.InsertString(), customerSet.InsertString(), addressSet.InsertString(), enderecoCobrancaID, contatoId);
            }
            else {
                // For an existing customer the first three rows are updated, while the address is
                // inserted or updated depending on addendreco; BillToID is set again in both cases
                // so a recreated address gets linked. This template, like the insert one, has no
                // literal braces, which string.Format would require to be doubled.
                sql = string.Format(@"
                    begin try
                        begin transaction
                        {0}
                        {1}
                        {2}
                        {3}
                        update Contact set BillToID = '{4}' where id = '{5}'
                        commit transaction
                    end try
                    begin catch
                        rollback transaction
						declare @ErrorMessage varchar(max), @ErrorSeverity int, @ErrorState int
						select @ErrorMessage = ERROR_MESSAGE(), @ErrorSeverity = ERROR_SEVERITY(), @ErrorState = ERROR_STATE()
						raiserror(@ErrorMessage, @ErrorSeverity, @ErrorState)
                    end catch
                ", objectSet.UpdateString(), contactSet.UpdateString(), customerSet.UpdateString(), addendreco ? addressSet.InsertString() : addressSet.UpdateString(), enderecoCobrancaID, contatoId);
            }

            try {
                _manager.SqlExecute(sql);
            }
            catch (Exception e) {
                // The SQL error is kept as the inner exception, and the message carries the
                // customer code.
                throw new DataAccessLayerException("Não foi possível salvar o cliente '" + codigo + "'.", e);
            }

            // Returns the final code, which may have been generated above; callers need it to find
            // the new customer.
            return codigo;
        }

        public List<entities.Cliente> GetTopCliente(string chave, int take) {
            // Shortcut for GetAll with only the free-text key, no other filters, the default sort
            // and the first take rows.
            return GetAll(chave, null, null, null, null, null, null, null, null, null, false, null, null, 0, take);
        }

        #region Relatórios
        /// <summary>
        /// Maps report rows by their aliases, with zero as the fallback for numeric columns.
        /// NumeroTicket comes from TICKETS, which is the sale count in GetVendasCliente but the
        /// sale code in GetDetalhesVendaCliente. DataVenda is Emissao formatted as dd/MM/yyyy.
        /// </summary>
        private List<ReportVendasCliente> ConvertDataReportVendasCliente(TableControl data) {
            List<entities.ReportVendasCliente> reto = (from item in data.DataTable.Select().ToList()
                                                       select new ReportVendasCliente {
                                                           Cliente = new entities.Cliente() { Nome = item["CLIENTE"].ToString(), Codigo = item["Codigo"].ToString() },
                                                           ValorCompras = item["VALOR_VENDAS"].ToDecimal(decimal.Zero),
                                                           QtdeTickets = item["TICKETS"].ToDecimal(decimal.Zero),
                                                           QtdeItens = item["QT_ITENS"].ToDecimal(decimal.Zero),
                                                           PA = item["PA"].ToDecimal(decimal.Zero),
                                                           PrecoMedio = item["PRECO_MEDIO"].ToDecimal(decimal.Zero),
                                                           TicketMedido = item["TICKET_MEDIO"].ToDecimal(decimal.Zero),
                                                           UltimaCompra = item["ULTIMA_COMPRA"].ToDateTime(),
                                                           MaiorCompra = item["MAIOR_COMPRA"].ToDecimal(decimal.Zero),
                                                           NumeroTicket = item["TICKETS"].ToString(),
                                                           DataVenda = string.Concat(item["Emissao"].ToDateTime().ToString("dd/MM/yyyy")),
                                                       }).ToList();

            return reto;
        }

        /// <summary>
        /// Aggregates sales per customer (grouped by name and code) from CContato joined to
        /// CVendaVarejo. PA is (items sold minus items exchanged) over sale count, TICKET_MEDIO is
        /// total over sale count, and PRECO_MEDIO is total over items sold. For example, three
        /// sales totaling 300 with 10 items sold and 1 exchanged give PA 3, ticket 100 and price
        /// 30. Emissao is GETDATE(), so DataVenda shows the day the report ran.
        /// </summary>
        public List<ReportVendasCliente> GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias) {
            StringBuilder sql = new StringBuilder();
            sql.Append(@"	
                 SELECT 
                    [CLIENTE] = a.Nome,
                    [Codigo] = a.Codigo,
					[PA] = (sum(cv.QuantidadeVenda) - sum(cv.QuantidadeTroca)) / count(*),
					[TICKET_MEDIO] = sum(cv.ValorTotal) / count(*),
					[PRECO_MEDIO] = sum(cv.ValorTotal) / sum(cv.QuantidadeVenda),  
			        [VALOR_VENDAS] = sum(cv.ValorTotal),
			        [TICKETS] = count(*),
			        [QT_ITENS] = sum(cv.QuantidadeVenda),
			        [QT_ITENS_TROCA] = sum(cv.QuantidadeTroca),
			        [ULTIMA_COMPRA] = MAX(cv.Emissao),
			        [MAIOR_COMPRA] = MAX(cv.ValorTotal) ,
                    [Emissao] =  GETDATE()
		        FROM 
			        [CContato] a (nolock)
			        JOIN [CVendaVarejo] as cv (nolock) on a.ID = cv.[Cliente.Contato.ID] 
		        WHERE 
			        a.[IndicaCliente] = 1 
		       ");


            // The three date filters apply to the contact's CriadoEm (registration time), not to
            // the sale dates.
            if (dataCadastro.HasValue)
                sql.Append(" AND a.[CriadoEm] = '" + dataCadastro.ToSqlString() + "'");
            if (dataInicio.HasValue)
                sql.Append(" AND a.[CriadoEm] >= '" + dataInicio.Value.ToSqlString() + "'");
            if (dataFim.HasValue)
                sql.Append(" AND a.[CriadoEm] <= '" + dataFim.Value.ToSqlString() + "'");
            if (!string.IsNullOrEmpty(nome))
                sql.Append(" AND a.[Nome] like '%" + EscapeSql(nome) + "%'");
            // Dots and dashes are removed only from the stored CPF; the argument is compared as
            // given, so it must already be digits only to match.
            if (!string.IsNullOrEmpty(cpf))
                sql.Append(" AND replace((replace(a.[CPF], '.' , '')), '-', '') = '" + EscapeSql(cpf) + "'");
            // The phone is split into its first two characters as DDD and the rest as the number,
            // e.g. "11987654321" gives "11" and "987654321". Each part may match any of the five
            // phone slots, and the DDD and the number may come from different slots.
            telefone = EscapeSql(telefone);
            if (!string.IsNullOrEmpty(telefone))
                sql.Append(" AND (a.[Telefones.Celular.DDD] = left('" + telefone + "', 2) or a.[Telefones.Comercial.DDD] = left('" + telefone + "', 2) or a.[Telefones.Fax.DDD] = left('" + telefone + "', 2) or a.[Telefones.Residencial.DDD] = left('" + telefone + "', 2) or a.[Telefones.Outro.DDD] = left('" + telefone + "', 2) )and ( a.[Telefones.Celular.Numero] = right('" + telefone + "', len('" + telefone + "') - 2) or a.[Telefones.Comercial.Numero] = right('" + telefone + "', len('" + telefone + "') - 2) or a.[Telefones.Fax.Numero] = right('" + telefone + "', len('" + telefone + "') - 2) or a.[Telefones.Residencial.Numero] = right('" + telefone + "', len('" + telefone + "') - 2) or a.[Telefones.Outro.Numero] = right('" + telefone + "', len('" + telefone + "') - 2)) ");
            if (!string.IsNullOrEmpty(mes))
                sql.Append(" AND month(a.nascimento) = '" + EscapeSql(mes) + "'");

            // The EXISTS is correlated to each sale row cv, so only sales containing a product of
            // a matching collection are counted, and the aggregates reflect just those sales.
            if (!string.IsNullOrEmpty(colecao)) {
                sql.Append(@" AND
					   EXISTS (
					   SELECT * FROM CItemVendaVarejo as vv
					   JOIN CProduto as pd ON vv.[SKU.Produto.ID] = pd.ID
					   JOIN CColecao as cl ON pd.[Colecao.ID] = cl.ID
					   WHERE cv.ID = vv.[VendaVarejo.ID] AND cl.[Nome] like '%" + EscapeSql(colecao) + @"%'
					   )
                ");
            }

            // Same correlated filter by product group name; combined with a collection filter,
            // both must hold for the same sale.
            if (!string.IsNullOrEmpty(grupo)) {
                sql.Append(@" 
                      AND EXISTS (
					  SELECT * FROM CItemVendaVarejo as vv
					  JOIN CProduto as pd ON vv.[SKU.Produto.ID] = pd.ID
					  JOIN CGrupo as gp ON pd.[Grupo.ID] = gp.ID
					  WHERE cv.ID = vv.[VendaVarejo.ID] AND gp.[Nome] like '%" + EscapeSql(grupo) + @"%'
					  )
                      ");
            }
            sql.Append("GROUP BY a.Nome,a.Codigo");
            // "HAVING 1=1" is added only when an aggregate filter follows, so each following
            // clause can start with AND.
            if (!string.IsNullOrEmpty(numeroDias) || !string.IsNullOrEmpty(qtdeMinima) || !string.IsNullOrEmpty(valorMinimo))
                sql.Append(" HAVING 1=1  ");
            // Keeps customers whose last sale was exactly that many days ago, not at least that
            // many.
            if (!string.IsNullOrEmpty(numeroDias))
                sql.Append(" AND DATEDIFF(DAY, MAX(cv.[Emissao]), GETDATE()) = '" + EscapeSql(numeroDias) + @"' ");
            // Both minimums are inclusive and compare the totals over the filtered sales.
            if (!string.IsNullOrEmpty(qtdeMinima))
                sql.Append(" AND SUM(cv.[QuantidadeVenda]) >= '" + EscapeSql(qtdeMinima) + @"' ");
            if (!string.IsNullOrEmpty(valorMinimo))
                sql.Append(" AND SUM(cv.[ValorTotal]) >= '" + EscapeSql(valorMinimo) + @"'");

            return ConvertDataReportVendasCliente(_manager.SqlQuery(sql.ToString()));
        }

        public List<ReportVendasCliente> GetDetalhesVendaCliente(DateTime? dataInicio,
            DateTime? dataFim, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias, string codigoCliente) {
            StringBuilder sql = new StringBuilder();
            // One row per sale rather than per customer: PA and TICKET_MEDIO are zero, TICKETS
            // carries the sale code, and ULTIMA_COMPRA is the sale's CriadoEm.
            sql.AppendLine(@"select 
                    [CLIENTE] = a.[Cliente.Contato.Nome],
                    [Codigo] = a.[Cliente.Contato.Codigo],
					[PA] = 0,
					[TICKET_MEDIO] = 0,
					[PRECO_MEDIO] =  a.[ValorTotal] / a.QuantidadeVenda,  
			        [VALOR_VENDAS] = a.[ValorTotal],
			        [TICKETS] = a.Codigo,
			        [QT_ITENS] = a.QuantidadeVenda,
			        [QT_ITENS_TROCA] = a.QuantidadeTroca,
			        [ULTIMA_COMPRA] = CriadoEm,
			        [MAIOR_COMPRA] =  	a.[ValorTotal],
                    [Emissao]
                    from  CVendaVarejo a  WHERE 1=1  ");
            // "%2F" is turned back into "/", so a URL-encoded code such as "000042%2F000123"
            // matches the stored "000042/000123". With an empty code no filter is added and every
            // sale row is returned.
            if (!string.IsNullOrEmpty(codigoCliente))
                sql.Append(" AND [CLIENTE.Contato.Codigo] = '" + EscapeSql(codigoCliente.Replace("%2F", "/")) + "'");

            return ConvertDataReportVendasCliente(_manager.SqlQuery(sql.ToString()));
        }
        #endregion

        public void SetParticipaFidelidade(string codigo, bool participa) {
            throw new NotSupportedException();
        }

        public string SaveCustomerExterno(string codigo, string nome, string apelido, string cartaoAfinidade, string cpf, string rg, string cep, string endereco, string complemento, string numero, string bairro, string cidade, string ddd, string telefone, string dddfax, string fax, string dddCelular, string celular, string email, string profissao, string tipoVarejo, DateTime? aniversario, string observacao, string uf, string estadoCivil, string sexo, string tipoTelefone, bool? pfPj, string tipoLogradouro, int? statusCadastro, bool? fidelidade) {
            // With no code but a CPF, the code of the customer already holding that document is
            // reused (inactive ones included), so the save updates that record instead of creating
            // a duplicate. If none is found the code stays null and SaveCustomer generates one.
            if (string.IsNullOrWhiteSpace(codigo) && !string.IsNullOrWhiteSpace(cpf))
                codigo = GetByCPF(cpf)?.Codigo;

            return SaveCustomer(codigo, nome, apelido, cartaoAfinidade, cpf, rg, cep, endereco, complemento, numero, bairro, cidade, ddd, telefone,
                dddfax, fax, dddCelular, celular, email, profissao, tipoVarejo, aniversario, observacao, uf, estadoCivil, sexo, tipoTelefone, pfPj,
                tipoLogradouro, statusCadastro, fidelidade);
        }
    }
}
