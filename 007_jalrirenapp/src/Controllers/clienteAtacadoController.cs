/*
 * Handles wholesale client records. Four actions render views, and the rest each create a
 * clienteAtacadoBe and forward lookups, validation, saving and searching to it, mostly wrapping
 * results with DirectResponseHelper.Response through this.Direct. Client codes from the request
 * are left-padded with zeros to nine characters before a single-client lookup. Search actions turn
 * null text filters into empty strings before calling the business layer. Save and Update read the
 * client back by its code after a successful write, so the response holds the stored record.
 * GetByCliente and GetTopCliente send a plain object with identity, Result and Total instead of
 * the helper's wrapper.
 */
using System;
using System.Linq;
using jalriren.entities;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using jalriren.services.core;
using Cliente = jalriren.entities.Cliente;

using System.Net.Mail;
using System.Net;
using System.Xml.Serialization;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Security;

namespace jalriren.app.Controllers {
    /// <summary>
    /// Class-level attribute: every action requires an authenticated user.
    /// </summary>
    [Authorize]
    public class clienteAtacadoController : Controller {

        
        #region Navegation
        
        /// <summary>
        /// The view actions return their views with no model; Index is virtual, so a derived
        /// controller can replace it.
        /// </summary>
        public virtual ActionResult Index() {
            return View();
        }
        
        public ActionResult Add() {
            return View();
        }

        public ActionResult Detail() {
            return View();
        }

        public ActionResult Edit() {
            return View();
        }

        #endregion

        #region Client Server Methods

        /// <summary>
        /// Blank or whitespace codes are rejected before any lookup. Codes are padded to nine
        /// characters with leading zeros, so "123" is looked up as "000000123"; a code of nine or
        /// more characters is used as is.
        /// </summary>
        [HttpPost]
        public ActionResult Get(string codigocliente) {
            var be = new clienteAtacadoBe();

            if (string.IsNullOrWhiteSpace(codigocliente))
                return this.Direct( DirectResponseHelper.Response(null, false, "Informe um Código de Cliente!"));

            var cliente = be.GetCliente(codigocliente.PadLeft(9,'0'));

            if (cliente != null)
                return this.Direct(DirectResponseHelper.Response(new { cliente = cliente, isValid = true }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer os dados do Cliente"));

        }

        /// <summary>
        /// Same checks and padding as Get, through GetClienteMarca. It has no HttpPost attribute,
        /// so GET requests reach it too.
        /// </summary>
        public ActionResult GetClienteMarca(string codigocliente) {
            var be = new clienteAtacadoBe();

            if (string.IsNullOrWhiteSpace(codigocliente))
                return this.Direct(DirectResponseHelper.Response(null, false, "Informe um Código de Cliente!"));

            var cliente = be.GetClienteMarca(codigocliente.PadLeft(9, '0'));

            if (cliente != null)
                return this.Direct(DirectResponseHelper.Response(new { cliente = cliente, isValid = true }));
            else
                return this.Direct(DirectResponseHelper.Response(null, false, "Não foi possível trazer os dados do Cliente"));

        }

        /// <summary>
        /// valorMinimo is parsed with decimal.Parse, which throws on null, empty or non-numeric
        /// text and reads the separator from the server's current culture; nothing here catches
        /// that. Convert.ToInt32 turns a null qtdeMinima into 0 but throws on other non-numeric
        /// text. Item1 holds the sales rows and Item2 the totals.
        /// </summary>
        [HttpPost]
        public ActionResult GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias) {

            var be = new clienteAtacadoBe();

            var data = be.GetVendasClienteXProdutoXVendedor(dataCadastro, dataInicio, dataFim, nome, cpf, telefone
                , colecao, mes, decimal.Parse(valorMinimo), Convert.ToInt32(qtdeMinima), grupo, numeroDias);

            return this.Direct(DirectResponseHelper.Response(new { VendasCliente = data.Item1, VendasClienteTotalizadores = data.Item2, IsValid = true }));
        }

        /// <summary>
        /// Same filters plus codigoCliente, with the same parsing rules. Only Item1 is returned,
        /// under the key funcionarioNome.
        /// </summary>
        public ActionResult GetDetalhesVendaCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias, string codigoCliente) {

            var be = new clienteAtacadoBe();

            var data = be.GetDetalhesVendasClienteXProdutoXVendedor(dataCadastro, dataInicio, dataFim, nome, cpf, telefone
                , colecao, mes, decimal.Parse(valorMinimo), Convert.ToInt32(qtdeMinima), grupo, numeroDias, codigoCliente);

            return this.Direct(DirectResponseHelper.Response(new { funcionarioNome = data.Item1, IsValid = true }));
        }

