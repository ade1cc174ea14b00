/*
 * Serves the customer screens and their JSON endpoints. View actions return bare views. The data
 * actions build a ClienteService (or a MarcaService) for SistemaCore.Instance.ContaAtual, make one
 * lookup or save, and wrap the outcome in a JsonResponse with Itens, DataType and Success.
 * Failures are caught inside each data action and usually become the generic
 * Resources.resources.Erro message, but the two sales queries return the exception text instead.
 * GetAll and Count build the same Filter<Cliente> parameters from the search form, so the list
 * page and its total agree; AbsoluteInicio and AbsoluteFim first widen the last-purchase dates to
 * whole days.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using jalriren.app.Helper;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core;
using Cliente = jalriren.entities.Cliente;

namespace jalriren.app.Controllers
{
    [Authorize]
    public class ClienteController : Controller
    {
        public virtual ActionResult Index()
        {
            return View();
        }

        public ActionResult Add()
        {
            return View();
        }

        public ActionResult Detail()
        {
            return View();
        }

        public ActionResult Edit()
        {
            return View();
        }

        public ActionResult Consulta()
        {
            return View();
        }

        public ActionResult ConsultaDetail()
        {
            return View();
        }

        /// <summary>
        /// Saves the loyalty flag through jalriren.biz.Cliente.SetParticipaFidelidade, using only
        /// the customer code and the posted participa value. The response item is the object
        /// returned by Now.Cliente, with Fidelidade set in memory to that same value.
        /// </summary>
        [HttpPost]
        public ActionResult SetParticipaFidelidade(string codigo, bool participa)
        {
            var response = new JsonResponse();

            var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);

            try
            {
                var cliente = Now.Cliente(codigo);
                cliente.Fidelidade = participa;

                var clienteSalvar = new Cliente()
                {
                    Codigo = cliente.Codigo,
                    CPF = cliente.CPF,
                    Email = cliente.Email,
                    Aniversario = cliente.Aniversario,
                    Fidelidade = cliente.Fidelidade,
                    UltimaCompra = cliente.UltimaCompra,
                };
                jalriren.biz.Cliente.SetParticipaFidelidade(clienteSalvar.Codigo, participa);

                response.Itens.Add(cliente);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Returns the customer, and puts in response.Data the carousel images that
        /// CarouselImageLoaderService finds for this customer's name and CPF. The folder is given
        /// twice: as a physical path resolved by MapPath and as the site-relative URL prefix.
        /// AllowGet lets the page fetch it by GET.
        /// </summary>
        [HttpPost]
        public ActionResult Get(string codigocliente)
        {
            JsonResponse response = new JsonResponse();

            try
            {
                var cliente = Now.Cliente(codigocliente);
                
                var caruselImageLoader = new CarouselImageLoaderService().Get(cliente.Nome, cliente.CPF, HttpContext.Server.MapPath("~/Content/carousel/ClientesAniversariantes/"), "/Content/carousel/ClientesAniversariantes/", "clientesAniversariantes");
                response.Data = caruselImageLoader;

                response.Itens.Add(cliente);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Reads the customer from InMemoryCollection.Clientes rather than from a service, then
        /// marks brands in the full MarcaService list according to the characters of the customer's
        /// HashPromocao.
        /// </summary>
        public ActionResult GetClienteMarca(string codigocliente)
        {
            JsonResponse response = new JsonResponse();

            var marcaService = new MarcaService(SistemaCore.Instance.ContaAtual);

            try
            {
                List<entities.Marca> marcas = marcaService.GetListMarca();
                var cliente = jalriren.app.InMemory.InMemoryCollection.Clientes.FirstOrDefault(a => a.Codigo == codigocliente);

                // A customer without a hash is treated as "00000", and that value is assigned onto
                // the object taken from the in-memory collection.
                if (cliente.HashPromocao == null)
                {
                    cliente.HashPromocao = "00000";
                }
                // Each character is read as a digit and compared with Marca.Ordem by its value,
                // not by its position in the hash. For "10100", the two '1's select the brands
                // with Ordem 1 (Selected true, wide col-md-4), and the three '0's unselect those
                // with Ordem 0 (narrow col-xs-4 col-md-2). All other brands keep the values
                // MarcaService returned.
                foreach (var codigomarca in cliente.HashPromocao.ToCharArray())
                {
                    // A character that is not a digit makes Convert.ToInt16 throw; the empty catch
                    // skips that character and moves on to the next one.
                    try
                    {
                        if (Convert.ToInt16(codigomarca + "") == 1)
                        {
                            marcas.Where(a => a.Ordem == Convert.ToInt16(codigomarca + "")).ToList().ForEach(a => { a.Selected = true; a.Size = "col-md-4"; });
                        }
                        else
                        {
                            marcas.Where(a => a.Ordem == Convert.ToInt16(codigomarca + "")).ToList().ForEach(a => { a.Selected = false; a.Size = "col-xs-4 col-md-2"; });
                        }
                    }
                    catch
                    {

                    }
                }

                // The whole brand list is added as a single item, so the client reads Itens[0] as
                // the array.
                response.Itens.Add(marcas);
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Passes every filter through as posted, with strings still unparsed, to
        /// ClienteService.GetVendasCliente. Success is set before the call, so it ends false only
        /// if the call throws; in that case the exception's own message is returned, not the
        /// generic error.
        /// </summary>
        [HttpPost]
        public ActionResult GetVendasCliente(DateTime? dataCadastro, DateTime? dataInicio, DateTime? dataFim, string nome, string cpf, string telefone, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias)
        {
            JsonResponse response = new JsonResponse();
            var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);

            try
            {
                response.Success = true;
                response.Itens.Add(clienteService.GetVendasCliente(dataCadastro, dataInicio, dataFim, nome, cpf, telefone, colecao, mes, valorMinimo, qtdeMinima, grupo, numeroDias));
            }
            catch (Exception e)
            {
                response.Success = false;
                response.AddMessage(e.Message, MessageType.error);
            }

            return Json(response);
        }

        /// <summary>
        /// Takes the same filters as GetVendasCliente, for one customer, but parses them here.
        /// colecao, mes, grupo and codigoCliente are fully URL-decoded. The numeric strings become
        /// 0 only when exactly empty; any other text goes to float.Parse or int.Parse under the
        /// current culture, and a parse error comes back as the exception message. It has no
        /// HttpPost attribute, yet Json without AllowGet makes MVC refuse to write the result for a
        /// GET.
        /// </summary>
        public ActionResult GetDetalhesVendaCliente(DateTime? dataInicio, DateTime? dataFim, string colecao, string mes, string valorMinimo, string qtdeMinima, string grupo, string numeroDias, string codigoCliente)
        {
            JsonResponse response = new JsonResponse();
            var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);

            try
            {
                response.Success = true;

                response.Itens.Add(clienteService.GetDetalhesVendasCliente(dataInicio, dataFim, DecodeUrlString(colecao), DecodeUrlString(mes), valorMinimo != "" ? float.Parse(valorMinimo) : 0, qtdeMinima != "" ? int.Parse(qtdeMinima) : 0, DecodeUrlString(grupo), numeroDias != "" ? int.Parse(numeroDias) : 0, DecodeUrlString(codigoCliente)));
            }
            catch (Exception e)
            {
                response.Success = false;
                response.AddMessage(e.Message, MessageType.error);
            }

            return Json(response);
        }

        /// <summary>
        /// Unescapes repeatedly until the text stops changing, so values encoded more than once
        /// come out plain. "%2541" becomes "%41" on the first pass and "A" on the second; the third
        /// pass returns "A" unchanged, which ends the loop. A string with no escapes takes one pass
        /// and is returned as is; a null argument makes Uri.UnescapeDataString throw, and the
        /// caller's catch reports it.
        /// </summary>
        private static string DecodeUrlString(string url)
        {
            string newUrl;
            while ((newUrl = Uri.UnescapeDataString(url)) != url)
                url = newUrl;
            return newUrl;
        }


        /// <summary>
        /// Looks the CPF up through Now.Cliente and sets Success true only when the returned object
        /// has a null CPF. A result that carries a CPF, or any exception, gives false; only the
        /// exception case adds a message.
        /// </summary>
        [HttpPost]
        public ActionResult ValidaCpf(string cpf)
        {
            var response = new JsonResponse();

            try
            {
                var _cliente = Now.Cliente(cpf);

                if (_cliente.CPF == null)
                {
                    response.Success = true;
                }
                else
                {
                    response.Success = false;
                }

            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Sends a Cliente holding only the posted code to ClienteService.ValidarCpfECnpj, and
        /// returns whatever customer object comes back.
        /// </summary>
        [HttpPost]
        public ActionResult ValidarCpfECnpj(string codigo)
        {
            var response = new JsonResponse();

            try
            {
                var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);
                var cliente = clienteService.ValidarCpfECnpj(new Cliente() { Codigo = codigo });

                response.Itens.Add(cliente);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Save passes the posted customer to SalvarCliente, and Update below passes it to
        /// AtualizarCliente; each returns the customer object the service gives back.
        /// </summary>
        [HttpPost]
        public ActionResult Save(Cliente item)
        {
            var response = new JsonResponse();

            try
            {
                var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);
                var _cliente = clienteService.SalvarCliente(item);

                response.Itens.Add(_cliente);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        [HttpPost]
        public ActionResult Update(Cliente item)
        {
            var response = new JsonResponse();

            try
            {
                var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);
                var _cliente = clienteService.AtualizarCliente(item);

                response.Itens.Add(_cliente);
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Feeds the add/edit form. A null code or the placeholder "0000000000" skips the lookup,
        /// and a code for which ClienteService.Get returns null ends up on the same path. In those
        /// cases a blank customer from jalriren.biz.Cliente.PrepareNew receives the Masculino and
        /// Solteiro defaults, which an existing customer never gets.
        /// </summary>
        [HttpPost]
        public ActionResult PrepareNew(string codigocliente)
        {
            var response = new JsonResponse();

            try
            {
                var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);
                var cliente = (codigocliente == "0000000000" || codigocliente == null) ? null : clienteService.Get(codigocliente);

                if (cliente == null)
                {
                    cliente = jalriren.biz.Cliente.PrepareNew();

                    cliente.Genero = Genero.Masculino;
                    cliente.EstadoCivil = EstadoCivil.Solteiro;
                }

                // Null address and phone objects are replaced by empty ones for new and loaded
                // customers alike, so the form always has objects to bind. The cell-phone
                // placeholder is typed Celular; the other phone keeps its default type.
                if (cliente.Endereco == null)
                    cliente.Endereco = new Endereco();


                if (cliente.Celular == null)
                    cliente.Celular = new Telefone() { Tipo = TipoTelefone.Celular };

                if (cliente.Telefone == null)
                    cliente.Telefone = new Telefone();

                // Bundles the customer, the lookup lists (services, marital states, sexes) and the
                // account's default area code into one anonymous item.
                response.Itens.Add(new { Cliente = cliente, Services = ServiceHelper.GetServices(), EstadoCivils = CategoriasHelper.GetEstadoCivil(), Sexos = CategoriasHelper.GetSexo(), DefaultTelefoneDDD = SistemaCore.Instance.ContaAtual.Setup.DefaultTelefoneDDD });
                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Adds each filter only when it is posted non-empty. The CPF loses its dots, dashes and
        /// slashes, so "111.222.333-44" is sent as "11122233344". Gender is sent as its enum
        /// number, and the purchase bounds are widened to whole days and sent as round-trip "o"
        /// strings.
        /// </summary>
        [HttpPost]
        public ActionResult GetAll(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte, string sortexpression, int skip, int take)
        {
            var response = new JsonResponse();

            try
            {
                ClienteService service = new ClienteService(SistemaCore.Instance.ContaAtual);

                var filter = new Filter<Cliente>();

                filter.Started = true;
                filter.SortExpression = String.IsNullOrEmpty(sortexpression) ? "" : sortexpression;

                if (!String.IsNullOrEmpty(chaves)) filter.Attributes.Add(new Parameter { Key = "Chaves", Value = chaves });

                if (!String.IsNullOrEmpty(codigocliente)) filter.Attributes.Add(new Parameter { Key = "Codigo", Value = codigocliente });
                if (!String.IsNullOrEmpty(cpf)) filter.Attributes.Add(new Parameter { Key = "Cpf", Value = cpf.Replace(".", "").Replace("-", "").Replace("/", "") });
                if (!String.IsNullOrEmpty(fone)) filter.Attributes.Add(new Parameter { Key = "Fone", Value = fone });
                if (genero != null) filter.Attributes.Add(new Parameter { Key = "Genero", Value = ((int)genero).ToString() });
                if (ultimaCompraDe != null) filter.Attributes.Add(new Parameter { Key = "UltimaCompraDe", Value = AbsoluteInicio(ultimaCompraDe.Value).ToString("o") });
                if (ultimaCompraAte != null) filter.Attributes.Add(new Parameter { Key = "UltimaCompraAte", Value = AbsoluteFim(ultimaCompraAte.Value).ToString("o") });
                if (mesAniversario != null) filter.Attributes.Add(new Parameter { Key = "MesAniversario", Value = mesAniversario.ToString() });

                if (idadeDe != null) filter.Attributes.Add(new Parameter { Key = "IdadeDe", Value = idadeDe.ToString() });
                if (idadeAte != null) filter.Attributes.Add(new Parameter { Key = "IdadeAte", Value = idadeAte.ToString() });

                var result = service.GetAll(skip, take, filter);

                // The page of customers replaces Itens, so each customer is its own item.
                response.Itens = result.Itens;
                response.DataType = "Model";
                response.Success = true;
            }
            catch
            {
                response.Message = Resources.resources.Erro;
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Truncates to midnight at the start of the same day, dropping the time and any fraction,
        /// so 14:30:15.500 becomes 00:00:00. The new value has DateTimeKind.Unspecified, so its "o"
        /// string carries no offset.
        /// </summary>
        public DateTime AbsoluteInicio(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 00, 00, 00);
        }

        /// <summary>
        /// Moves to 23:59:59 of the same day with no fraction of a second, so a bound given as
        /// 08:00 on some day becomes that day's 23:59:59. Kind is Unspecified, as in
        /// AbsoluteInicio.
        /// </summary>
        public DateTime AbsoluteFim(DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
        }

        /// <summary>
        /// Builds the same parameters as GetAll, minus the sort, passes skip and take as 0, and
        /// reads only result.Count. A filter added to one action has to be added to the other for
        /// the total to match the list.
        /// </summary>
        [HttpPost]
        public ActionResult Count(string chaves, string codigocliente, string cpf, string fone, Genero? genero, DateTime? ultimaCompraDe, DateTime? ultimaCompraAte, int? mesAniversario, int? idadeDe, int? idadeAte)
        {
            var response = new JsonResponse();

            try
            {
                ClienteService service = new ClienteService(SistemaCore.Instance.ContaAtual);

                var filter = new Filter<Cliente>();

                filter.Started = true;

                if (!String.IsNullOrEmpty(chaves)) filter.Attributes.Add(new Parameter { Key = "Chaves", Value = chaves });

                if (!String.IsNullOrEmpty(codigocliente)) filter.Attributes.Add(new Parameter { Key = "Codigo", Value = codigocliente });
                if (!String.IsNullOrEmpty(cpf)) filter.Attributes.Add(new Parameter { Key = "Cpf", Value = cpf.Replace(".", "").Replace("-", "").Replace("/", "") });
                if (!String.IsNullOrEmpty(fone)) filter.Attributes.Add(new Parameter { Key = "Fone", Value = fone });
                if (genero != null) filter.Attributes.Add(new Parameter { Key = "Genero", Value = ((int)genero).ToString() });
                if (ultimaCompraDe != null) filter.Attributes.Add(new Parameter { Key = "UltimaCompraDe", Value = AbsoluteInicio(ultimaCompraDe.Value).ToString("o") });
                if (ultimaCompraAte != null) filter.Attributes.Add(new Parameter { Key = "UltimaCompraAte", Value = AbsoluteFim(ultimaCompraAte.Value).ToString("o") });
                if (mesAniversario != null) filter.Attributes.Add(new Parameter { Key = "MesAniversario", Value = mesAniversario.ToString() });
                if (idadeDe != null) filter.Attributes.Add(new Parameter { Key = "IdadeDe", Value = idadeDe.ToString() });
                if (idadeAte != null) filter.Attributes.Add(new Parameter { Key = "IdadeAte", Value = idadeAte.ToString() });

                var result = service.GetAll(0, 0, filter);

                response.Itens.Add(new { Total = result.Count });
                response.DataType = "Model";
                response.Success = true;
            }
            catch
            {
                response.Message = Resources.resources.Erro;
                response.Success = false;
            }

            return Json(response);
        }

        /// <summary>
        /// Searches only by the Chaves key and labels the page as a "List"; with an empty key the
        /// filter has no attributes at all.
        /// </summary>
        [HttpPost]
        public ActionResult GetByCliente(string chave, int skip, int take)
        {
            JsonResponse response = new JsonResponse();

            try
            {
                var service = new ClienteService(SistemaCore.Instance.ContaAtual);

                var filter = new Filter<Cliente>();

                filter.Started = true;

                if (!String.IsNullOrEmpty(chave)) filter.Attributes.Add(new Parameter() { Key = "Chaves", Value = chave });

                var result = service.GetAll(skip, take, filter);

                response.Itens = result.Itens;
                response.DataType = "List";
                response.Success = true;

            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);

        }

        /// <summary>
        /// Uses the same single-key filter, but through ClienteService.GetTop, which takes a count
        /// and no offset. Like GetDetalhesVendaCliente it has no HttpPost, and Json without
        /// AllowGet refuses GET requests.
        /// </summary>
        public ActionResult GetTopCliente(string chave, int take)
        {
            JsonResponse response = new JsonResponse();

            try
            {
                var service = new ClienteService(SistemaCore.Instance.ContaAtual);

                var filter = new Filter<Cliente>();
                filter.Started = true;

                if (!String.IsNullOrEmpty(chave)) filter.Attributes.Add(new Parameter() { Key = "Chaves", Value = chave });

                var result = service.GetTop(take, filter);

                response.Itens = result.Itens;
                response.DataType = "List";
                response.Success = true;

            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }

            return Json(response);

        }
        /// <summary>
        /// Loads the customer whose code is the account setup's ClienteFinal and wraps it as {
        /// Cliente }, so the client reads Itens[0].Cliente; AllowGet lets it be fetched by GET.
        /// </summary>
        public ActionResult GetClientePadraoVenda()
        {
            JsonResponse response = new JsonResponse();
            var clienteService = new ClienteService(SistemaCore.Instance.ContaAtual);


            try
            {
                var cliente = Now.Cliente(SistemaCore.Instance.ContaAtual.Setup.ClienteFinal);

                response.Itens.Add(new
                {
                    Cliente = cliente
                });

                response.DataType = "Model";
                response.Success = true;
            }
            catch (Exception e)
            {
                response.AddMessage(Resources.resources.Erro, MessageType.error);
                response.Success = false;
            }
            return Json(response, JsonRequestBehavior.AllowGet);
        }

    }

}
