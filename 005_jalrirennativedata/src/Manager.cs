/*
 * Builds the native layer's session objects and answers manager checks, authorization logging and
 * licence checks directly from the native tables, using the base class's SqlQuery, SqlQueryUniq
 * and SqlExecute helpers. Seller lookups share one query text, QueryVendedor. ValidaGerente and
 * GetUsuario wrap it in a subselect, filter it by store and login, and map the rows with
 * ConvertVendedor. The licence checks need Config.CodLoja, so CreateConfig must have run for the
 * session first. CheckLicenca caches a success in Session["Licenciado"], and ValidarLicenca resets
 * that flag to false on every call.
 */
using jalriren.data;
using jalriren.data.Data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Xml;

namespace jalriren.nativedata
{
    /// <summary>
    /// Manager da base nativa: cria Config, Pedido e Pagamento desta camada na sessão e faz, nas
    /// tabelas nativas, a validação de gerente, o log de autorização e a verificação da licença.
    /// O que é comum às duas camadas está em jalriren.data.Data.Manager.
    /// </summary>
    public class Manager : jalriren.data.Data.Manager
    {
        /// <summary>
        /// Binds to HttpContext.Current, the context of the request running on this thread.
        /// </summary>
        public Manager()
            : this(HttpContext.Current)
        {
        }

        public Manager(HttpContext pContext)
            : base(pContext)
        {
        }

        public override void CreateConfig()
        {
            // Fills only the session keys that are still empty, so calling this on every request
            // keeps the objects the session already holds.
            if (_mContext.Session["Terminal"] == null)
                _mContext.Session["Terminal"] = new Config(this);
            if (_mContext.Session["Pedido"] == null)
                _mContext.Session["Pedido"] = new Pedido(this);
            if (_mContext.Session["Payment"] == null)
                _mContext.Session["Payment"] = new Pagamento(this);
        }

        public override void RecreateConfig()
        {
            // Unlike CreateConfig, this always replaces all three session objects, so the session
            // no longer sees the previous terminal, order and payment state.
            _mContext.Session["Terminal"] = new Config(this);
            _mContext.Session["Pedido"] = new Pedido(this);
            _mContext.Session["Payment"] = new Pagamento(this);
        }

        #region AcessoGerencial

        private string QueryVendedor
        {
            get
            {
                // Returns active sellers (Seller.Active = 1) with code, names, manager flag, store
                // and stored password. Callers wrap it as a subselect so their filters can use
                // these aliases.
                return @"select
                        [Codigo] = a.[Contato.Codigo],
                        [Nome] = a.[Contato.Nome],
                        [NomeCompleto] = c.[NomeCompleto],
                        [PossuiAcessoGerencial] = a.[PossuiAcessoGerencial],
                        [CodigoLoja] = a.[Filial.CodigoLoja],
                        [Password] = s.[Password]
                    from [CVendedor] a (nolock)
                        join [CContato] c (nolock) on c.[ID] = a.[Contato.ID]
                        join [Seller] s (nolock) on s.[ID] = a.[Contato.ID]
                    where s.[Active] = 1";
            }
        }

        private static List<entities.Vendedor> ConvertVendedor(TableControl source)
        {
            // DBNull columns become empty strings through ToString, and TrimEnd drops trailing
            // spaces. The store and password columns are read by the query but never copied into
            // the entity.
            return source.DataTable.Select().ToList().Select(_item => new entities.Vendedor
            {
                Codigo = _item["Codigo"]?.ToString()?.TrimEnd(),
                Nome = _item["Nome"]?.ToString()?.TrimEnd(),
                NomeCompleto = _item["NomeCompleto"]?.ToString()?.TrimEnd(),
                IndicaGerente = _item["PossuiAcessoGerencial"].ToBoolean()
            }).ToList();
        }

        public override entities.Vendedor ValidaGerente(string gerente, string codLoja, string senha)
        {
            // Matches a seller by code or name in the given store, only among sellers with manager
            // access. The password is accepted when the stored value equals senha passed through
            // ToSHA1, or when SQL Server's pwdcompare accepts senha against the stored value. The
            // result is the first match, or null, so a wrong password and an unknown manager look
            // the same to the caller.
            var qry = $@"select * from ({QueryVendedor}) as sub
                where [CodigoLoja] = @codLoja
                    and [PossuiAcessoGerencial] = 1
                    and ([Codigo] = @gerente or [Nome] = @gerente)
                    and ([Password] = @senhaSHA1 or pwdcompare(@senha, [Password]) = 1)";

            return ConvertVendedor(SqlQuery(qry,
                new PairColumnValue("@codLoja", codLoja),
                new PairColumnValue("@gerente", gerente),
                new PairColumnValue("@senha", senha),
                new PairColumnValue("@senhaSHA1", senha?.ToSHA1()))).FirstOrDefault();
        }

        /// <summary>
        /// Na base nativa o perfil de gerente é o acesso gerencial do vendedor.
        /// </summary>
        public override entities.Vendedor ValidaGerenteComParamPerfil(string gerente, string codLoja, string senha)
        {
            return ValidaGerente(gerente, codLoja, senha);
        }

