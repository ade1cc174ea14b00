/*
 * Serves a store web application on top of a shared data manager: it keeps a terminal config, an
 * order and a payment object in the HTTP session, checks manager credentials against the store's
 * seller table, logs authorizations and validates the store license. Credential checks and seller
 * lookups build SQL text with doubled quotes, run it, and map only the first row to a Vendedor.
 * Each license check reads an encrypted license parameter, finds the store's CNPJ, decrypts and
 * parses the license XML, requires a matching filial entry with a fixed app marker, then hands the
 * raw license to the validator. Validator failures are turned into LicenseException, or
 * LicenseWarningException near expiry, and only CheckLicenca records success in
 * Session["Licenciado"].
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Xml;

namespace jalriren.libvloja
{
    public class Manager : data.Data.Manager
    {
        /// <summary>
        /// Uses the ambient request context, which is null outside a web request, so the
        /// session-based members below need a live request.
        /// </summary>
        public Manager()
            : this(HttpContext.Current)
        {
        }

        public Manager(HttpContext pContext)
            : base(pContext)
        {
        }

        /// <summary>
        /// Creates only the session objects that are missing, so repeated calls keep an existing
        /// order and payment; each new object receives this manager.
        /// </summary>
        public override void CreateConfig()
        {
            if (_mContext.Session["Terminal"] == null)
                _mContext.Session["Terminal"] = new Config(this);
            if (_mContext.Session["Pedido"] == null)
                _mContext.Session["Pedido"] = new Pedido(this);
            if (_mContext.Session["Payment"] == null)
                _mContext.Session["Payment"] = new Pagamento(this);
        }

        /// <summary>
        /// Unlike CreateConfig, replaces all three session objects unconditionally, discarding any
        /// order or payment already held in the session.
        /// </summary>
        public override void RecreateConfig()
        {
            _mContext.Session["Terminal"] = new Config(this);
            _mContext.Session["Pedido"] = new Pedido(this);
            _mContext.Session["Payment"] = new Pagamento(this);
        }

        #region AcessoGerencial

        /// <summary>
        /// Returns the first seller of the store that has acesso_gerencial = 1, matched by code or
        /// nickname, whose stored Senha hash accepts the given password through SQL Server's
        /// PWDCOMPARE; null when no row matches. Quotes are doubled so a quote typed by the user
        /// stays inside the SQL literal, and a null argument is formatted as an empty literal.
        /// </summary>
        public override entities.Vendedor ValidaGerente(string gerente, string codLoja, string senha)
        {
            string qry = string.Format(@"SELECT * From loja_vendedores where codigo_filial = '{0}' and acesso_gerencial = 1 and (vendedor = '{1}' or VENDEDOR_APELIDO = '{1}') and PWDCOMPARE('{2}', Senha, 0) = 1", codLoja?.Replace("'", "''"), gerente?.Replace("'", "''"), senha?.Replace("'", "''"));
            TableControl tbGerente = SqlQuery(qry);
            // Only the first row is used; trailing spaces are removed from the code and both name
            // fields.
            entities.Vendedor resultado = tbGerente.DataTable.Select().ToList().Select(_item => new entities.Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
            }).ToList().FirstOrDefault();
            return resultado;
        }

        /// <summary>
        /// Same lookup as ValidaGerente, but also accepts sellers flagged GERENTE = 1 who lack
        /// acesso_gerencial.
        /// </summary>
        public override entities.Vendedor ValidaGerenteComParamPerfil(string gerente, string codLoja, string senha)
        {
            string qry = string.Format(@"SELECT * From loja_vendedores where codigo_filial = '{0}' and (GERENTE = 1 OR acesso_gerencial = 1) and (vendedor = '{1}' or VENDEDOR_APELIDO = '{1}') and PWDCOMPARE('{2}', Senha, 0) = 1", codLoja?.Replace("'", "''"), gerente?.Replace("'", "''"), senha?.Replace("'", "''"));
            TableControl tbGerente = SqlQuery(qry);
            entities.Vendedor resultado = tbGerente.DataTable.Select().ToList().Select(_item => new entities.Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd()
            }).ToList().FirstOrDefault();
            return resultado;
        }

        /// <summary>
        /// Writes an authorization log row with a new GUID id and the current time. When
        /// autorizacao contains '#', the text after the first '#' with dots removed links the row
        /// to a ticket if autorizacao contains "ticket", otherwise to an order stored negated in
        /// pedido; for example "pedido #1.234" gives "1234", then 1234 * -1 = -1234.
        /// </summary>
        public override void SaveLogAutorizacao(string codigoFilial, string codigoVendedor, string codigoGerente,
                                        string autorizacao, string motivo, string motivoPreDefinido)
        {
            DataQuery dq = new DataQuery("LOJA_AUTORIZACAO_LOG");
            dq.AddColumnItem(new PairColumnValue("ID                    ", Guid.NewGuid().ToString(), true));
            dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL         ", codigoFilial));
            dq.AddColumnItem(new PairColumnValue("VENDEDOR              ", codigoVendedor));
            dq.AddColumnItem(new PairColumnValue("GERENTE               ", codigoGerente));
            dq.AddColumnItem(new PairColumnValue("AUTORIZACAO           ", autorizacao));
            dq.AddColumnItem(new PairColumnValue("MOTIVO                ", motivo));
            dq.AddColumnItem(new PairColumnValue("MOTIVOPREDEFINIDO     ", motivoPreDefinido));
            dq.AddColumnItem(new PairColumnValue("DATA_HORA             ", DateTime.Now.ToSqlString()));
            // Entries without '#' are not tied to a ticket or order and always get a plain insert.
            if (autorizacao.Contains('#'))
            {
                // This check is case-sensitive, while the desconto and acrescimo checks below
                // compare the lowercased text.
                if (autorizacao.Contains("ticket"))
                {
                    dq.AddColumnItem(new PairColumnValue("ticket", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "")));
                    //Não insere os acrescimos e os descontos para o pedido, pois o mesmo ficará em aberto e no update despertará comportamentos inesperados.
                    if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                        dq.AddWhereItem(new PairColumnValue("ticket", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "")));
                }
                else
                {
                    // The order number is negated before storing; the same negated value is used
                    // as the update filter below so both refer to one row.
                    dq.AddColumnItem(new PairColumnValue("pedido", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "").ToInt32() * -1));
                    //Não insere os acrescimos e os descontos para o pedido, pois o mesmo ficará em aberto e no update despertará comportamentos inesperados.
                    if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                        dq.AddWhereItem(new PairColumnValue("pedido", autorizacao.Substring(autorizacao.IndexOf("#") + 1).Replace(".", "").ToInt32() * -1));
                }
                //Devemos tentar atualizar primeiro, se não afetar linhas insere.
                if (!autorizacao.ToLower().Contains("desconto") && !autorizacao.ToLower().Contains("acrescimo"))
                {
                    // The affected-row count decides the path: zero means no log row exists yet
                    // for this ticket or order, so the same column set is inserted instead.
                    int linhasAfetadas = SqlExecute(dq.UpdateString());
                    if (linhasAfetadas == 0)
                    {
                        //Primeira insert para a loja atual.
                        SqlExecute(dq.InsertString());
                    }
                }
                else
                    SqlExecute(dq.InsertString());
            }
            else
                SqlExecute(dq.InsertString());
        }
        #endregion AcessoGerencial


        #region LicencaIntegrador

        /// <summary>
        /// Checks the license held in parameter B2uLicenca for the current store. It resets
        /// Session["Licenciado"] to false and never sets it back to true, so success shows only as
        /// returning without an exception.
        /// </summary>
        public override void CheckLicencaTrayServiceSAT()
        {
            string licenca = Config.GetSqlParam("B2uLicenca");
            try
            {
                // Cleared before any check, so every failure path leaves the session marked
                // unlicensed.
                Context.Session["Licenciado"] = false;
                // This second manager is used only to read the warning-days parameter; every other
                // query goes through the current instance.
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }
                // The CNPJ comes from FILIAIS joined to LOJAS_VAREJO by the store code; a missing
                // row yields null through the null-conditional call and triggers the exception
                // below.
                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    // These plain exceptions reach the final catch and surface as a
                    // LicenseException with the generic message, the original text kept as inner
                    // exception.
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }
                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                // Any FormatException or CryptographicException raised here is reported below as a
                // badly formatted license.
                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);

                DSKLicense.Validator validador = new DSKLicense.Validator();
                XmlDocument xmlLicenca = new XmlDocument();
                // Parse errors are swallowed, leaving an empty document; it then has no filial
                // nodes, so the app check below rejects the license.
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                // The warning window is set only when the parameter is filled; 7 is the fallback
                // passed to ToInt32.
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                // Any filial whose cnpj text equals the trimmed store CNPJ exactly and whose app
                // text contains the fixed marker makes the license valid for this application; one
                // match is enough.
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("b864c1c4")) appValido = true;
                    }
                }
                // Thrown inside the try, so it also goes through the catch clauses below; the
                // final Exception clause rewraps anything not matched earlier.
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                // The validator receives the still-encrypted license, not the decrypted XML, and
                // checks it against the store CNPJ.
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                // Near expiry becomes a warning type rather than a blocking LicenseException, so
                // callers can tell the two apart by exception type.
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                // Catch-all that gives every remaining failure the same generic message, with the
                // cause kept as inner exception.
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }

        /// <summary>
        /// Same steps as CheckLicencaTrayServiceSAT, including the same app marker, but reads the
        /// license from parameter PDV.Licenca; it also never sets Session["Licenciado"] to true.
        /// </summary>
        public override void CheckLicencaTrayService()
        {
            string licenca = Config.GetSqlParam("PDV.Licenca");
            try
            {
                Context.Session["Licenciado"] = false;
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }
                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }
                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);

                DSKLicense.Validator validador = new DSKLicense.Validator();
                XmlDocument xmlLicenca = new XmlDocument();
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("b864c1c4")) appValido = true;
                    }
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }

        /// <summary>
        /// Validates the PDV.Licenca license for the store, accepting either of two app markers.
        /// Unlike the two tray variants it caches success in the session, so later calls in the
        /// same session return at once without querying or decrypting again.
        /// </summary>
        public override void CheckLicenca()
        {
            if (Context.Session["Licenciado"].ToBoolean())
                return;

            string licenca = Config.GetSqlParam("PDV.Licenca");
            try
            {
                // Reset before revalidating, so an exception from any step below leaves the
                // session unlicensed.
                Context.Session["Licenciado"] = false;
                Manager manager = new Manager(HttpContext.Current);
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                {
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");
                }

                string cgc_cpf = SqlQueryUniq(string.Format("SELECT F.CGC_CPF FROM FILIAIS F JOIN LOJAS_VAREJO LV ON LV.FILIAL = F.FILIAL WHERE LV.CODIGO_FILIAL = '{0}'", Config.CodLoja.Replace("'", "''")))?.ToString().Trim();

                if (string.IsNullOrWhiteSpace(cgc_cpf))
                {
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");
                }

                string dias = manager.Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA")?.ToString();

                DSKLicense.Validator validador = new DSKLicense.Validator();
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                string licencaDecript = DSKLicense.Validator.Decriptar(licenca);
                XmlDocument xmlLicenca = new XmlDocument();
                try
                {
                    xmlLicenca.LoadXml(licencaDecript);
                }
                catch { };
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);
                XmlNodeList filiais = xmlLicenca.GetElementsByTagName("filial");
                bool appValido = false;
                for (int i = 0; i < filiais.Count; i++)
                {
                    XmlNode Filial = filiais.Item(i);
                    if (cgc_cpf == Filial["cnpj"].InnerText)
                    {
                        if (Filial["app"] != null)
                            if (Filial["app"].InnerText.Contains("949a9296") || Filial["app"].InnerText.Contains("dc4404ff")) appValido = true;
                    }
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");
                validador.Content = licenca;
                validador.ValidarLicenca(cgc_cpf);
                // Reached only when ValidarLicenca did not throw; a near-expiry warning skips this
                // line, so such sessions repeat the full check on each call.
                Context.Session["Licenciado"] = true;
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                e.HelpLink = "0";  //Licenca proxima da expiração
                throw new LicenseWarningException(e.Message, e);
            }
            catch (DSKLicense.Validator.eExpiredDate e)
            {
                e.HelpLink = "1";  //Licenca expirada
                throw new LicenseException("A licença de utilização do sistema expirou.", e);
            }
            catch (DSKLicense.Validator.eInvalidLicense e)
            {
                throw new LicenseException("Esta loja precisa ativar o seu licenciamento", e);
            }
            catch (DSKLicense.Validator.eNotAllowedCNPJ e)
            {
                throw new LicenseException(e.Message, e);
            }
            catch (FormatException ex)
            {
                throw new LicenseException("O formato da licença não está correto", ex);
            }
            catch (System.Security.Cryptography.CryptographicException ec)
            {
                throw new LicenseException("O formato da licença não está correto", ec);
            }
            catch (Exception eg)
            {
                throw new LicenseException("Ocorreu uma exceção ao validar a licença", eg);
            }

        }
        #endregion

        /// <summary>
        /// Builds the query for active sellers of the current store, meaning no deactivation date
        /// or one not yet passed, joined to LOJAS_VAREJO to add FILIAL. With a non-blank search
        /// text the query is wrapped in a subselect filtered by LIKE over the code, full name and
        /// nickname joined together.
        /// </summary>
        private string GetQueryAll(string chaves)
        {
            string sql = string.Format(@"SELECT A.*, B.FILIAL
                        from LOJA_VENDEDORES A
                            join LOJAS_VAREJO B on A.CODIGO_FILIAL = B.CODIGO_FILIAL
                        where A.CODIGO_FILIAL = '{0}' and (DATA_DESATIVACAO is null or DATA_DESATIVACAO >= getdate())", Config.CodLoja?.Replace("'", "''"));

            string keys = string.Empty;
            if (!string.IsNullOrWhiteSpace(chaves))
                keys += string.Format(@" and vendedor + coalesce(nome_vendedor, '') + coalesce(vendedor_apelido, '') like '{0}'", chaves.ToSqlSearchKey());

            if (!string.IsNullOrWhiteSpace(keys))
                sql = string.Format(@"select * from ({0}) as a where {1}", sql, keys.Substring(5));
            return sql;
        }
        /// <summary>
        /// Returns the first seller from GetQueryAll with IndicaGerente taken from
        /// ACESSO_GERENCIAL, or null when nothing matches; the query has no ORDER BY, so with
        /// several matches the database decides which row is first.
        /// </summary>
        protected override entities.Vendedor GetUsuario(string chaves)
        {
            TableControl tabela = SqlQuery(GetQueryAll(chaves));
            return tabela.DataTable.Select().ToList().Select(_item => new entities.Vendedor
            {
                Codigo = _item["VENDEDOR"]?.ToString()?.TrimEnd(),
                Nome = _item["VENDEDOR_APELIDO"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NOME_VENDEDOR"]?.ToString()?.TrimEnd(),
                IndicaGerente = _item["ACESSO_GERENCIAL"].ToBoolean()
            }).ToList().FirstOrDefault();
        }


    }
}