        /// <summary>
        /// Replaces the entity &amp;amp; with &amp; first, then URL-decodes, so "a&amp;amp;b%20c"
        /// becomes "a&amp;b c". Because the replace runs first, an encoded "%26amp;" decodes to
        /// "&amp;amp;" and stays that way.
        /// </summary>
        private static String DecodeUrlString(string url) {
            string newUrl;
            newUrl = url.Replace("&amp;", "&");
            newUrl = System.Net.WebUtility.UrlDecode(newUrl);
            return newUrl;
        }

        /// <summary>
        /// Delegates the check to the business layer. Both outcomes use the success flag true, and
        /// TypeResult tells them apart.
        /// </summary>
        [HttpPost]
        public ActionResult ValidaCpf(string cpf) {

            var be = new clienteAtacadoBe();

            if (!be.IsValidCPF(cpf))
                return this.Direct(DirectResponseHelper.Response(null, true, "Cliente Inválido! Campo CPF/CNPJ em Branco.", TypeResult.Error));

            return this.Direct(DirectResponseHelper.Response(null, true, "", TypeResult.Success));
        }

        /// <summary>
        /// Checks the trimmed codigo as either a CPF or a CNPJ. codigo must not be null, since
        /// ToString is called on it before the check.
        /// </summary>
        [HttpPost]
        public ActionResult ValidarCpfECnpj(string codigo) {
            var be = new clienteAtacadoBe();

            if (!CpfCnpjValidator.IsValidCpfCnpj(codigo.ToString().Trim()))
                return this.Direct(DirectResponseHelper.Response(null, true
                    , "CPF/CNPJ informado via e-commerce não é válido.", TypeResult.Error));

            return this.Direct(DirectResponseHelper.Response(null, true, "", TypeResult.Success));
        }


        /// <summary>
        /// After a successful save the client is read back by item.Codigo, so Codigo must hold the
        /// stored code once Save returns. An exception is reduced to a generic message without its
        /// text.
        /// </summary>
        [HttpPost]
        public ActionResult Save(Cliente item) {

            var be = new clienteAtacadoBe();

            try {
                var isValid = be.Save(item);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new { cliente = be.GetCliente(item.Codigo), identity = "codigocliente" }, true, null, TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação!"));
            }
        }

        /// <summary>
        /// Same flow as Save, with a confirmation message on success.
        /// </summary>
        [HttpPost]
        public ActionResult Update(Cliente item) {
            var be = new clienteAtacadoBe();

            try {
                var isValid = be.Update(item);

                if (isValid.IsValid)
                    return this.Direct(DirectResponseHelper.Response(new { cliente = be.GetCliente(item.Codigo), identity = "codigocliente" }, true, "Alterações realizadas.", TypeResult.Success));

                return this.Direct(DirectResponseHelper.Response(null, true, isValid.ErrorMessage, TypeResult.Error));
            } catch (Exception exc) {
                return this.Direct(DirectResponseHelper.Response(null, false, "Erro ao executar operação!"));
            }
        }

        /// <summary>
        /// Returns an unsaved client with Codigo "Novo" and empty strings for every text field. The
        /// address, state, city and phone objects are created empty rather than left null, and the
        /// mobile phone is typed Celular.
        /// </summary>
        [HttpPost]
        public ActionResult PrepareNew(string codigocliente) {
            var be = new clienteAtacadoBe();

            var cliente = new Cliente() {
                Codigo = "Novo",
                Nome = "",
                Endereco = new Endereco() { CEP = "",
                Linha1 = "",
                Linha2 = "",
                Linha3 = "",
                Estado = new jalriren.entities.Estado(),
                Cidade = new Cidade(),
                Bairro = "" },
                CPF = "",
                Telefone = new Telefone() { Numero = "" },
                Celular = new Telefone() { Numero = "", Tipo = TipoTelefone.Celular },
                Email = ""
            };

            return this.Direct(DirectResponseHelper.Response(new { cliente = cliente }, true, "", TypeResult.Success));

        }