        public override void SaveLogAutorizacao(string codigoFilial, string codigoVendedor, string codigoGerente,
                                        string autorizacao, string motivo, string motivoPreDefinido)
        {
            // Writes one row per authorization, with a new GUID as ID and the web server's local
            // clock in DATA_HORA.
            DataQuery dq = new DataQuery("LOJA_AUTORIZACAO_LOG");
            dq.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid().ToString(), true));
            dq.AddColumnItem(new PairColumnValue("CODIGO_FILIAL", codigoFilial));
            dq.AddColumnItem(new PairColumnValue("VENDEDOR", codigoVendedor));
            dq.AddColumnItem(new PairColumnValue("GERENTE", codigoGerente));
            dq.AddColumnItem(new PairColumnValue("AUTORIZACAO", autorizacao));
            dq.AddColumnItem(new PairColumnValue("MOTIVO", motivo));
            dq.AddColumnItem(new PairColumnValue("MOTIVOPREDEFINIDO", motivoPreDefinido));
            dq.AddColumnItem(new PairColumnValue("DATA_HORA", DateTime.Now));
            SqlExecute(dq.InsertString());
        }

        protected override entities.Vendedor GetUsuario(string chaves)
        {
            // Looks up a seller by code or name in the session store (Config?.CodLoja) with no
            // password check. Returns null when nothing matches.
            var qry = $@"select * from ({QueryVendedor}) as sub
                where [CodigoLoja] = @codLoja
                    and ([Codigo] = @login or [Nome] = @login)";

            return ConvertVendedor(SqlQuery(qry,
                new PairColumnValue("@codLoja", Config?.CodLoja),
                new PairColumnValue("@login", chaves))).FirstOrDefault();
        }

        #endregion AcessoGerencial

        #region LicencaIntegrador

        public override void CheckLicencaTrayServiceSAT()
        {
            // The tray-service checks pass a single application code and, unlike CheckLicenca,
            // never mark the session as licensed, so every call validates again.
            ValidarLicenca("b864c1c4");
        }

        public override void CheckLicencaTrayService()
        {
            ValidarLicenca("b864c1c4");
        }

        public override void CheckLicenca()
        {
            // A success recorded earlier in the session skips validation. A failed check leaves
            // the flag false, so the next call tries again.
            if (Context.Session["Licenciado"].ToBoolean())
                return;

            // A licence for either of the two application codes is enough.
            ValidarLicenca("949a9296", "dc4404ff");
            Context.Session["Licenciado"] = true;
        }

        /// <summary>
        /// Valida a licença gravada (POS.Licenca) para o CNPJ da loja e um dos aplicativos informados.
        /// </summary>
        private void ValidarLicenca(params string[] aplicativos)
        {
            try
            {
                // Cleared before any work, so that any exception leaves the session marked as
                // unlicensed.
                Context.Session["Licenciado"] = false;
                if (string.IsNullOrWhiteSpace(Config.CodLoja))
                    throw new Exception("Código da Loja não encontrado. Verifique parâmetro de código da Loja.");

                string licenca = Config.GetSqlParam("POS.Licenca");
                // Reads the store's federal identity with '.', '/' and '-' removed; for example,
                // '12.345.678/0001-90' becomes '12345678000190'. It must equal the cnpj text in
                // the licence exactly.
                string cnpj = SqlQueryUniq(@"select replace(replace(replace(a.FederalIdentity, '.', ''), '/', ''), '-', '')
                                        from BusinessPartner a
                                            join Object a1 on a1.ID = a.ID
                                            join BusinessUnit b on b.ID = a.ID
                                        where a1.Code = @codLoja", new PairColumnValue("@codLoja", Config.CodLoja))?.Trim();
                if (string.IsNullOrWhiteSpace(cnpj))
                    throw new Exception("CNPJ da Loja não encontrado. Verifique cadastro de Filial e parâmetro de código da Loja.");

                DSKLicense.Validator validador = new DSKLicense.Validator();
                // NumDias is set only when the parameter is filled, with 7 passed to ToInt32 as
                // its default.
                string dias = Config.GetSqlParam("PKT_AVISO_DIAS_LICENCA");
                if (!string.IsNullOrWhiteSpace(dias))
                    validador.NumDias = dias.ToInt32(7);

                // With XmlResolver set to null, loading never fetches external resources. A
                // licence that fails to decrypt or parse leaves the document empty, no filial node
                // is found, and the check below throws LicenseException.
                XmlDocument xmlLicenca = new XmlDocument { XmlResolver = null };
                try
                {
                    xmlLicenca.LoadXml(DSKLicense.Validator.Decriptar(licenca));
                }
                catch { }

                bool appValido = false;
                foreach (XmlNode filial in xmlLicenca.GetElementsByTagName("filial"))
                {
                    var app = filial["app"]?.InnerText;
                    // A node counts when its cnpj matches and its app text contains any requested
                    // code as a substring. Every node is scanned, and one match is enough.
                    if (cnpj == filial["cnpj"]?.InnerText && app != null && aplicativos.Any(a => app.Contains(a)))
                        appValido = true;
                }
                if (!appValido)
                    throw new LicenseException("Licenca nao valida para este aplicativo");

                // The validator tests the licence itself for this CNPJ only after the application
                // check passes. The handlers below turn its exceptions into
                // LicenseWarningException or LicenseException.
                validador.Content = licenca;
                validador.ValidarLicenca(cnpj);
            }
            catch (DSKLicense.Validator.eNearExpiredDate e)
            {
                // A licence near expiry becomes a warning rather than a failure. The HelpLink tag
                // lets callers tell this case apart from the expired one.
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
            catch (LicenseException)
            {
                // Rethrown unchanged so the application-mismatch message is not rewrapped by the
                // final handler. The plain exceptions for a missing store code or CNPJ do reach
                // that handler and arrive as its inner exception.
                throw;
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
    }
}
