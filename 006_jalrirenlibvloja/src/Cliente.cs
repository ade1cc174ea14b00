/*
 * Reads, searches, saves and reports on retail customers in CLIENTES_VAREJO through a shared
 * Manager. Reads wrap the base select from GetQuery in an outer query so filters can use its
 * computed columns, and customer rows go through ConvertData into the entity. The filter builders
 * append SQL text and add the matching parameters to a list the caller owns, so that same list
 * must be passed to the call that runs the SQL. SaveCustomer picks or generates the code, checks
 * whether it exists, then inserts or updates; the report methods aggregate LOJA_VENDA sales per
 * customer or per ticket.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;

namespace jalriren.libvloja
{
    /// <summary>
    /// Classe de Data para o cliente (tabela CLIENTES_VAREJO da retaguarda).
    /// </summary>
    public class Cliente : ICliente
    {
        /// <summary>
        /// Manager used for every query; its Config also supplies store code, store name, seller
        /// and the code-sequence setting.
        /// </summary>
        private readonly Manager _manager;

        /// <summary>
        /// Takes its manager from HttpContext.Current, the request running on the current thread.
        /// </summary>
        public Cliente() : this(new Manager(HttpContext.Current))
        {
        }

        public Cliente(Manager pManager)
        {
            _manager = pManager;
        }

        /// <summary>
        /// Maps the stored SEXO letter to Genero and back; a new dictionary is built on every read,
        /// and only M and F have an entry.
        /// </summary>
        public Dictionary<string, Genero> GeneroConverter
        {
            get
            {
                return new Dictionary<string, Genero>()
                {
                    {"M", Genero.Masculino},
                    {"F", Genero.Feminino}
                };
            }
        }

        /// <summary>
        /// Maps the stored TIPO_TELEFONE letter to TipoTelefone; a new dictionary is built on every
        /// read.
        /// </summary>
        public Dictionary<string, TipoTelefone> TipoTelefoneConverter
        {
            get
            {
                return new Dictionary<string, TipoTelefone>()
                {
                    {"L", TipoTelefone.Locomocao},
                    {"C", TipoTelefone.Comercial},
                    {"R", TipoTelefone.Residencial},
                    {"D", TipoTelefone.Outro}
                };
            }
        }

        #region Métodos Privados

        /// <summary>
        /// Turns each row of the base query into a Cliente with its nested phones, address, last
        /// purchase, seller and branch; trailing spaces are cut from the text fields.
        /// </summary>
        private List<entities.Cliente> ConvertData(TableControl data)
        {
            return (from item in data.DataTable.Select().ToList()
                    select new entities.Cliente
                    {
                        Codigo = item["CODIGO_CLIENTE"]?.ToString()?.TrimEnd(),
                        CPF = item["CPF_CGC"]?.ToString()?.TrimEnd(),
                        RG = item["RG_IE"]?.ToString()?.TrimEnd(),
                        Nome = string.IsNullOrWhiteSpace(item["APELIDO"].ToString()) ? item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd() : item["APELIDO"]?.ToString()?.TrimEnd(),
                        NomeCompleto = item["CLIENTE_VAREJO"]?.ToString()?.TrimEnd(),
                        Aniversario = item["ANIVERSARIO"].ToDateTimeNullable(),
                        Email = item["EMAIL"]?.ToString()?.TrimEnd(),
                        EstadoCivil = item["ESTADO_CIVIL"].ToEnumNullable<EstadoCivil>(),
                        Genero = (from a in GeneroConverter where a.Key == item["SEXO"]?.ToString()?.TrimEnd() select (Genero?)a.Value).SingleOrDefault(),
                        Observacao = item["OBS"]?.ToString()?.TrimEnd(),
                        PessoaFisica = item["PF_PJ"].ToBoolean(),
                        Profissao = item["PROFISSAO"]?.ToString()?.TrimEnd(),
                        Fidelidade = item["PARTICIPA_FIDELIDADE"].ToBoolean(),
                        Ativo = item["INATIVO"].ToBoolean() ? 0 : 1,
                        CodigoContato = item["CODIGO_CONTATO"]?.ToString()?.TrimEnd(),
                        Tipo = new TipoCliente
                        {
                            Nome = item["TIPO_VAREJO"]?.ToString()?.TrimEnd()
                        },
                        Celular = new Telefone
                        {
                            DDD = item["DDD_CELULAR"]?.ToString()?.TrimEnd(),
                            Numero = item["CELULAR"]?.ToString()?.TrimEnd()
                        },
                        Telefone = new Telefone
                        {
                            DDD = item["DDD"]?.ToString()?.TrimEnd(),
                            Numero = item["TELEFONE"]?.ToString()?.TrimEnd(),
                            Tipo = (from a in TipoTelefoneConverter where a.Key == item["TIPO_TELEFONE"]?.ToString()?.TrimEnd() select a.Value).SingleOrDefault()
                        },
                        Fax = new Telefone
                        {
                            DDD = item["DDD_FAX"]?.ToString()?.TrimEnd(),
                            Numero = item["FAX"]?.ToString()?.TrimEnd()
                        },
                        Endereco = new Endereco
                        {
                            Bairro = item["BAIRRO"]?.ToString()?.TrimEnd(),
                            CEP = item["CEP"]?.ToString()?.TrimEnd(),
                            Cidade = new Cidade
                            {
                                CodigoIBGE = "",
                                Nome = item["CIDADE"]?.ToString()?.TrimEnd(),
                                Estado = new Estado
                                {
                                    CodigoIBGE = "",
                                    Nome = item["UF"]?.ToString()?.TrimEnd(),
                                    Sigla = item["UF"]?.ToString()?.TrimEnd()
                                }
                            },
                            Estado = new Estado
                            {
                                CodigoIBGE = "",
                                Nome = item["UF"]?.ToString()?.TrimEnd(),
                                Sigla = item["UF"]?.ToString()?.TrimEnd()
                            },
                            Linha1 = item["ENDERECO"]?.ToString()?.TrimEnd(),
                            Linha2 = item["NUMERO"]?.ToString()?.TrimEnd(),
                            Linha3 = item["COMPLEMENTO"]?.ToString()?.TrimEnd()
                        },
                        UltimaCompra = (item["ULTIMA_COMPRA"] != DBNull.Value) ? new entities.Pedido { Emissao = item["ULTIMA_COMPRA"].ToDateTime(new DateTime(1900, 01, 01)) } : null,
                        Vendedor = new entities.Vendedor
                        {
                            Codigo = item["VENDEDOR"]?.ToString()?.TrimEnd(),
                            Nome = item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                            NomeCompleto = item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
                        },
                        Filial = new entities.Filial
                        {
                            Nome = item["FILIAL"]?.ToString()?.TrimEnd()
                        }
                    }).ToList();
        }

        /// <summary>
        /// Base select shared by the reads; ULTIMA_COMPRA is a subquery taking the customer's
        /// latest DATA_VENDA, and the seller join is a left join so customers without a seller
        /// remain. Callers wrap it as a derived table so their WHERE can use ULTIMA_COMPRA and the
        /// other columns by name.
        /// </summary>
        private string GetQuery()
        {
            return @"select
                        a.CODIGO_CLIENTE, a.CLIENTE_VAREJO, a.APELIDO, a.CPF_CGC, a.RG_IE, a.PF_PJ,
                        a.ANIVERSARIO, a.EMAIL, a.ESTADO_CIVIL, a.SEXO, a.OBS, a.PROFISSAO, a.TIPO_VAREJO,
                        a.DDD, a.TELEFONE, a.TIPO_TELEFONE, a.DDD_CELULAR, a.CELULAR, a.DDD_FAX, a.FAX,
                        a.CEP, a.ENDERECO, a.NUMERO, a.COMPLEMENTO, a.BAIRRO, a.CIDADE, a.UF,
                        a.FILIAL, a.VENDEDOR, a.CADASTRAMENTO, a.INATIVO, a.PARTICIPA_FIDELIDADE, a.CODIGO_CONTATO,
                        ULTIMA_COMPRA = (select max(lv.DATA_VENDA) from LOJA_VENDA lv (nolock) where lv.CODIGO_CLIENTE = a.CODIGO_CLIENTE),
                        v.VENDEDOR_APELIDO, v.NOME_VENDEDOR
                    from CLIENTES_VAREJO a (nolock)
                        left join LOJA_VENDEDORES v (nolock) on v.VENDEDOR = a.VENDEDOR";
        }

        /// <summary>
        /// Filtros da busca de clientes; os valores vão em parametros (@nome).
        /// </summary>
        private string GetQueryAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial, List<PairColumnValue> parametros)
        {
            // Each filter given adds one AND clause and its parameter in the same step, keeping
            // SQL and list in step; with no filter only the active-customer condition remains.
            string where = string.Empty;
            // chaves is matched against one string built by joining many columns, so a term found
            // in any of them, or spanning the join of two, matches. Dots and dashes are removed
            // from the CPF column and from the term, so formatted and unformatted CPFs compare
            // equal.
            if (!string.IsNullOrWhiteSpace(chaves))
            {
                where += @" and (coalesce(codigo_cliente, '') + coalesce(cliente_varejo, '') + coalesce(apelido, '') +
                        coalesce(replace(replace(cpf_cgc, '.', ''), '-', ''), '') + coalesce(rg_ie, '') + coalesce(endereco, '') +
                        coalesce(numero, '') + coalesce(complemento, '') + coalesce(cidade, '') + coalesce(uf, '') + coalesce(bairro, '') +
                        coalesce(ddd_celular, '') + coalesce(celular, '') + coalesce(cep, '') + coalesce(ddd, '') + coalesce(telefone, '') +
                        coalesce(email, '') + coalesce(profissao, '') + coalesce(tipo_varejo, '')) like @CHAVES";
                // The last Replace turns any doubled single quote in the search key back into one;
                // the value travels as a parameter, not inline in the SQL.
                parametros.Add(new PairColumnValue("CHAVES", chaves.Replace(".", "").Replace("-", "").ToSqlSearchKey().Replace("''", "'")));
            }
            if (!string.IsNullOrWhiteSpace(codigocliente))
            {
                where += " and codigo_cliente like @CODIGO_CLIENTE + '%'";
                parametros.Add(new PairColumnValue("CODIGO_CLIENTE", codigocliente));
            }
            if (!string.IsNullOrWhiteSpace(cpf))
            {
                where += " and replace(replace(cpf_cgc, '.', ''), '-', '') like @CPF_CGC + '%'";
                parametros.Add(new PairColumnValue("CPF_CGC", cpf.Replace(".", "").Replace("-", "")));
            }
            if (!string.IsNullOrWhiteSpace(fone))
            {
                where += " and (coalesce(ddd, '') + coalesce(telefone, '') + coalesce(ddd_celular, '') + coalesce(celular, '')) like '%' + @FONE + '%'";
                parametros.Add(new PairColumnValue("FONE", fone));
            }
            if (genero.HasValue)
            {
                where += " and sexo = @SEXO";
                // Converts the enum back to its letter; a Genero value with no entry in
                // GeneroConverter makes First throw.
                parametros.Add(new PairColumnValue("SEXO", GeneroConverter.First(a => a.Value == genero.Value).Key));
            }
            if (ultimaCompraDe.HasValue)
            {
                where += " and ultima_compra >= @ULTIMA_COMPRA_DE";
                parametros.Add(new PairColumnValue("ULTIMA_COMPRA_DE", ultimaCompraDe.Value));
            }
            if (ultimaCompraAte.HasValue)
            {
                where += " and ultima_compra <= @ULTIMA_COMPRA_ATE";
                parametros.Add(new PairColumnValue("ULTIMA_COMPRA_ATE", ultimaCompraAte.Value));
            }
            if (mesAniversario.HasValue)
            {
                where += " and month(aniversario) = @MES_ANIVERSARIO";
                parametros.Add(new PairColumnValue("MES_ANIVERSARIO", mesAniversario.Value));
            }
            if (idadeDe.HasValue)
            {
                where += " and datediff(year, aniversario, getdate()) >= @IDADE_DE";
                parametros.Add(new PairColumnValue("IDADE_DE", idadeDe.Value));
            }
            if (idadeAte.HasValue)
            {
                where += " and datediff(year, aniversario, getdate()) <= @IDADE_ATE";
                parametros.Add(new PairColumnValue("IDADE_ATE", idadeAte.Value));
            }
            // With apenasFilial, only customers whose FILIAL equals actFilial remain.
            if (apenasFilial)
            {
                where += " and filial = @FILIAL";
                parametros.Add(new PairColumnValue("FILIAL", actFilial));
            }

            // isnull(inativo, 0) = 0 keeps active customers and those with no flag; the appended
            // filters follow, each starting with "and".
            return string.Format(@"select * from ({0}) as subwhere where isnull(inativo, 0) = 0 {1}", GetQuery(), where);
        }

        /// <summary>
        /// Prefix search on name, nickname or code among active customers; a blank key adds no
        /// condition and returns every active customer.
        /// </summary>
        private string GetQueryByCliente(string chave, List<PairColumnValue> parametros)
        {
            string where = string.Empty;
            if (!string.IsNullOrWhiteSpace(chave))
            {
                where = " and (cliente_varejo like @CHAVE + '%' or apelido like @CHAVE + '%' or codigo_cliente like @CHAVE + '%')";
                // Doubled single quotes in the ToSqlWildcard result are turned back into one
                // before the value goes as a parameter.
                parametros.Add(new PairColumnValue("CHAVE", chave.ToSqlWildcard().Replace("''", "'")));
            }
            return string.Format(@"select * from ({0}) as subwhere where isnull(inativo, 0) = 0 {1}", GetQuery(), where);
        }

        #endregion

        /// <summary>
        /// Exact code lookup; unlike the searches it does not exclude inactive customers, and it
        /// returns null when the code is absent.
        /// </summary>
        public entities.Cliente Get(string codigocliente)
        {
            string sql = string.Format("select * from ({0}) as subitem where codigo_cliente = @CODIGO_CLIENTE", GetQuery());
            return ConvertData(_manager.SqlQuery(sql, new PairColumnValue("CODIGO_CLIENTE", codigocliente))).FirstOrDefault();
        }

        /// <summary>
        /// Uses the same filter builder as Count, so pages and totals agree; sorting defaults to
        /// newest registration first, and skip and take go to the manager's paged query.
        /// </summary>
        public List<entities.Cliente> GetAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial, string sortexpression, int skip, int take)
        {
            var parametros = new List<PairColumnValue>();
            string sql = GetQueryAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, apenasFilial, actFilial, parametros);
            return ConvertData(_manager.SqlQuery(sql, sortexpression.ToDefault("cadastramento desc"), skip, take, parametros, 0, 0, null));
        }

        /// <summary>
        /// Wraps the GetAll query in count(0) with the same parameters, so the total matches the
        /// rows GetAll pages through.
        /// </summary>
        public int Count(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, bool apenasFilial, string actFilial)
        {
            var parametros = new List<PairColumnValue>();
            string sql = string.Format("select count(0) from ({0}) as subcount", GetQueryAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, apenasFilial, actFilial, parametros));
            return _manager.SqlQueryUniq(sql, parametros.ToArray()).ToInt32();
        }

        public List<entities.Cliente> GetByCliente(string chave)
        {
            var parametros = new List<PairColumnValue>();
            return ConvertData(_manager.SqlQuery(GetQueryByCliente(chave, parametros), parametros.ToArray()));
        }

        /// <summary>
        /// Paged variant ordered by customer name.
        /// </summary>
        public List<entities.Cliente> GetByCliente(string chave, int skip, int take)
        {
            var parametros = new List<PairColumnValue>();
            return ConvertData(_manager.SqlQuery(GetQueryByCliente(chave, parametros), "cliente_varejo", skip, take, parametros, 0, 0, null));
        }

        public entities.Cliente GetByCPF(string cpf)
        {
            // Slashes, dots and dashes are removed on both sides, so 123.456.789-00 and
            // 12345678900 find the same customer; inactive customers are included.
            string sql = string.Format(@"select * from ({0}) as subitem where replace(replace(replace(cpf_cgc, '/', ''), '.', ''), '-', '') = @CPF_CGC",
                GetQuery());
            return ConvertData(_manager.SqlQuery(sql, new PairColumnValue("CPF_CGC", cpf?.Replace(".", "").Replace("-", "").Replace("/", "")))).FirstOrDefault();
        }

        /// <summary>
        /// Returns the first take customers matching the keyword across all columns, in GetAll's
        /// default order.
        /// </summary>
        public List<entities.Cliente> GetTopCliente(string chave, int take)
        {
            return GetAll(chave, null, null, null, null, null, null, null, null, null, false, null, null, 0, take);
        }

        /// <summary>
        /// Próximo código sequencial de cliente da loja (parâmetro PKT_TIPO_COD_CLIENTE = 'S'):
        /// seis dígitos seguidos do código da filial.
        /// </summary>
        public string GetNewCodCli()
        {
            // Only codes containing a slash, with six numeric leading characters and ending in
            // this store's code, count. Example: with store 01 and highest code 000123/01, the
            // next code is 000124/01.
            var codigoFilial = _manager.Config.CodLoja;
            var sql = @"select max(convert(int, left(CODIGO_CLIENTE, 6)))
                    from CLIENTES_VAREJO (nolock)
                    where charindex('/', CODIGO_CLIENTE) > 0
                        and isnumeric(left(CODIGO_CLIENTE, 6)) = 1
                        and right(rtrim(CODIGO_CLIENTE), len(@CODIGO_FILIAL)) = @CODIGO_FILIAL";
            // Adding one gives the next number; PadLeft restores six digits so
            // left(CODIGO_CLIENTE, 6) reads the new code on later calls.
            int lastCodCli = _manager.SqlQueryUniq(sql, new PairColumnValue("CODIGO_FILIAL", codigoFilial)).ToInt32(0) + 1;
            return $"{lastCodCli.ToString().PadLeft(6, '0')}/{codigoFilial}";
        }

        /// <summary>
        /// Sets only the loyalty flag and DATA_PARA_TRANSFERENCIA, to the current time, for one
        /// code; DataQuery builds the update text from the column and where items.
        /// </summary>
        public void SetParticipaFidelidade(string codigo, bool participa)
        {
            DataQuery dq = new DataQuery("CLIENTES_VAREJO");
            dq.AddColumnItem(new PairColumnValue("PARTICIPA_FIDELIDADE", participa));
            dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            dq.AddWhereItem(new PairColumnValue("CODIGO_CLIENTE", codigo));
            _manager.SqlExecute(dq.UpdateString());
        }

        public string SaveCustomer(string codigo, string nome, string apelido, string cartaoAfinidade, string cpf, string rg,
            string cep, string endereco, string complemento, string numero, string bairro, string cidade, string ddd, string telefone, string dddfax,
            string fax, string dddCelular, string celular, string email, string profissao,
            string tipoVarejo, DateTime? aniversario, string observacao, string uf, string estadoCivil, string sexo,
            string tipoTelefone, bool? pfPj, string tipoLogradouro, int? statusCadastro, bool? fidelidade)
        {
            // Without a code, SequenciaCliente decides: R uses the RG without dots and dashes, C
            // the CPF without dots, dashes and slashes, any other value the next sequential code.
            // R and C throw when that document is blank.
            if (string.IsNullOrWhiteSpace(codigo))
            {
                switch (_manager.Config.SequenciaCliente?.TrimEnd())
                {
                    case "R":
                        if (string.IsNullOrWhiteSpace(rg))
                            throw new Exception("Obrigatória a informação do R.G. para geração do código do clente.");
                        codigo = rg.Replace(".", "").Replace("-", "");
                        break;
                    case "C":
                        if (string.IsNullOrWhiteSpace(cpf))
                            throw new Exception("Obrigatória a informação do C.P.F. para a geração do código do cliente.");
                        codigo = cpf.Replace(".", "").Replace("-", "").Replace("/", "");
                        break;
                    default:
                        codigo = GetNewCodCli();
                        break;
                }
            }

            // Whether the code already exists decides insert or update, so a code derived from an
            // RG or CPF already on file updates that customer.
            var adicionando = _manager.SqlQueryUniq("select count(0) from CLIENTES_VAREJO (nolock) where CODIGO_CLIENTE = @CODIGO_CLIENTE", new PairColumnValue("CODIGO_CLIENTE", codigo)).ToInt32(0) == 0;

            DataQuery dq = new DataQuery("CLIENTES_VAREJO");
            dq.AddColumnItem(new PairColumnValue("CODIGO_CLIENTE", codigo, true));
            // Name and nickname stand in for each other when one is null; the full name is stored
            // uppercase, the nickname as given.
            dq.AddColumnItem(new PairColumnValue("CLIENTE_VAREJO", (nome ?? apelido)?.ToUpper()));
            dq.AddColumnItem(new PairColumnValue("APELIDO", apelido ?? nome));
            dq.AddColumnItem(new PairColumnValue("CARTAO_AFINIDADE", cartaoAfinidade));
            dq.AddColumnItem(new PairColumnValue("CPF_CGC", cpf));
            dq.AddColumnItem(new PairColumnValue("RG_IE", rg));
            // A missing pfPj stores true and a missing fidelidade stores false, on updates as well
            // as inserts.
            dq.AddColumnItem(new PairColumnValue("PF_PJ", pfPj ?? true));
            dq.AddColumnItem(new PairColumnValue("CEP", cep));
            dq.AddColumnItem(new PairColumnValue("TIPO_LOGRADOURO", tipoLogradouro));
            dq.AddColumnItem(new PairColumnValue("ENDERECO", endereco));
            dq.AddColumnItem(new PairColumnValue("NUMERO", numero));
            dq.AddColumnItem(new PairColumnValue("COMPLEMENTO", complemento));
            dq.AddColumnItem(new PairColumnValue("BAIRRO", bairro));
            // City is uppercased with diacritics removed and UF uppercased; the country column is
            // set to BRASIL on every save.
            dq.AddColumnItem(new PairColumnValue("CIDADE", cidade?.ToUpper()?.RemoveDiacritical()));
            dq.AddColumnItem(new PairColumnValue("UF", uf?.ToUpper()));
            dq.AddColumnItem(new PairColumnValue("PAIS", "BRASIL"));
            dq.AddColumnItem(new PairColumnValue("DDD", ddd));
            dq.AddColumnItem(new PairColumnValue("TELEFONE", telefone));
            dq.AddColumnItem(new PairColumnValue("TIPO_TELEFONE", tipoTelefone));
            dq.AddColumnItem(new PairColumnValue("DDD_FAX", dddfax));
            dq.AddColumnItem(new PairColumnValue("FAX", fax));
            dq.AddColumnItem(new PairColumnValue("DDD_CELULAR", dddCelular));
            dq.AddColumnItem(new PairColumnValue("CELULAR", celular));
            dq.AddColumnItem(new PairColumnValue("EMAIL", email));
            dq.AddColumnItem(new PairColumnValue("PROFISSAO", profissao));
            dq.AddColumnItem(new PairColumnValue("TIPO_VAREJO", tipoVarejo));
            dq.AddColumnItem(new PairColumnValue("ANIVERSARIO", aniversario?.ToSqlString()));
            dq.AddColumnItem(new PairColumnValue("OBS", observacao));
            dq.AddColumnItem(new PairColumnValue("ESTADO_CIVIL", estadoCivil));
            dq.AddColumnItem(new PairColumnValue("SEXO", sexo));
            dq.AddColumnItem(new PairColumnValue("STATUS_CADASTRO", statusCadastro));
            dq.AddColumnItem(new PairColumnValue("PARTICIPA_FIDELIDADE", fidelidade ?? false));
            // DATA_PARA_TRANSFERENCIA is set to the current time on each save.
            dq.AddColumnItem(new PairColumnValue("DATA_PARA_TRANSFERENCIA", DateTime.Now.ToSqlString()));
            // Branch, seller, registration date and active flag are written only on insert, so an
            // update keeps the values from when the customer was created.
            if (adicionando)
            {
                dq.AddColumnItem(new PairColumnValue("FILIAL", _manager.Config.NomeLoja));
                dq.AddColumnItem(new PairColumnValue("VENDEDOR", _manager.Config.CodVendedor));
                dq.AddColumnItem(new PairColumnValue("CADASTRAMENTO", DateTime.Now.ToSqlString()));
                dq.AddColumnItem(new PairColumnValue("INATIVO", false));
            }
            // The where item matters only for UpdateString.
            dq.AddWhereItem(new PairColumnValue("CODIGO_CLIENTE", codigo));

            try
            {
                // Any failure is rethrown as DataAccessLayerException with the code in the message
                // and the original exception as inner.
                _manager.SqlExecute(adicionando ? dq.InsertString() : dq.UpdateString());
            }
            catch (Exception e)
            {
                throw new DataAccessLayerException("Não foi possível salvar o cliente '" + codigo + "'.", e);
            }

            // Returns the code actually used, which the caller needs when it was generated here.
            return codigo;
        }

        /// <summary>
        /// Cadastro vindo de canais externos (omni): mesmo registro em CLIENTES_VAREJO.
        /// </summary>
        public string SaveCustomerExterno(string codigo, string nome, string apelido, string cartaoAfinidade, string cpf,
            string rg, string cep, string endereco, string complemento, string numero, string bairro, string cidade, string ddd, string telefone, string dddfax,
            string fax, string dddCelular, string celular, string email, string profissao,
            string tipoVarejo, DateTime? aniversario, string observacao, string uf, string estadoCivil, string sexo,
            string tipoTelefone, bool? pfPj, string tipoLogradouro, int? statusCadastro, bool? fidelidade)
        {
            // With no code but a CPF, an existing customer with that CPF is reused so the save
            // updates it rather than creating another; when none is found the code stays null and
            // SaveCustomer generates one.
            if (string.IsNullOrWhiteSpace(codigo) && !string.IsNullOrWhiteSpace(cpf))
                codigo = GetByCPF(cpf)?.Codigo;

            return SaveCustomer(codigo, nome, apelido, cartaoAfinidade, cpf, rg, cep, endereco, complemento, numero, bairro, cidade, ddd, telefone,
                dddfax, fax, dddCelular, celular, email, profissao, tipoVarejo, aniversario, observacao, uf, estadoCivil, sexo, tipoTelefone, pfPj,
                tipoLogradouro, statusCadastro, fidelidade);
        }

        #region Relatórios

        /// <summary>
        /// Maps report rows; DataVenda is EMISSAO formatted as day/month/year, which in
        /// GetVendasCliente is the current time and in GetDetalhesVendaCliente the sale date.
        /// </summary>
        private List<ReportVendasCliente> ConvertDataReportVendasCliente(TableControl data)
        {
            return (from item in data.DataTable.Select().ToList()
                    select new ReportVendasCliente
                    {
                        Cliente = new entities.Cliente() { Nome = item["CLIENTE"]?.ToString()?.TrimEnd(), Codigo = item["CODIGO"]?.ToString()?.TrimEnd() },
                        ValorCompras = item["VALOR_VENDAS"].ToDecimal(decimal.Zero),
                        QtdeTickets = item["TICKETS"].ToDecimal(decimal.Zero),
                        QtdeItens = item["QT_ITENS"].ToDecimal(decimal.Zero),
                        PA = item["PA"].ToDecimal(decimal.Zero),
                        PrecoMedio = item["PRECO_MEDIO"].ToDecimal(decimal.Zero),
                        TicketMedido = item["TICKET_MEDIO"].ToDecimal(decimal.Zero),
                        UltimaCompra = item["ULTIMA_COMPRA"].ToDateTime(),
                        MaiorCompra = item["MAIOR_COMPRA"].ToDecimal(decimal.Zero),
                        NumeroTicket = item["NUMERO_TICKET"]?.ToString(),
                        DataVenda = item["EMISSAO"].ToDateTime().ToString("dd/MM/yyyy"),
                    }).ToList();
        }

        /// <summary>
        /// Adds EXISTS conditions requiring at least one item of the ticket whose collection or
        /// product group contains the text; the subqueries refer to the alias lv, so the outer
        /// query must name LOJA_VENDA lv.
        /// </summary>
        private static string FiltroProdutos(string colecao, string grupo, List<PairColumnValue> parametros)
        {
            var sql = new StringBuilder();
            if (!string.IsNullOrEmpty(colecao))
            {
                sql.Append(@" and exists (select 1 from LOJA_VENDA_PRODUTO vp (nolock) join PRODUTOS p (nolock) on p.PRODUTO = vp.PRODUTO
                        where vp.CODIGO_FILIAL = lv.CODIGO_FILIAL and vp.TICKET = lv.TICKET and vp.DATA_VENDA = lv.DATA_VENDA and p.COLECAO like '%' + @COLECAO + '%')");
                parametros.Add(new PairColumnValue("COLECAO", colecao));
            }
            if (!string.IsNullOrEmpty(grupo))
            {
                sql.Append(@" and exists (select 1 from LOJA_VENDA_PRODUTO vp (nolock) join PRODUTOS p (nolock) on p.PRODUTO = vp.PRODUTO
                        where vp.CODIGO_FILIAL = lv.CODIGO_FILIAL and vp.TICKET = lv.TICKET and vp.DATA_VENDA = lv.DATA_VENDA and p.GRUPO_PRODUTO like '%' + @GRUPO_PRODUTO + '%')");
                parametros.Add(new PairColumnValue("GRUPO_PRODUTO", grupo));
            }
            return sql.ToString();
        }

        /// <summary>
        /// Builds the HAVING part for per-customer totals; "having 1 = 1" is added only when some
        /// filter is present so that each condition can start with "and", and the result must come
        /// after the group by.
        /// </summary>
        private static string FiltroTotais(string valorMinimo, string qtdeMinima, string numeroDias, List<PairColumnValue> parametros)
        {
            var sql = new StringBuilder();
            if (!string.IsNullOrEmpty(numeroDias) || !string.IsNullOrEmpty(qtdeMinima) || !string.IsNullOrEmpty(valorMinimo))
                sql.Append(" having 1 = 1 ");
            if (!string.IsNullOrEmpty(numeroDias))
            {
                // numeroDias matches exactly: 30 keeps customers whose last purchase was exactly
                // 30 days ago.
                sql.Append(" and datediff(day, max(lv.DATA_VENDA), getdate()) = @NUMERO_DIAS");
                parametros.Add(new PairColumnValue("NUMERO_DIAS", numeroDias.ToInt32(0)));
            }
            if (!string.IsNullOrEmpty(qtdeMinima))
            {
                sql.Append(" and sum(lv.QTDE_TOTAL) >= @QTDE_MINIMA");
                parametros.Add(new PairColumnValue("QTDE_MINIMA", qtdeMinima.ToInt32(0)));
            }
            if (!string.IsNullOrEmpty(valorMinimo))
            {
                sql.Append(" and sum(lv.VALOR_PAGO) >= @VALOR_MINIMO");
                parametros.Add(new PairColumnValue("VALOR_MINIMO", valorMinimo.ToDecimal(0m)));
            }
            return sql.ToString();
        }

        /// <summary>
        /// One row per customer with totals over non-cancelled sales; the date filters apply to the
        /// registration date CADASTRAMENTO, not to the sale date.
        /// </summary>
        public List<ReportVendasCliente> GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias)
        {
            var sql = new StringBuilder(@"select
                        CLIENTE = a.CLIENTE_VAREJO,
                        CODIGO = a.CODIGO_CLIENTE,
                        PA = sum(lv.QTDE_TOTAL) / count(*),
                        TICKET_MEDIO = sum(lv.VALOR_PAGO) / count(*),
                        PRECO_MEDIO = sum(lv.VALOR_PAGO) / nullif(sum(lv.QTDE_TOTAL), 0),
                        VALOR_VENDAS = sum(lv.VALOR_PAGO),
                        TICKETS = count(*),
                        NUMERO_TICKET = count(*),
                        QT_ITENS = sum(lv.QTDE_TOTAL),
                        ULTIMA_COMPRA = max(lv.DATA_VENDA),
                        MAIOR_COMPRA = max(lv.VALOR_PAGO),
                        EMISSAO = getdate()
                    from CLIENTES_VAREJO a (nolock)
                        join LOJA_VENDA lv (nolock) on lv.CODIGO_CLIENTE = a.CODIGO_CLIENTE
                    where lv.DATA_HORA_CANCELAMENTO is null");
            var parametros = new List<PairColumnValue>();
            if (dataCadastro.HasValue)
            {
                sql.Append(" and a.CADASTRAMENTO = @DATA_CADASTRO");
                parametros.Add(new PairColumnValue("DATA_CADASTRO", dataCadastro.Value));
            }
            if (dataInicio.HasValue)
            {
                sql.Append(" and a.CADASTRAMENTO >= @DATA_INICIO");
                parametros.Add(new PairColumnValue("DATA_INICIO", dataInicio.Value));
            }
            if (dataFim.HasValue)
            {
                sql.Append(" and a.CADASTRAMENTO <= @DATA_FIM");
                parametros.Add(new PairColumnValue("DATA_FIM", dataFim.Value));
            }
            if (!string.IsNullOrEmpty(nome))
            {
                sql.Append(" and a.CLIENTE_VAREJO like '%' + @NOME + '%'");
                parametros.Add(new PairColumnValue("NOME", nome));
            }
            if (!string.IsNullOrEmpty(cpf))
            {
                sql.Append(" and replace(replace(a.CPF_CGC, '.', ''), '-', '') = @CPF_CGC");
                parametros.Add(new PairColumnValue("CPF_CGC", cpf.Replace(".", "").Replace("-", "")));
            }
            if (!string.IsNullOrEmpty(telefone))
            {
                sql.Append(" and (coalesce(a.DDD, '') + coalesce(a.TELEFONE, '') = @TELEFONE or coalesce(a.DDD_CELULAR, '') + coalesce(a.CELULAR, '') = @TELEFONE)");
                parametros.Add(new PairColumnValue("TELEFONE", telefone));
            }
            if (!string.IsNullOrEmpty(mes))
            {
                sql.Append(" and month(a.ANIVERSARIO) = @MES");
                parametros.Add(new PairColumnValue("MES", mes.ToInt32(0)));
            }
            // Order matters: product filters belong to WHERE, then comes the group by, then the
            // HAVING from FiltroTotais.
            sql.Append(FiltroProdutos(colecao, grupo, parametros));
            sql.Append(" group by a.CLIENTE_VAREJO, a.CODIGO_CLIENTE");
            sql.Append(FiltroTotais(valorMinimo, qtdeMinima, numeroDias, parametros));
            return ConvertDataReportVendasCliente(_manager.SqlQuery(sql.ToString(), parametros.ToArray()));
        }

        /// <summary>
        /// One row per non-cancelled ticket, with the same columns as the summary so the same
        /// mapper reads it; per-ticket averages are fixed at 0 and TICKETS at 1.
        /// </summary>
        public List<ReportVendasCliente> GetDetalhesVendaCliente(DateTime? dataInicio, DateTime? dataFim, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias, string codigoCliente)
        {
            var sql = new StringBuilder(@"select
                        CLIENTE = a.CLIENTE_VAREJO,
                        CODIGO = a.CODIGO_CLIENTE,
                        PA = 0,
                        TICKET_MEDIO = 0,
                        PRECO_MEDIO = lv.VALOR_PAGO / nullif(lv.QTDE_TOTAL, 0),
                        VALOR_VENDAS = lv.VALOR_PAGO,
                        TICKETS = 1,
                        NUMERO_TICKET = lv.TICKET,
                        QT_ITENS = lv.QTDE_TOTAL,
                        ULTIMA_COMPRA = lv.DATA_VENDA,
                        MAIOR_COMPRA = lv.VALOR_PAGO,
                        EMISSAO = lv.DATA_VENDA
                    from LOJA_VENDA lv (nolock)
                        join CLIENTES_VAREJO a (nolock) on a.CODIGO_CLIENTE = lv.CODIGO_CLIENTE
                    where lv.DATA_HORA_CANCELAMENTO is null");
            var parametros = new List<PairColumnValue>();
            if (!string.IsNullOrEmpty(codigoCliente))
            {
                sql.Append(" and lv.CODIGO_CLIENTE = @CODIGO_CLIENTE");
                // %2F is the URL encoding of a slash, so a code such as 000124%2F01 becomes
                // 000124/01.
                parametros.Add(new PairColumnValue("CODIGO_CLIENTE", codigoCliente.Replace("%2F", "/")));
            }
            if (dataInicio.HasValue)
            {
                sql.Append(" and lv.DATA_VENDA >= @DATA_INICIO");
                parametros.Add(new PairColumnValue("DATA_INICIO", dataInicio.Value));
            }
            if (dataFim.HasValue)
            {
                sql.Append(" and lv.DATA_VENDA <= @DATA_FIM");
                parametros.Add(new PairColumnValue("DATA_FIM", dataFim.Value));
            }
            if (!string.IsNullOrEmpty(mes))
            {
                // Here mes filters the sale month, whereas in GetVendasCliente it filters the
                // birthday month.
                sql.Append(" and month(lv.DATA_VENDA) = @MES");
                parametros.Add(new PairColumnValue("MES", mes.ToInt32(0)));
            }
            if (!string.IsNullOrEmpty(valorMinimo))
            {
                sql.Append(" and lv.VALOR_PAGO >= @VALOR_MINIMO");
                parametros.Add(new PairColumnValue("VALOR_MINIMO", valorMinimo.ToDecimal(0m)));
            }
            if (!string.IsNullOrEmpty(qtdeMinima))
            {
                sql.Append(" and lv.QTDE_TOTAL >= @QTDE_MINIMA");
                parametros.Add(new PairColumnValue("QTDE_MINIMA", qtdeMinima.ToInt32(0)));
            }
            if (!string.IsNullOrEmpty(numeroDias))
            {
                // numeroDias keeps tickets from the last n days inclusive, unlike the exact match
                // in FiltroTotais.
                sql.Append(" and datediff(day, lv.DATA_VENDA, getdate()) <= @NUMERO_DIAS");
                parametros.Add(new PairColumnValue("NUMERO_DIAS", numeroDias.ToInt32(0)));
            }
            sql.Append(FiltroProdutos(colecao, grupo, parametros));
            return ConvertDataReportVendasCliente(_manager.SqlQuery(sql.ToString(), parametros.ToArray()));
        }

        #endregion
    }
}