        /// <summary>
        /// Null cpf, fone and codigocliente become empty strings, and chaves is normalised, before
        /// the search. The business call receives take before skip, the reverse of this method's
        /// parameter order, and its result is sent as is.
        /// </summary>
        [HttpPost]
        public ActionResult GetAll(string chaves, string codigocliente, string cpf, string fone,
            Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, string sortexpression, int skip, int take) {
            var be = new clienteAtacadoBe();

            if ((cpf == null))
                cpf = "";

            if ((fone == null))
                fone = "";

            if ((codigocliente == null))
                codigocliente = "";

            chaves = StringHelper.NormalizeSearch(chaves);

            return this.Direct(be.GetAll(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte, take, skip, sortexpression));
        }

        /// <summary>
        /// Keeps the calendar day and sets the time to 00:00:00. The constructor used returns
        /// DateTimeKind.Unspecified, so the input's Kind is dropped.
        /// </summary>
        public DateTime AbsoluteInicio(DateTime dateTime) {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
        }

        /// <summary>
        /// Sets the time to 23:59:59 with zero milliseconds, so instants within the last second of
        /// the day fall after this bound.
        /// </summary>
        public DateTime AbsoluteFim(DateTime dateTime) {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
        }

        /// <summary>
        /// Same filter normalisation as GetAll, but returns only the number of matching records,
        /// under total.
        /// </summary>
        [HttpPost]
        public ActionResult Count(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte) {
            var be = new clienteAtacadoBe();

            if ((cpf == null))
                cpf = "";

            if ((fone == null))
                fone = "";

            if ((codigocliente == null))
                codigocliente = "";

            chaves = StringHelper.NormalizeSearch(chaves);

            return this.Direct(DirectResponseHelper.Response(new { total = be.NumberRecordsByName(chaves, codigocliente, cpf, fone, genero, ultimaCompraDe, ultimaCompraAte, mesAniversario, idadeDe, idadeAte), isValid = true }));
        }

        /// <summary>
        /// PagingExtended only carries the total row count here; Result is the page of clients
        /// selected by skip and take.
        /// </summary>
        [HttpPost]
        public ActionResult GetByCliente(string chave, int skip, int take) {
            var be = new clienteAtacadoBe();
            var page = new jalriren.services.core.PagingExtended();

            var query = be.GetByCliente(chave, skip, take);

            page.Total = query.TotalRows;
            var clientes = query.Result;

            return this.Direct(new {
                identity = "codigocliente",
                Result = clientes,
                Total = page.Total
            });
        }

        /// <summary>
        /// Total is the size of the returned list, not the number of all matches.
        /// </summary>
        public ActionResult GetTopCliente(string chave, int take) {
            var be = new clienteAtacadoBe();

            var query = be.GetTopCliente(chave, take);

            var clientes = query.Result;

            return this.Direct(new {
                identity = "codigocliente",
                Result = clientes,
                Total = query.Result.Count()
            });
        }

        /// <summary>
        /// A null first result triggers one more GetClientePadrao call. If that is also null, the
        /// response carries the null client with isValid false and an error message.
        /// </summary>
        public ActionResult GetClientePadraoVenda() {
            var be = new clienteAtacadoBe();
            Cliente cliente;

            cliente = be.GetClientePadrao();
            if (cliente == null)
                cliente = be.GetClientePadrao();
                

            if (cliente != null)
                return this.Direct(DirectResponseHelper.Response(new { cliente = cliente, isValid = true }, true, "", TypeResult.Success));
            else
                return this.Direct(DirectResponseHelper.Response(new { cliente = cliente, isValid = false }, false,
                    "Cliente padrão ainda não informado.", TypeResult.Error));
        }
        #endregion


    }
}
