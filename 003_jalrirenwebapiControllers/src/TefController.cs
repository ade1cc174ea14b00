/*
 * Serves point-of-sale terminals in two roles: a card-payment queue and a receipt print feed.
 * GetTransacao hands a terminal its next queued TEF job, which is a pending sale first, then a
 * pending cancellation, then a finished transaction to sync. GravarConclusao takes back the
 * outcome the terminal reports and writes it through the TEF and TEFCancel business classes.
 * GetImpressao and GetImpressaoPositivo return at most one fiscal document per call, as a list of
 * ObjPrint items built by the static layout methods, and then mark that note as printed.
 * Parameters are read through Config.GetParametro, and several endpoints reload AppSettings first.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using jalriren.biz;
using jalriren.entities;
using jalriren.webapi.Helper;
using System.Data;
using System.IO;
using Newtonsoft.Json;
using NotaFiscal = jalriren.entities.NotaFiscal;
using Config = jalriren.biz.Config;
using TipoPagamento = jalriren.entities.TipoPagamento;

namespace jalriren.webapi.Controllers
{
    /// <summary>
    /// Every action below is routed under the "Tef" prefix, for example POST Tef/GetTransacao, and
    /// all actions but GetUrl are POST.
    /// </summary>
    [RoutePrefix("Tef")]
    public class TefController : ApiController
    {
        /// <summary>
        /// Returns the terminal's next TEF job as a FilaTEFApp. Three queues are checked in a fixed
        /// order and only the first non-empty one is used: pending sales (tagged Venda), then
        /// pending cancellations (Cancel), then finished transactions (Sync). The TipoProcessoRede
        /// tag is what GravarConclusao later branches on, so it must match the queue the item came
        /// from. When all three queues are empty, the reply is an empty FilaTEFApp with status 200,
        /// not an error.
        /// </summary>
        [HttpPost]
        [Route("GetTransacao")]
        public HttpResponseMessage GetTransacao([FromBody] ObjTransacao objTransacao)
        {
            var retorno = new JsonResponse();

            // AppSettings is refreshed before any parameter is read, so edits to the config file
            // take effect on the next request without restarting the application.
            try
            {
                //recarrega os parametros do config
                ConfigurationManager.RefreshSection("AppSettings");

                        //pegando transacoes pendentes de pagamento
                        var listaFilaTEFPendente = TEF.GetTEFPendente("'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");


                        // NumeroParcelasLoja is read on every call and copied only into
                        // ParcelasLoja of a sale item. Cancellation and sync items never carry it.
                        var numeroParcelasLoja = Config.GetParametro("NumeroParcelasLoja").ValorAtual.ToInt32(1);


                        // Stays a blank FilaTEFApp unless one of the branches below replaces it.
                        // That blank object is what the terminal receives when there is no work.
                        var retornoApp = new FilaTEFApp();


                        // The terminal is trimmed, its single quotes are doubled, and it is
                        // wrapped in quotes before it reaches GetTEFPendente. For example, " 0'1 "
                        // becomes '0''1'.
                        if (listaFilaTEFPendente.Any())
                        {
                            // Only the first pending sale is sent. Any others stay in the queue
                            // for later calls.
                            var itemFilaTEFPendente = listaFilaTEFPendente.FirstOrDefault();

                            // Valor is sent multiplied by 100 and rounded to two places. For
                            // example, 12.34 becomes 1234 and 7.5 becomes 750. TipoPagamento is
                            // trimmed and upper-cased, and Administradora and ValorEnvio always go
                            // out as empty strings, to be filled in by the terminal.
                            var item = new FilaTEFApp()
                            {
                                ID = itemFilaTEFPendente.ID.ToString(),
                                CodigoAutorizacao = itemFilaTEFPendente.CodigoAutorizacao,
                                CodigoFilialOrigem = itemFilaTEFPendente.CodigoFilialOrigem,
                                CupomCliente = itemFilaTEFPendente.CupomCliente,
                                CupomFiscal = itemFilaTEFPendente.CupomFiscal,
                                CupomLoja = itemFilaTEFPendente.CupomLoja,
                                DataHoraTransacao = itemFilaTEFPendente.DataHoraTransacao,
                                NSU_Autorizador = itemFilaTEFPendente.NSU_Autorizador,
                                NSU_SiTef = itemFilaTEFPendente.NSU_SiTef,
                                Operador = itemFilaTEFPendente.Operador,
                                Parcelas = itemFilaTEFPendente.Parcelas,
                                ParcelasLoja = numeroParcelasLoja,
                                Pedido = itemFilaTEFPendente.Pedido,
                                Processado = itemFilaTEFPendente.Processado,
                                Resultado = itemFilaTEFPendente.Resultado,
                                Terminal = itemFilaTEFPendente.Terminal,
                                TipoPagamento = itemFilaTEFPendente.TipoPagamento.Trim().ToUpper(),
                                Valor = Convert.ToDouble(Math.Round(itemFilaTEFPendente.Valor * 100, 2)),
                                Administradora = "",
                                ValorEnvio = "",
                                TipoProcessoRede = (int)ProcessoRedeTipo.Venda
                            };

                            retornoApp = item;

                        }
                        else
                        {
                            // Reached only when there is no pending sale. Unlike the other two
                            // lookups, this one receives the bare trimmed terminal rather than a
                            // quoted literal.
                            var listaFilaTEFPendenteCancel = TEFCancel.GetTEFPendenteCancelSitef(objTransacao.terminal.Trim());

                            if (listaFilaTEFPendenteCancel.Any())
                            {
                                var itemFilaTEFPendente = listaFilaTEFPendenteCancel.FirstOrDefault();

                                // A cancellation item carries fewer fields than a sale item.
                                // Coupons, NSUs, operator, instalments, terminal and payment type
                                // are left at their defaults. Valor uses the same times-100 rule.
                                var item = new FilaTEFApp()
                                {
                                    ID = itemFilaTEFPendente.ID.ToString(),
                                    CodigoAutorizacao = itemFilaTEFPendente.CodigoAutorizacao,
                                    CodigoFilialOrigem = itemFilaTEFPendente.CodigoFilialOrigem,
                                    DataHoraTransacao = itemFilaTEFPendente.DataHoraTransacao,
                                    Pedido = itemFilaTEFPendente.Pedido,
                                    Processado = itemFilaTEFPendente.Processado,
                                    Resultado = itemFilaTEFPendente.Resultado,
                                    Valor = Convert.ToDouble(Math.Round(itemFilaTEFPendente.Valor * 100, 2)),
                                    Administradora = "",
                                    ValorEnvio = "",
                                    TipoProcessoRede = (int)ProcessoRedeTipo.Cancel
                                };

                                retornoApp = item;

                            }
                            else
                            {
                                // Reached only when both the sale and cancellation queues are
                                // empty. The first transaction returned by GetTEFByTerminais is
                                // sent as Sync, and GravarConclusao settles Sync items through the
                                // same TEFCancel calls it uses for cancellations.
                                var listaFilaTEFFinalizado = TEF.GetTEFByTerminais("'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");

                                if (listaFilaTEFFinalizado.Any())
                                {
                                    var itemFilaTEFPendente = listaFilaTEFFinalizado.FirstOrDefault();

                                    var item = new FilaTEFApp()
                                    {
                                        ID = itemFilaTEFPendente.ID.ToString(),
                                        CodigoAutorizacao = itemFilaTEFPendente.CodigoAutorizacao,
                                        CodigoFilialOrigem = itemFilaTEFPendente.CodigoFilialOrigem,
                                        CupomCliente = itemFilaTEFPendente.CupomCliente,
                                        CupomFiscal = itemFilaTEFPendente.CupomFiscal,
                                        CupomLoja = itemFilaTEFPendente.CupomLoja,
                                        DataHoraTransacao = itemFilaTEFPendente.DataHoraTransacao,
                                        NSU_Autorizador = itemFilaTEFPendente.NSU_Autorizador,
                                        NSU_SiTef = itemFilaTEFPendente.NSU_SiTef,
                                        Operador = itemFilaTEFPendente.Operador,
                                        Parcelas = itemFilaTEFPendente.Parcelas,
                                        Pedido = itemFilaTEFPendente.Pedido,
                                        Processado = itemFilaTEFPendente.Processado,
                                        Resultado = itemFilaTEFPendente.Resultado,
                                        Terminal = itemFilaTEFPendente.Terminal,
                                        TipoPagamento = itemFilaTEFPendente.TipoPagamento.Trim().ToUpper(),
                                        Valor = Convert.ToDouble(Math.Round(itemFilaTEFPendente.Valor * 100, 2)),
                                        Administradora = "",
                                        ValorEnvio = "",
                                        TipoProcessoRede = (int)ProcessoRedeTipo.Sync
                                    };

                                    retornoApp = item;
                                }
                            }
                        }
                        // Returns 200 with whichever item was chosen, or the blank one.
                        return Request.CreateResponse(HttpStatusCode.OK, retornoApp);

                }
            catch (Exception ex)
            {
                // Any failure while reading the queues or parameters is logged with its stack
                // trace when file logging is on. The terminal receives 409 Conflict with only the
                // exception message.
                var log = new Log();
                log.Texto = "Erro ao buscar dados tef: " + ex.Message + " - " + ex.StackTrace;
                LogFile(log);

                retorno.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
            }
        }

        /// <summary>
        /// Returns a fixed sample layout and does not touch the database; objTransacao is not read.
        /// It exercises three fonts, left and centre alignment, bold, italic and underline flags, a
        /// text with an embedded line break, and a QR-code item followed by six advanced lines.
        /// </summary>
        [HttpPost]
        [Route("GetImpressaoTeste")]
        public HttpResponseMessage GetImpressaoTeste([FromBody] ObjTransacao objTransacao)
        {
            var retorno = new JsonResponse();
            try
            {
                var notaImpressao = new List<ObjPrint>();

                // The ObjPrint constructor takes font, alignment, a numeric third argument, two
                // zeros and the text. This order is repeated in every layout below, where the
                // third argument is 15 to 30 depending on the section.
                var itemTexto = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 15, 0, 0, "Teste inicio 1");
                itemTexto.Negrito = true;

                notaImpressao.Add(itemTexto);

                var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 25, 0, 0, "Teste meio \n com quebra de linha");
                itemTexto2.Italico = true;

                notaImpressao.Add(itemTexto2);

                var itemTexto3 = new ObjPrint(Fontes.SANS_SERIF, Alinhamentos.CENTER, 18, 0, 0, "Teste fim");
                itemTexto3.Sublinhado = true;

                notaImpressao.Add(itemTexto3);

                // Barcode items are built with an object initialiser instead of the constructor.
                // Conteudo holds the data to encode, and BarCodeSettings gives the code type and
                // two dimensions.
                notaImpressao.Add(new ObjPrint { Conteudo = "www.google.com.br", ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.QR_CODE, 240, 240), AvancarLinhaDepois = 6 });

                return Request.CreateResponse(HttpStatusCode.OK, notaImpressao);

            }
            catch (Exception ex)
            {
                retorno.Status = JsonResponseStatus.Falha;

                // On any failure the sample endpoint answers 409 Conflict with the exception
                // message.
                return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
            }

        }

        //verifica se passou do tempo para impressao apos emissao da nota
        public static bool VerificaTempoParaImpressao(DateTime emissao)
        {
            // Finds the print time limit in minutes. Without a session it reads the
            // TempoLimiteImpressaoNFCE parameter directly; with a session it uses the same setting
            // from the object returned by Config.Get().
            int tempoImpressao = 0;

            if (System.Web.HttpContext.Current.Session == null)
            {
                tempoImpressao = Config.GetParametro("TempoLimiteImpressaoNFCE").ValorAtual.ToInt32(0);
            }
            else
            {
                tempoImpressao = Config.Get().TempoLimiteImpressaoNFCE.ToInt32(0);
            }

            // A limit of zero or less turns the check off, so the method reports that the time has
            // not passed.
            if (tempoImpressao <= 0)
                return false;

            // True only once emission plus the limit is strictly earlier than the current time.
            // For example, with emission at 10:00 and a 30-minute limit, 10:29 gives false and
            // 10:31 gives true.
            return (emissao.AddMinutes(tempoImpressao) < DateTime.Now);
        }

        /// <summary>
        /// Builds the SAT extract (model 59) without a logo, with each data row as a pipe-separated
        /// text. The order is: business name, CNPJ/address, "EXTRATO n", consumer document, an
        /// optional homologation warning, item header and rows, totals, payments, approximate
        /// taxes, the equipment/number/key block, and then a QR code of URLNota and a CODE_128 of
        /// the key. GetImpressaoPositivo calls it.
        /// </summary>
        public static List<ObjPrint> printCFEPositivo(NotaFiscal nota)
        {
            var notaImpressao = new List<ObjPrint>();

            // Migrate.TipoAmbiente is compared with TipoAmbienteCFE.Homologacao to decide whether
            // the "sem valor fiscal" warning is printed.
            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);


            var nomeFantasia = Config.GetParametro("Migrate.NomeFantasia").ValorAtual.ToString();

            // The name starts with a line feed, so it prints after a blank line. The source is
            // chosen in this order: the Migrate.NomeFantasia parameter, then Filial.Nome, then
            // Filial.NomeCompleto.
            var razaoSocial = "\n";

            if (!string.IsNullOrWhiteSpace(nomeFantasia))
                razaoSocial += nomeFantasia;
            else if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
                razaoSocial += nota.Filial.Nome;
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 30, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            // The whole address goes into one bold text item of the form "CNPJ: c IE: i", a line
            // break, then "Linha1 - Linha2[ - Linha3],Bairro - CEP, Cidade-UF". Accents are
            // removed from the address parts.
            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim();

            // Linha3 and its " - " separator are added only when Linha3 is not blank, so an empty
            // third line leaves no dangling dash.
            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim(); ;

            endereco += " - ";

            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            // A CEP with no hyphen and more than six characters gets one after its fifth
            // character, so 12345678 becomes 12345-678. Values that already contain a hyphen, or
            // are six characters or shorter, are printed as they are.
            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);
            itemTexto2.Negrito = true;

            notaImpressao.Add(itemTexto2);

            // A separator rule goes between each major section of the layout.
            AdicionarLinha(notaImpressao);

            string via = "";

            // The heading shows the note number above the SAT title, centred and bold.
            via += "EXTRATO " + nota.Numero + "\n";
            via += "Cupom Fiscal Eletronico SAT\n";

            var itemTextoSat = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemTextoSat);

            AdicionarLinha(notaImpressao);


            var via2 = "";

            // The consumer line prefers nota.Cpf, then the client's CPF, and otherwise prints
            // "Consumidor nao identificado". The chosen value is stripped to digits, parsed as an
            // unsigned integer and formatted with the 000.000.000-00 mask. For example,
            // 123.456.789-09 prints unchanged, and 1234567890 is zero-padded to 012.345.678-90.
            if (!string.IsNullOrEmpty(nota.Cpf))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
                if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
                {
                    via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
                {
                    via2 = "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
                }

            var itemTexto4 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, via2);
            itemTexto4.Negrito = true;

            notaImpressao.Add(itemTexto4);

            AdicionarLinha(notaImpressao);

            // In homologation, the warning and an extra separator follow the consumer section.
            if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
            {
                notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));
                
                AdicionarLinha(notaImpressao);
            }

            var itensNotaClassesSalvasBrutoComozinho = "";

            itensNotaClassesSalvasBrutoComozinho = "COD.   DESCRICAO  ";

            var itemNota = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 16, 0, 0, itensNotaClassesSalvasBrutoComozinho);
            itemNota.Negrito = true;

            notaImpressao.Add(itemNota);

            // Each item row later follows this header's order: quantity, unit, unit price, line
            // total.
            string itensNotaBrutoTeste = "QTDE|UN|VALOR|TOTAL";

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste);
            itemNota.Negrito = true;

            notaImpressao.Add(itemNota);

            decimal valorBruto = 0;
            decimal valorBruto3 = 0;
            //imprimindo os itens da lista Bruto Teste 2 da Nota

            foreach (var a in nota.Itens)
            {

                // Each item produces two entries: "Referencia - Nome" in the default font, then
                // the pipe row in monospace.
                string itensNotaBrutoTeste3 = a.Referencia.RemoveDiacritical() + " - " + a.Nome.RemoveDiacritical();

                itemNota = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste3);
                itemNota.Negrito = true;

                notaImpressao.Add(itemNota);

                // The unit price and line total use N2 in the server culture. For example,
                // quantity 2 at 3.50 gives 2|UN|3.50|7.00, with separators that depend on the
                // culture.
                string itensNotaBrutoTeste2 = a.Quantidade.ToString() + "|" + a.Unidade.ToString() + "|" + a.PrecoUnitario.ToString("N2") + "|" + ((a.PrecoUnitario * a.Quantidade).ToString("N2"));

                // The gross value here is quantity times unit price. The NFC-e layouts instead add
                // the item discount back into the unit price before multiplying.
                valorBruto3 += a.Quantidade * a.PrecoUnitario;

                itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste2);
                itemNota.Negrito = true;


                notaImpressao.Add(itemNota);
            }

            AdicionarLinha(notaImpressao);



            string itensNotaBrutoTeste4 = "";

            // In the totals block, item count and discount are printed with plain ToString, while
            // gross and total use the currency format.
            itensNotaBrutoTeste4 = "QTDE ITENS|" + nota.Quantidade.ToString();


            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemNota);


            itensNotaBrutoTeste4 = "VALOR BRUTO|" + valorBruto3.ToString("C");


            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);
            itemNota.Negrito = true;

            notaImpressao.Add(itemNota);


            itensNotaBrutoTeste4 = "DESCONTO|" + nota.Desconto.ToString();


            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);

            itemNota.Negrito = true;

            notaImpressao.Add(itemNota);

            itensNotaBrutoTeste4 = "TOTAL|" + (nota.Valor).ToString("C");

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);
            itemNota.Negrito = true;

            notaImpressao.Add(itemNota);

            AdicionarLinha(notaImpressao);

            // Crie uma lista de Pagamento a partir da lista de Pagamentos existente
            var pagamentosConvertidos = new List<Pagamento>();

            // Payments are grouped by distinct Tipo.Codigo. Each group takes its name from the
            // first payment with that code and sums the values. For example, code A for 10 and 15
            // plus code B for 5 give two lines, A 25 and B 5, in the order the codes first appear.
            var tipo1 = nota.Pagamentos.Select(a => a.Tipo);

            foreach (var tipo in tipo1.Select(a => a.Codigo).Distinct())
            {
                pagamentosConvertidos.Add(new Pagamento
                {
                    Tipo = new TipoPagamento
                    {
                        Codigo = tipo
                    },
                    Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(),
                    Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor)
                });
            }

            // The payment header is pipe-separated like the item rows.
            var tipoPagamentos = $"FORMAS DE PAGAMENTO|VALOR";

            itemTextoSat = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 15, 0, 0, tipoPagamentos);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemTextoSat);

            foreach (var pagamento in pagamentosConvertidos)
            {
                // Each grouped payment prints as "name|value", with accents removed from the name
                // and the value in the currency format.
                tipoPagamentos = pagamento.Nome.RemoveDiacritical().Trim() + "|" + pagamento.Valor.ToString("C");

                itemTextoSat = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 15, 0, 0, tipoPagamentos);
                itemTextoSat.Negrito = true;

                notaImpressao.Add(itemTextoSat);
            }

            AdicionarLinha(notaImpressao);

            decimal impostoMunicipal = 0;

            //obtendo valor
            foreach (var item in nota.Itens)
            {
                if (item.Impostos != null)
                    impostoMunicipal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
            }


            //Trib. Aprox R$ X.XX Federal, R$ X.XX Estadual e R$ X.XX Municipal
            impostoMunicipal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100));
            // Each tax level is the sum, over all items, of quantity × (unit price + discount) ×
            // rate / 100. For example, quantity 2, price 9, discount 1 and a federal rate of 10
            // give 2 × 10 × 0.10 = 2.00 federal. The same formula is applied to the municipal,
            // state and federal rates.
            var impostoEstadual = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100));
            var impostoFederal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100));


            var tribAprox = "";

            // The three approximations are printed with N2 on one line, followed by a source line.
            tribAprox += $"Trib. Aprox R$ {impostoFederal.ToString("N2")} Federal, R$ {impostoEstadual.ToString("N2")} Estadual " +
                $"e R$ {impostoMunicipal.ToString("N2")} Municipal" + Environment.NewLine;

            tribAprox += "Fonte: IBPT/Empresometro.com.br" + Environment.NewLine;


            var itemTexto3PontoCinco = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, tribAprox);
            itemTexto3PontoCinco.Negrito = true;

            notaImpressao.Add(itemTexto3PontoCinco);

            AdicionarLinha(notaImpressao);

            string sat = "";

            // The equipment value is the nine characters starting at index 22 of the key after
            // accent removal, so the key must have at least 31 characters or Substring throws.
            var equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

            sat += "EQUIPAMENTO " + equipamento + "\n";

            sat += "NUMERO      " + nota.Numero + "\n";

            // EMISSAO shows the server's current time when the layout is built, not a date stored
            // on the note.
            sat += "EMISSAO     " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\n";

            sat += "CHAVE DE ACESSO\n";

            sat += nota.NFE.Chave + "\n";

            var itemTextoSat2 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, sat);
            itemTextoSat2.Negrito = true;

            notaImpressao.Add(itemTextoSat2);

            AdicionarLinha(notaImpressao);


            // A blank line comes before the codes. In this layout the QR code of URLNota comes
            // first and the CODE_128 of the key second; printCFE uses the opposite order.
            notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, "\n"));
            notaImpressao.Add(new ObjPrint { Conteudo = nota.URLNota, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.QR_CODE, 240, 240), AvancarLinhaDepois = 5 });
            notaImpressao.Add(new ObjPrint { Conteudo = nota.NFE.Chave, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 1 });

            var txtImprimirBuilder = new StringBuilder();

            foreach (var itemImpressao in notaImpressao)
            {
                txtImprimirBuilder.AppendLine(itemImpressao.Conteudo);
            }

            return notaImpressao;
        }

        /// <summary>
        /// Builds the NFC-e auxiliary document without a logo, using pipe rows.
        /// GetImpressaoPositivo calls it for notes whose series model is not 59. The name comes
        /// only from Filial.Nome or Filial.NomeCompleto, with no fantasy-name parameter, and the
        /// address item is not flagged bold.
        /// </summary>
        public static List<ObjPrint> printNFCEPositivo(NotaFiscal nota)
        {
            var notaImpressao = new List<ObjPrint>();
            var razaoSocial = "\n";

            // The same Migrate.TipoAmbiente parameter as the SAT layouts decides whether the
            // homologation warning is printed.
            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);

            if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
            {
                razaoSocial += nota.Filial.Nome;
            }
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 23, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim();

            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim();

            endereco += " - ";


            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);

            notaImpressao.Add(itemTexto2);

            AdicionarLinha(notaImpressao);

            string via = "";

            via += "DOCUMENTO AUXILIAR\n";
            via += "DA NOTA FISCAL DE CONSUMIDOR ELETRONICA\n";

            var itemTexto4 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTexto4.Negrito = true;

            notaImpressao.Add(itemTexto4);

            AdicionarLinha(notaImpressao);

            var via2 = "";

            // The consumer document follows the same priority and mask as the SAT layout.
            if (!string.IsNullOrEmpty(nota.Cpf))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
                if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
            {
                via2 = "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
            }

            var itemTexto3 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, via2);

            notaImpressao.Add(itemTexto3);

            AdicionarLinha(notaImpressao);

            // The warning is conditional, but the separator after it is not. Outside homologation,
            // two separators therefore print one after the other.
            if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
                notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));

            AdicionarLinha(notaImpressao);



            //cabecalho itens
            var itensNotaClassesSalvasBrutoComozinho = "";

            itensNotaClassesSalvasBrutoComozinho = "COD.   DESCRICAO  ";

            var vItem = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 16, 0, 0, itensNotaClassesSalvasBrutoComozinho);

            notaImpressao.Add(vItem);



            string itensNotaBrutoTeste = "QTDE|UN|VALOR|TOTAL";

            //colocar os itens
            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste);

            notaImpressao.Add(vItem);



            decimal valorDesconto = 0;


            decimal valorBruto3 = 0;
            //imprimindo os itens da lista Bruto Teste 2 da Nota
            foreach (var nt in nota.Itens)
            {

                string itensNotaBrutoTeste3 = nt.Referencia.RemoveDiacritical() + " - " + nt.Nome.RemoveDiacritical();

                vItem = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste3);


                notaImpressao.Add(vItem);


                // The item row has the same pipe format as the SAT layout: quantity, unit, unit
                // price and line total in N2.
                string itensNotaBrutoTeste2 = nt.Quantidade.ToString() + "|" + nt.Unidade.ToString() + "|" + nt.PrecoUnitario.ToString("N2") + "|" + (nt.PrecoUnitario * nt.Quantidade).ToString("N2");

                vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaBrutoTeste2);

                notaImpressao.Add(vItem);

                valorDesconto += (nt.Desconto * (decimal)nt.Quantidade);

                // Gross adds the item discount back per unit. For example, quantity 2, price 9 and
                // discount 1 give 2 × (9 + 1) = 20 gross, compared with 18 from price alone.
                valorBruto3 += (decimal)nt.Quantidade * (nt.PrecoUnitario + nt.Desconto);
            }

            AdicionarLinha(notaImpressao);

            string itensNotaBrutoTeste4 = "";

            itensNotaBrutoTeste4 = "QTDE ITENS|" + nota.Quantidade.ToString();


            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);


            notaImpressao.Add(vItem);

            itensNotaBrutoTeste4 = "VALOR BRUTO|" + valorBruto3.ToString("C");

            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);

            notaImpressao.Add(vItem);

            // This layout prints the note-level Desconto. printNFCE prints a total computed from
            // the items instead.
            itensNotaBrutoTeste4 = "DESCONTO|" + nota.Desconto.ToString();

            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);

            notaImpressao.Add(vItem);

            itensNotaBrutoTeste4 = "TOTAL|" + (nota.Valor).ToString("C");

            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaBrutoTeste4);

            notaImpressao.Add(vItem);

            AdicionarLinha(notaImpressao);

            // Crie uma lista de Pagamento a partir da lista de Pagamentos existente
            var pagamentosConvertidos = new List<Pagamento>();

            var tipo1 = nota.Pagamentos.Select(a => a.Tipo);

            // Payments are grouped by code in the same way as in the SAT layout.
            foreach (var tipo in tipo1.Select(a => a.Codigo).Distinct())
            {
                pagamentosConvertidos.Add(new Pagamento
                {
                    Tipo = new TipoPagamento
                    {
                        Codigo = tipo
                    },
                    Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(),
                    Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor)
                });
            }

            string itensNotaBrutoTeste5 = $"FORMAS DE PAGAMENTO|VALOR";

            vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 15, 0, 0, itensNotaBrutoTeste5);

            notaImpressao.Add(vItem);

            foreach (var pagamento in pagamentosConvertidos)
            {
                itensNotaBrutoTeste5 = pagamento.Nome.RemoveDiacritical().Trim() + "|" + pagamento.Valor.ToString("C");

                vItem = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 15, 0, 0, itensNotaBrutoTeste5);

                notaImpressao.Add(vItem);
            }

            AdicionarLinha(notaImpressao);


            decimal impostoMunicipal = 0;

            //obtendo valor
            foreach (var item in nota.Itens)
            {
                if (item.Impostos != null)
                    impostoMunicipal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
            }


            //Trib. Aprox R$ X.XX Federal, R$ X.XX Estadual e R$ X.XX Municipal
            impostoMunicipal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100));
            // The tax approximation uses the same per-item formula as the SAT layout, quantity ×
            // (price + discount) × rate / 100.
            var impostoEstadual = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100));
            var impostoFederal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100));


            var tribAprox = "";

            tribAprox += $"Trib. Aprox R$ {impostoFederal.ToString("N2")} Federal, R$ {impostoEstadual.ToString("N2")} Estadual " +
                $"e R$ {impostoMunicipal.ToString("N2")} Municipal" + Environment.NewLine;

            tribAprox += "Fonte: IBPT/Empresometro.com.br" + Environment.NewLine;


            var itemTexto3PontoCinco = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 18, 0, 0, tribAprox);

            notaImpressao.Add(itemTexto3PontoCinco);

            AdicionarLinha(notaImpressao);

            string Nfe = "";

            // The same Substring(22, 9) is applied to the key, so a key shorter than 31 characters
            // throws here as well.
            string equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

            Nfe += "NUMERO|" + nota.Numero;

            var itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, Nfe);

            notaImpressao.Add(itemNota);

            // Number, series and emission time are separate pipe rows. Emission is again the
            // current server time.
            Nfe = "SÉRIE|" + nota.Serie.Codigo;

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, Nfe);

            notaImpressao.Add(itemNota);

            Nfe = "EMISSAO|" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, Nfe);

            notaImpressao.Add(itemNota);

            Nfe = "";

            var protocoloAutorizacao = nota.NFE.ProtocoloAutorizacao;

            // With an authorization protocol, its label and value are printed. Without one, the
            // contingency phrases are added unless the note's own model is 59. After that, the key
            // follows in either case.
            if (!string.IsNullOrWhiteSpace(protocoloAutorizacao))
            {
                Nfe += "Protocolo de Autorizacao" + Environment.NewLine;
                Nfe += protocoloAutorizacao.RemoveDiacritical() + Environment.NewLine;
            }
            else
            {
                if (nota.NumeroModeloFiscal != "59")
                {
                    Nfe += "Emitida em contingencia";
                    Nfe += "Pendente de autorizacao";
                }
            }

            Nfe += "CHAVE DE ACESSO\n";

            Nfe += nota.NFE.Chave + "\n";

            var itemTextoNfe4 = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 18, 0, 0, Nfe);

            notaImpressao.Add(itemTextoNfe4);




            AdicionarLinha(notaImpressao);

            // The NFC-e layout ends with a single QR code of URLNota followed by six advanced
            // lines, and has no CODE_128.
            notaImpressao.Add(new ObjPrint { Conteudo = nota.URLNota, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.QR_CODE, 240, 240), AvancarLinhaDepois = 6 });

            return notaImpressao;
        }

        /// <summary>
        /// Builds a cancellation receipt without a logo. The heading and the first block depend on
        /// nota.NumeroModeloFiscal: 59 gets the SAT block with consumer, equipment, number, series,
        /// emission, total, key and CODE_128, while other models get number, series, emission and
        /// key. A trailing section then prints the cancellation protocol for non-SAT models, or the
        /// SAT cancellation key with its CODE_128 for model 59.
        /// </summary>
        public static List<ObjPrint> ImprimirCancelamentoPositivo(NotaFiscal nota, String chave, String protocolo)
        {
            var notaImpressao = new List<ObjPrint>();

            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);

            var razaoSocial = "\n";

            // The name is taken from Filial.Nome when it is not blank, and from
            // Filial.NomeCompleto otherwise.
            if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
                razaoSocial += nota.Filial.Nome;
            else if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
                razaoSocial += nota.Filial.Nome;
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 23, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim();

            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim();

            endereco += " - ";

            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);

            notaImpressao.Add(itemTexto2);

            AdicionarLinha(notaImpressao);

            string via = "";

            // The cancellation title has three cases, for model 59, model 65 and any other model,
            // as marked in the comments on the branches.
            if (nota.NumeroModeloFiscal == "59") //sat
                via += "Cupom Fiscal Eletronico SAT \nCANCELAMENTO \n";
            else if (nota.NumeroModeloFiscal == "65") //NFCE
                via += "CANCELAMENTO NFC-e\n";
            else //NFE
                via += "CANCELAMENTO NF-e\n";

            var itemTextoSat = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemTextoSat);

            AdicionarLinha(notaImpressao);

            //informações do cupom fisca eletrônico de cancelamento
            if (nota.NumeroModeloFiscal == "59") //sat
            {
                string cupomFiscalEletronicoCancel = "";

                // Within the SAT branch, the equipment value comes from the same key slice as in
                // the issue layouts, so the key needs at least 31 characters.
                string equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

                cupomFiscalEletronicoCancel += "Cupom fiscal eletronico cancelado \n";

                // The consumer document uses the same priority and mask as the issue layouts,
                // added to the cancellation text.
                if (!string.IsNullOrEmpty(nota.Cpf))
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
               if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
                }

                // In the SAT branch, the homologation warning is added before the consumer text.
                // The non-SAT branch never prints it.
                if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
                    notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));

                var itemTextoH = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(itemTextoH);

                cupomFiscalEletronicoCancel += "EQUIPAMENTO|" + equipamento;

                var itemText = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(itemText);

                // From here the variable is reassigned rather than appended, so each row becomes
                // its own monospace item.
                cupomFiscalEletronicoCancel = "NUMERO|" + nota.Numero;

                var item2 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(item2);

                cupomFiscalEletronicoCancel = "SÉRIE|" + nota.Serie.Codigo;

                var item3 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(item3);

                cupomFiscalEletronicoCancel = "EMISSAO|" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                var item4 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(item4);

                cupomFiscalEletronicoCancel = "TOTAL|" + nota.Valor.ToString("C");

                var item6 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(item6);

                cupomFiscalEletronicoCancel = "CHAVE DE ACESSO\n";

                cupomFiscalEletronicoCancel += nota.NFE.Chave + "\n";

                var itemTextoC = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(itemTextoC);

                // The original sale key is printed as CODE_128 here. The cancellation key gets its
                // own CODE_128 in the trailing section.
                notaImpressao.Add(new ObjPrint { Conteudo = nota.NFE.Chave, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 1 });

                AdicionarLinha(notaImpressao);
            }
            else //Outros documentos
            {
                string outrosDocumentos = "";

                string nfe = "";

                if (nota.NFE.Chave.Length > 22)
                    nfe = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

                outrosDocumentos = "NUMERO|" + nota.Numero;

                var itemText = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, outrosDocumentos);

                notaImpressao.Add(itemText);

                outrosDocumentos = "SÉRIE|" + nota.Serie.Codigo;

                var item2 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, outrosDocumentos);

                notaImpressao.Add(item2);

                outrosDocumentos = "EMISSAO|" + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss");

                var item4 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, outrosDocumentos);

                notaImpressao.Add(item4);

                outrosDocumentos = "CHAVE DE ACESSO\n";

                outrosDocumentos += nota.NFE.Chave + "\n";

                var itemTextoC = new ObjPrint(Fontes.DEFAULT, Alinhamentos.LEFT, 18, 0, 0, outrosDocumentos);

                notaImpressao.Add(itemTextoC);

                AdicionarLinha(notaImpressao);
            }




            var protocoloBuilder = "";

            if (nota.NumeroModeloFiscal != "59")
            {
                if (!string.IsNullOrEmpty(protocolo))
                {
                    protocoloBuilder += "Protocolo de Autorizacao Cancelamento\n";

                    protocoloBuilder += protocolo.RemoveDiacritical() + "\n";
                }

                // An NFE.Status of "3" adds the contingency line, followed by the protocol value
                // once more.
                if (nota.NFE.Status == "3")
                {
                    protocoloBuilder += "Nota Emitida em contingencia\n";

                    protocoloBuilder += protocolo.RemoveDiacritical() + "\n";
                }
            }
            else
            {
                // For SAT, the cancellation key is looked up by the note's IDCFSAT instead of
                // coming from the caller, which passes null as protocolo for model 59.
                var chaveCancelamento = jalriren.biz.NotaFiscal.GetChaveCancelamento(nota.IDCFSAT);

                var equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

                protocoloBuilder += "Cupom fiscal eletronico de cancelamento\n";

                protocoloBuilder += "EQUIPAMENTO " + equipamento + "\n";

                // The cancellation date falls back to the current time when DataCancelamento is
                // null.
                protocoloBuilder += "Data Cancel " + (nota.DataCancelamento ?? DateTime.Now).ToString("dd/MM/yyyy HH:mm:ss") + "\n";

                protocoloBuilder += "CHAVE DE ACESSO\n";

                protocoloBuilder += chaveCancelamento + "\n";

                var txt1 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, protocoloBuilder);

                notaImpressao.Add(txt1);

                // The SAT cancellation key becomes a CODE_128 barcode followed by six advanced
                // lines, and this is the last item of the layout.
                notaImpressao.Add(new ObjPrint { Conteudo = chaveCancelamento, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 6 });
            }
            return notaImpressao;
        }

        /// <summary>
        /// Builds the same SAT extract content as printCFEPositivo, but it starts with a logo item
        /// and uses fixed-width columns padded with spaces instead of pipe rows. The items and the
        /// totals are each merged into one monospace text item. GetImpressao calls it for model 59.
        /// </summary>
        public static List<ObjPrint> printCFE(NotaFiscal nota)
        {
            var notaImpressao = new List<ObjPrint>();

            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);


            var nomeFantasia = Config.GetParametro("Migrate.NomeFantasia").ValorAtual.ToString();

            // The logo item has no text. It only sets ImpressaoLogo, with LogoAltura 45 and
            // LogoLargura 160, and is the first entry of the layout.
            var linkLogo = new ObjPrint();
            linkLogo.ImpressaoLogo = true;
            linkLogo.LogoAltura = 45;
            linkLogo.LogoLargura = 160;

            notaImpressao.Add(linkLogo);

            var razaoSocial = "\n";

            // The name priority is the same as in printCFEPositivo: the fantasy-name parameter,
            // then Filial.Nome, then NomeCompleto.
            if (!string.IsNullOrWhiteSpace(nomeFantasia))
                razaoSocial += nomeFantasia;
            else if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
                razaoSocial += nota.Filial.Nome;
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 30, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim();

            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim();

            endereco += " - ";

            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            // The CEP gets the same hyphen-after-five rule, as long as it has more than six
            // characters and no hyphen.
            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);

            notaImpressao.Add(itemTexto2);

            AdicionarLinha(notaImpressao);

            string via = "";

            via += "EXTRATO " + nota.Numero + "\n";
            via += "Cupom Fiscal Eletronico SAT\n";

            var itemTextoSat = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemTextoSat);

            AdicionarLinha(notaImpressao);

            var via2 = "";

            // The consumer document uses the same priority and mask as the other layouts.
            if (!string.IsNullOrEmpty(nota.Cpf))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
            if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
            {
                via2 = "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
            }

            var itemTexto4 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, via2);

            notaImpressao.Add(itemTexto4);

            AdicionarLinha(notaImpressao);

            if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
            {
                notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));
                AdicionarLinha(notaImpressao);
            }

            //descricao dos itens da lista para impressao 01
            var itensNotaClassesSalvasBrutoLojaBranco = "";

            // The header columns are 6, 9 and 11 characters wide ("QTDE" plus 2 spaces, "UN" plus
            // 7, "VALOR" plus 6). The item rows below pad to the same widths.
            itensNotaClassesSalvasBrutoLojaBranco += "COD.   DESCRICAO  \n";
            itensNotaClassesSalvasBrutoLojaBranco += "QTDE  UN       VALOR      TOTAL\n";

            decimal valorBruto = 0;
            decimal valorBruto3 = 0;
            //imprimindo os itens da lista Bruto Teste 2 da Nota

            foreach (var item in nota.Itens)
            {
                itensNotaClassesSalvasBrutoLojaBranco += item.Referencia.RemoveDiacritical() + " - " + item.Nome.RemoveDiacritical() + "\n";
                // Each field is padded with spaces to its column width. For example, quantity 2,
                // unit UN and price 3.50 give "2     UN       3.50       7.00". A field longer
                // than its column makes the width negative, and PadRight throws, so quantity, unit
                // and price text must fit in 6, 9 and 11 characters.
                itensNotaClassesSalvasBrutoLojaBranco += item.Quantidade.ToString() + "".PadRight(6 - item.Quantidade.ToString().Length, ' ') + item.Unidade.ToString() + "".PadRight(9 - item.Unidade.ToString().Length, ' ') + item.PrecoUnitario.ToString("N2") + "".PadRight(11 - item.PrecoUnitario.ToString("N2").Length, ' ') + (item.PrecoUnitario * item.Quantidade).ToString("N2") + "\n";

                // As in printCFEPositivo, gross here is quantity times unit price, without adding
                // the discount back.
                valorBruto3 += item.Quantidade * item.PrecoUnitario;
            }

            var itensNotaClassesSalvasBrutoLojaBrancoo = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaClassesSalvasBrutoLojaBranco);

            notaImpressao.Add(itensNotaClassesSalvasBrutoLojaBrancoo);

            AdicionarLinha(notaImpressao);

            var itensNotaClasses = "";

            // Each total line is a 12-character label followed by a value right-aligned in 22
            // characters, for 34 characters in all. The item count and discount use plain
            // ToString, while gross and total use the currency format.
            itensNotaClasses += "QTDE ITENS  " + nota.Quantidade.ToString().PadLeft(22) + "\n";
            itensNotaClasses += "VALOR BRUTO " + valorBruto3.ToString("C").ToString().PadLeft(22) + "\n";
            itensNotaClasses += "DESCONTO    " + nota.Desconto.ToString().PadLeft(22) + "\n";
            itensNotaClasses += "TOTAL       " + nota.Valor.ToString("C").PadLeft(22) + "\n";

            var itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaClasses);

            notaImpressao.Add(itemNota);

            AdicionarLinha(notaImpressao);

            // Crie uma lista de Pagamento a partir da lista de Pagamentos existente
            var pagamentosConvertidos = new List<Pagamento>();

            var tipo1 = nota.Pagamentos.Select(a => a.Tipo);

            // Payments are grouped by distinct code, with the first name of each code and the
            // summed value.
            foreach (var tipo in tipo1.Select(a => a.Codigo).Distinct())
            {
                pagamentosConvertidos.Add(new Pagamento
                {
                    Tipo = new TipoPagamento
                    {
                        Codigo = tipo
                    },
                    Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(),
                    Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor)
                });
            }

            // The header is 34 characters wide, and the payment lines below are padded to the same
            // width.
            var formasDePagamento = "FORMAS DE PAGAMENTO          VALOR\n";

            foreach (var pagamento in pagamentosConvertidos)
            {
                // The value is left-padded to 34 minus the name length, which right-aligns it at
                // column 34. For example, an 8-character name pads the value to 26 characters. A
                // name longer than 34 characters gives a negative width and PadLeft throws.
                formasDePagamento += pagamento.Nome.RemoveDiacritical().Trim() + pagamento.Valor.ToString("C").PadLeft(34 - pagamento.Nome.RemoveDiacritical().Trim().Length) +
                    Environment.NewLine;
            }

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, formasDePagamento);

            notaImpressao.Add(itemNota);

            AdicionarLinha(notaImpressao);




            /// Clausula de impostos
            ///imprimindo impostos MUNICIPAL
            decimal impostoMunicipal = 0;
            decimal impostoEstadual = 0;
            decimal impostoFederal = 0;

            foreach (var item in nota.Itens)
            {
                if (item.Impostos != null)
                    impostoMunicipal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
            }


            //Trib. Aprox R$ X.XX Federal, R$ X.XX Estadual e R$ X.XX Municipal
            impostoMunicipal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100));
            // The state and federal approximations use the same quantity × (price + discount) ×
            // rate / 100 formula as the municipal one.
            impostoEstadual = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100));
            impostoFederal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100));


            var tribAprox = "";

            tribAprox += $"Trib. Aprox R$ {impostoFederal.ToString("N2")} Federal, R$ {impostoEstadual.ToString("N2")} Estadual " +
                $"e R$ {impostoMunicipal.ToString("N2")} Municipal" + Environment.NewLine;

            tribAprox += "Fonte: IBPT/Empresometro.com.br" + Environment.NewLine;


            var itemTexto3PontoCinco = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, tribAprox);

            notaImpressao.Add(itemTexto3PontoCinco);

            AdicionarLinha(notaImpressao);

            string sat = "";

            // The equipment value is again the nine characters from index 22 of the key.
            var equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

            sat += "EQUIPAMENTO " + equipamento + "\n";

            sat += "NUMERO      " + nota.Numero + "\n";

            sat += "EMISSAO     " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\n";

            sat += "CHAVE DE ACESSO\n";

            sat += nota.NFE.Chave + "\n";

            var itemTextoSat2 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, sat);

            notaImpressao.Add(itemTextoSat2);

            AdicionarLinha(notaImpressao);


            notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, "\n"));
            // Here the CODE_128 of the key comes before the QR code of URLNota, the reverse of
            // printCFEPositivo.
            notaImpressao.Add(new ObjPrint { Conteudo = nota.NFE.Chave, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 1 });
            notaImpressao.Add(new ObjPrint { Conteudo = nota.URLNota, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.QR_CODE, 240, 240), AvancarLinhaDepois = 5 });

            var txtImprimirBuilder = new StringBuilder();

            foreach (var itemImpressao in notaImpressao)
            {
                txtImprimirBuilder.AppendLine(itemImpressao.Conteudo);
            }

            return notaImpressao;
        }


        /// <summary>
        /// Builds the NFC-e auxiliary document with a logo and fixed-width blocks. GetImpressao
        /// calls it for notes whose series model is not 59. Its content matches printNFCEPositivo,
        /// except that DESCONTO shows the discount summed from the items rather than the note-level
        /// value.
        /// </summary>
        public static List<ObjPrint> printNFCE(NotaFiscal nota)
        {
            var notaImpressao = new List<ObjPrint>();

            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);

            var linkLogo = new ObjPrint();
            linkLogo.ImpressaoLogo = true;
            linkLogo.LogoAltura = 45;
            linkLogo.LogoLargura = 160;

            notaImpressao.Add(linkLogo);

            var razaoSocial = "\n";

            // The name comes from Filial.Nome, or from NomeCompleto when Nome is blank.
            if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
            {
                razaoSocial += nota.Filial.Nome;
            }
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 23, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim();

            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim();

            endereco += " - ";

            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);

            notaImpressao.Add(itemTexto2);

            AdicionarLinha(notaImpressao);

            string via = "";

            via += "DOCUMENTO AUXILIAR\n";
            via += "DA NOTA FISCAL DE CONSUMIDOR ELETRONICA\n";

            var itemTexto4 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTexto4.Negrito = true;

            notaImpressao.Add(itemTexto4);

            AdicionarLinha(notaImpressao);



            var via2 = "";

            if (!string.IsNullOrEmpty(nota.Cpf))
            {
                via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
            }
            else
                if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
                {
                    via2 = "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
                {
                    via2 = "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
                }

            var itemTexto3 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, via2);

            notaImpressao.Add(itemTexto3);

            AdicionarLinha(notaImpressao);

            // As in the other NFC-e layout, the separator after the optional warning is
            // unconditional.
            if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
                notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));

            AdicionarLinha(notaImpressao);



            //cabecalho itens
            var itensNotaClassesSalvasBrutoComozinho = "";

            itensNotaClassesSalvasBrutoComozinho += "COD.   DESCRICAO  \n";
            itensNotaClassesSalvasBrutoComozinho += "QTDE  UN       VALOR      TOTAL\n";

            decimal valorDesconto = 0;


            decimal valorBruto3 = 0;
            //imprimindo os itens da lista Bruto Teste 2 da Nota
            foreach (var a in nota.Itens)
            {
                itensNotaClassesSalvasBrutoComozinho += a.Referencia.RemoveDiacritical() + " - " + a.Nome.RemoveDiacritical() + "\n";
                // The item rows use the same 6/9/11 column padding as printCFE, with the same
                // limit that each field must fit its column.
                itensNotaClassesSalvasBrutoComozinho += a.Quantidade.ToString() + "".PadRight(6 - a.Quantidade.ToString().Length, ' ') + a.Unidade.ToString() + "".PadRight(9 - a.Unidade.ToString().Length, ' ') + a.PrecoUnitario.ToString("N2") + "".PadRight(11 - a.PrecoUnitario.ToString("N2").Length, ' ') + (a.PrecoUnitario * a.Quantidade).ToString("N2") + "\n";

                // The discount total is the per-unit item discount times the quantity. For
                // example, quantity 2 with discount 1 adds 2.
                valorDesconto += (a.Desconto * (decimal)a.Quantidade);

                // Gross adds the discount back per unit, so quantity 2, price 9 and discount 1
                // give 20.
                valorBruto3 += (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto);
            }

            var itensNotaClassesSalvasBrutoLojaBrancoo = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 16, 0, 0, itensNotaClassesSalvasBrutoComozinho);

            notaImpressao.Add(itensNotaClassesSalvasBrutoLojaBrancoo);

            AdicionarLinha(notaImpressao);



            var itensNotaClasses = "";

            itensNotaClasses += "QTDE ITENS  " + nota.Quantidade.ToString().PadLeft(22) + "\n";
            itensNotaClasses += "VALOR BRUTO " + valorBruto3.ToString("C").ToString().PadLeft(22) + "\n";
            // This is the item-derived discount from the loop above, printed with plain ToString.
            itensNotaClasses += "DESCONTO    " + valorDesconto.ToString().PadLeft(22) + "\n";
            itensNotaClasses += "TOTAL       " + nota.Valor.ToString("C").PadLeft(22) + "\n";

            var itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, itensNotaClasses);

            notaImpressao.Add(itemNota);

            AdicionarLinha(notaImpressao);

            // Crie uma lista de Pagamento a partir da lista de Pagamentos existente
            var pagamentosConvertidos = new List<Pagamento>();

            var tipo1 = nota.Pagamentos.Select(a => a.Tipo);

            foreach (var tipo in tipo1.Select(a => a.Codigo).Distinct())
            {
                pagamentosConvertidos.Add(new Pagamento
                {
                    Tipo = new TipoPagamento
                    {
                        Codigo = tipo
                    },
                    Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(),
                    Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor)
                });
            }

            var formasDePagamento = "FORMAS DE PAGAMENTO          VALOR\n";

            foreach (var pagamento in pagamentosConvertidos)
            {
                // Payment lines are right-aligned to 34 characters, under the same name-length
                // limit as printCFE.
                formasDePagamento += pagamento.Nome.RemoveDiacritical().Trim() + pagamento.Valor.ToString("C").PadLeft(34 - pagamento.Nome.RemoveDiacritical().Trim().Length) +
                    Environment.NewLine;
            }

            itemNota = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, formasDePagamento);

            notaImpressao.Add(itemNota);

            AdicionarLinha(notaImpressao);



            /// Clausula de impostos
            ///imprimindo impostos MUNICIPAL
            decimal impostoMunicipal = 0;
            decimal impostoEstadual = 0;
            decimal impostoFederal = 0;

            foreach (var item in nota.Itens)
            {
                if (item.Impostos != null)
                    impostoMunicipal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
            }


            //Trib. Aprox R$ X.XX Federal, R$ X.XX Estadual e R$ X.XX Municipal
            impostoMunicipal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoMunicipal / 100));
            impostoEstadual = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoEstadual / 100));
            impostoFederal = nota.Itens.Sum(a => (decimal)a.Quantidade * (a.PrecoUnitario + a.Desconto) * (a.ImpostoFederal / 100));

            var tribAprox = "";

            tribAprox += $"Trib. Aprox R$ {impostoFederal.ToString("N2")} Federal, R$ {impostoEstadual.ToString("N2")} Estadual " +
                $"e R$ {impostoMunicipal.ToString("N2")} Municipal" + Environment.NewLine;

            tribAprox += "Fonte: IBPT/Empresometro.com.br" + Environment.NewLine;


            var itemTexto3PontoCinco = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, tribAprox);

            notaImpressao.Add(itemTexto3PontoCinco);

            AdicionarLinha(notaImpressao);

            string Nfe = "";

            // The key slice at index 22 runs here too, so a key shorter than 31 characters throws
            // before the block is built.
            string equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

            Nfe += "NUMERO      " + nota.Numero + "\n";
            Nfe += "SÉRIE      " + nota.Serie.Codigo + "\n";

            Nfe += "EMISSAO     " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\n";

            var protocoloAutorizacao = nota.NFE.ProtocoloAutorizacao;

            // With an authorization protocol, its label and value are printed. Without one, the
            // contingency phrases are added unless the note's own model is 59.
            if (!string.IsNullOrWhiteSpace(protocoloAutorizacao))
            {
                Nfe += "Protocolo de Autorizacao" + Environment.NewLine;
                Nfe += protocoloAutorizacao.RemoveDiacritical() + Environment.NewLine;
            }
            else
            {
                if (nota.NumeroModeloFiscal != "59")
                {
                    Nfe += "Emitida em contingencia";
                    Nfe += "Pendente de autorizacao";
                }
            }

            Nfe += "CHAVE DE ACESSO\n";

            Nfe += nota.NFE.Chave + "\n";

            var itemTextoNfe4 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, Nfe);

            notaImpressao.Add(itemTextoNfe4);

            AdicionarLinha(notaImpressao);

            // The layout ends with only a QR code of URLNota followed by six advanced lines.
            notaImpressao.Add(new ObjPrint { Conteudo = nota.URLNota, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.QR_CODE, 240, 240), AvancarLinhaDepois = 6 });

            return notaImpressao;
        }

        /// <summary>
        /// Builds a cancellation receipt with a logo. GetImpressao calls it. It follows
        /// ImprimirCancelamentoPositivo, but each branch's rows are merged into one monospace text
        /// item. The trailing section has the same rules: the caller's protocol and the Status "3"
        /// contingency line for non-SAT models, and for SAT the cancellation key looked up by
        /// IDCFSAT, with its date and CODE_128.
        /// </summary>
        public static List<ObjPrint> ImprimirCancelamento(NotaFiscal nota, String chave, String protocolo)
        {
            var notaImpressao = new List<ObjPrint>();

            var tipoAmbienteCFE = Config.GetParametro("Migrate.TipoAmbiente").ValorAtual.ToInt32(0);


            var linkLogo = new ObjPrint();
            linkLogo.ImpressaoLogo = true;
            linkLogo.LogoAltura = 45;
            linkLogo.LogoLargura = 160;

            notaImpressao.Add(linkLogo);

            var razaoSocial = "\n";

            if (!string.IsNullOrWhiteSpace(nota.Filial.Nome))
            {
                razaoSocial += nota.Filial.Nome;
            }
            else
                razaoSocial += nota.Filial.NomeCompleto;

            var itemTexto = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 23, 0, 0, razaoSocial);
            itemTexto.Negrito = true;

            notaImpressao.Add(itemTexto);

            var endereco = "";

            endereco = "CNPJ: " + nota.Filial.CNPJ.Trim() + " IE: " + nota.Filial.InscricaoEstadual.Trim() + "\n";

            endereco += nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim();

            endereco += " - ";

            endereco += nota.Filial.Endereco?.Linha2.RemoveDiacritical().Trim(); ;

            endereco += !string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3)
                ? " - " + nota.Filial.Endereco?.Linha3.RemoveDiacritical().Trim()
                : "";

            endereco += ",";

            endereco += nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim();

            endereco += " - ";

            var cep = nota.Filial.Endereco?.CEP.RemoveDiacritical().Trim();

            if (!cep.Contains("-") && cep.Length > 6)
            {
                cep = cep.Insert(5, "-");
            }

            endereco += cep.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim();

            endereco += "-" + nota.Filial.Endereco?.Estado.Sigla.Trim();

            var itemTexto2 = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 18, 0, 0, endereco);

            notaImpressao.Add(itemTexto2);

            AdicionarLinha(notaImpressao);

            string via = "";

            // The cancellation title depends on the note's model number in the same three cases as
            // the other cancellation layout.
            if (nota.NumeroModeloFiscal == "59") //sat
                via += "Cupom Fiscal Eletronico SAT \nCANCELAMENTO \n";
            else if (nota.NumeroModeloFiscal == "65") //NFCE
                via += "CANCELAMENTO NFC-e\n";
            else //NFE
                via += "CANCELAMENTO NF-e\n";

            var itemTextoSat = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.CENTER, 22, 0, 0, via);
            itemTextoSat.Negrito = true;

            notaImpressao.Add(itemTextoSat);

            AdicionarLinha(notaImpressao);



            //informações do cupom fisca eletrônico de cancelamento
            if (nota.NumeroModeloFiscal == "59") //sat
            {
                string cupomFiscalEletronicoCancel = "";

                // This Substring needs a key of at least 31 characters.
                string equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

                cupomFiscalEletronicoCancel += "Cupom fiscal eletronico cancelado \n";

                if (!string.IsNullOrEmpty(nota.Cpf))
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
               if (nota.Cliente != null && !string.IsNullOrEmpty(nota.Cliente.CPF))
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cliente.CPF.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n";
                }
                else
                {
                    cupomFiscalEletronicoCancel += "CPF/CNPJ do Consumidor: Consumidor nao identificado" + "\n";
                }

                // The homologation warning goes into the layout before the accumulated SAT text
                // item.
                if (tipoAmbienteCFE == (int)TipoAmbienteCFE.Homologacao)
                    notaImpressao.Add(new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 26, 0, 0, "Nota emitida em ambiente de homologacao - sem valor fiscal"));

                // The fixed-width labels are padded with spaces so the values line up in one
                // monospace block.
                cupomFiscalEletronicoCancel += "EQUIPAMENTO " + equipamento + "\n";


                cupomFiscalEletronicoCancel += "NUMERO      " + nota.Numero + "\n";
                cupomFiscalEletronicoCancel += "SÉRIE       " + nota.Serie.Codigo + "\n";

                cupomFiscalEletronicoCancel += "EMISSAO     " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\n";

                cupomFiscalEletronicoCancel += "TOTAL       " + nota.Valor.ToString("C") + "\n";

                cupomFiscalEletronicoCancel += "CHAVE DE ACESSO\n";

                cupomFiscalEletronicoCancel += nota.NFE.Chave + "\n";

                var txt1 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, cupomFiscalEletronicoCancel);

                notaImpressao.Add(txt1);

                notaImpressao.Add(new ObjPrint { Conteudo = nota.NFE.Chave, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 1 });

                AdicionarLinha(notaImpressao);
            }
            else//OUTROS DOCUMENTOS
            {

                string outrosDocumentos = "";

                // Unlike the other cancellation layout, this branch does not check the key length,
                // so any key shorter than 31 characters throws here.
                string nfe = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);


                outrosDocumentos += "NUMERO      " + nota.Numero + "\n";
                outrosDocumentos += "SÉRIE      " + nota.Serie.Codigo + "\n";

                outrosDocumentos += "EMISSAO     " + DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + "\n";

                outrosDocumentos += "CHAVE DE ACESSO\n";

                outrosDocumentos += nota.NFE.Chave + "\n";

                var txt1 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, outrosDocumentos);

                notaImpressao.Add(txt1);

                AdicionarLinha(notaImpressao);
            }


            var protocoloBuilder = "";

            // For non-SAT models, protoloBuilder takes the caller's cancellation protocol and, for
            // Status "3", the contingency line. Nothing in the branch adds that text to the
            // layout.
            if (nota.NumeroModeloFiscal != "59")
            {
                if (!string.IsNullOrEmpty(protocolo))
                {
                    protocoloBuilder += "Protocolo de Autorizacao Cancelamento\n";

                    protocoloBuilder += protocolo.RemoveDiacritical() + "\n";
                }

                if (nota.NFE.Status == "3")
                {
                    protocoloBuilder += "Nota Emitida em contingencia\n";

                    protocoloBuilder += protocolo.RemoveDiacritical() + "\n";
                }
            }
            else
            {
                // For model 59, the cancellation key is fetched from the business layer by
                // IDCFSAT.
                var chaveCancelamento = jalriren.biz.NotaFiscal.GetChaveCancelamento(nota.IDCFSAT);

                var equipamento = nota.NFE.Chave.RemoveDiacritical().Substring(22, 9);

                protocoloBuilder += "Cupom fiscal eletronico de cancelamento\n";

                protocoloBuilder += "EQUIPAMENTO " + equipamento + "\n";

                // When there is no cancellation date, the current time is printed instead.
                protocoloBuilder += "Data Cancel " + (nota.DataCancelamento ?? DateTime.Now).ToString("dd/MM/yyyy HH:mm:ss") + "\n";

                protocoloBuilder += "CHAVE DE ACESSO\n";

                protocoloBuilder += chaveCancelamento + "\n";

                var txt1 = new ObjPrint(Fontes.MONOSPACE, Alinhamentos.LEFT, 18, 0, 0, protocoloBuilder);

                notaImpressao.Add(txt1);

                notaImpressao.Add(new ObjPrint { Conteudo = chaveCancelamento, ImpressaoBarcode = true, Barcode = new BarCodeSettings(BarCodes.CODE_128, 120, 120), AvancarLinhaDepois = 6 });
            }

            return notaImpressao;
        }

        /// <summary>
        /// Appends a section rule of 32 underscores in bold DEFAULT_BOLD. Each layout builder calls
        /// it between sections.
        /// </summary>
        private static void AdicionarLinha(List<ObjPrint> notaImpressao)
        {
            var itensNotaClassesSalvasBrutoComozinho = "________________________________";

            var itensNotaClassesSalvasBrutoLojaBranco = new ObjPrint(Fontes.DEFAULT_BOLD, Alinhamentos.LEFT, 23, 0, 0, itensNotaClassesSalvasBrutoComozinho);
            itensNotaClassesSalvasBrutoLojaBranco.Negrito = true;

            notaImpressao.Add(itensNotaClassesSalvasBrutoLojaBranco);
        }

        /// <summary>
        /// A polling endpoint that returns one document to print for the terminal, or an empty
        /// list. Printing is skipped when HabilitaImpressaoNota is not 1, or when
        /// TerminaisAssistidos is set and does not contain the terminal. Next it prints the first
        /// authorized note of model 65 or 59 for that terminal. Only when there is no authorized
        /// note does it look for a cancelled note. Each document printed is marked through the
        /// business layer after its layout is built.
        /// </summary>
        [HttpPost]
        [Route("GetImpressaoPositivo")]
        public HttpResponseMessage GetImpressaoPositivo([FromBody] ObjTransacao objTransacao)
        {
            var retorno = new JsonResponse();

            var notaImpressao = new List<ObjPrint>();

            try
            {



                // Becomes true only for SAT issue receipts. It controls whether the receipt text
                // is written to a file at the end.
                var estaImprimindo = false;

                // For terminal "002", the terminal code is written to a local diagnostic file
                // before anything else runs.
                if (objTransacao.terminal.Trim() == "002")
                    System.IO.File.WriteAllText(@"c:\temp\print.txt", (objTransacao.terminal));


                //recarrega os parametros do config3
                ConfigurationManager.RefreshSection("AppSettings");

                // Reloads AppSettings and then reads the two gating parameters.
                var habilitaImpressao = Config.GetParametro("HabilitaImpressaoNota").ValorAtual.ToInt32(1);

                var terminaisAssistidos = Config.GetParametro("TerminaisAssistidos").ValorAtual.ToString();

                //se nao setar no parametro do config, ele nao imprime
                if (habilitaImpressao != 1 || (!String.IsNullOrWhiteSpace(terminaisAssistidos) && !terminaisAssistidos.Contains(objTransacao.terminal)))
                {
                    // When printing is not enabled for the terminal, an empty marker file is
                    // written and an empty list is returned with 200.
                    System.IO.File.WriteAllText(@"c:\temp\ImpressaoNaoHabilitada.txt", "");

                    return Request.CreateResponse(HttpStatusCode.OK, notaImpressao);
                }

                System.IO.File.WriteAllText(@"c:\temp\print2.txt", (objTransacao.terminal));

                var listaNotaFiscalAutorizadaNfce = new List<NotaFiscal>();

                // Only notes of models 65 and 59 are considered, the same two codes the layout
                // methods branch on.
                var tiposParaImprimir = new string[] { "65", "59" };

                // The terminal goes to the query as a quoted literal with its single quotes
                // doubled, the same way as in GetTransacao.
                listaNotaFiscalAutorizadaNfce = jalriren.biz.NotaFiscal.GetNotaAutorizadaImprimir(tiposParaImprimir, "'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");


                // Only the first note is handled per call. Further notes wait for later polls.
                var itemListaNotaFiscalAutorizadaNfce = listaNotaFiscalAutorizadaNfce.FirstOrDefault();

                try
                {

                    System.IO.File.WriteAllText(@"c:\temp\print3.txt", (itemListaNotaFiscalAutorizadaNfce != null).ToString());

                    if (itemListaNotaFiscalAutorizadaNfce != null)//cupom fiscal
                    {

                        System.IO.File.WriteAllText(@"c:\temp\nota", "");

                        System.IO.File.WriteAllText(@"c:\temp\inicio.txt", (objTransacao.terminal + " - " + itemListaNotaFiscalAutorizadaNfce.NFE.Chave + " - " + itemListaNotaFiscalAutorizadaNfce.NFE.DataAutorizacao));

                        // An authorized note without a key or without DataAutorizacao produces no
                        // layout and is not marked by this call, so the response is an empty list.
                        if (!String.IsNullOrWhiteSpace(itemListaNotaFiscalAutorizadaNfce.NFE.Chave) && itemListaNotaFiscalAutorizadaNfce.NFE.DataAutorizacao.HasValue)
                        {

                            System.IO.File.WriteAllText(@"c:\temp\if", "");



                            //sat
                            if (itemListaNotaFiscalAutorizadaNfce.Serie.Especie.NumeroModeloFiscal == "59")
                            {
                                // SAT is chosen by the series' Especie model number. The layout
                                // methods use the note's own NumeroModeloFiscal instead, and the
                                // two are expected to agree.
                                estaImprimindo = true;

                                {


                                    // The layout is built before the note is marked. If building
                                    // throws, SetStatusCFE never runs and the inner handler
                                    // returns 409.
                                    notaImpressao = printCFEPositivo(itemListaNotaFiscalAutorizadaNfce);

                                    System.IO.File.WriteAllText(@"c:\temp\ItensImpressao.txt", (notaImpressao.Count.ToString()));

                                    // SAT notes are marked by number only.
                                    jalriren.biz.NotaFiscal.SetStatusCFE(itemListaNotaFiscalAutorizadaNfce.Numero);
                                }
                            }
                            else
                            {
                                notaImpressao = printNFCEPositivo(itemListaNotaFiscalAutorizadaNfce);

                                // NFC-e notes are marked by number, series code, branch code and
                                // IDCFSAT.
                                jalriren.biz.NotaFiscal.SetStatusImpressao(itemListaNotaFiscalAutorizadaNfce.Numero, itemListaNotaFiscalAutorizadaNfce.Serie.Codigo, itemListaNotaFiscalAutorizadaNfce.Filial.Codigo, itemListaNotaFiscalAutorizadaNfce.IDCFSAT);
                            }
                        }


                    }
                    else //cancelado
                    {
                        // The cancelled-note query uses the same model list and quoted terminal.
                        listaNotaFiscalAutorizadaNfce = jalriren.biz.NotaFiscal.GetNotaCanceladaImprimir(tiposParaImprimir, "'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");

                        var itemListaNotaFiscalAutorizadaNfceCancel = listaNotaFiscalAutorizadaNfce.FirstOrDefault();

                        // Both variables take the same first element, so the null check on the
                        // second one covers the variable used below.
                        var itemListaNotaFiscalAutorizadaNfceCancele2 = listaNotaFiscalAutorizadaNfce.FirstOrDefault();


                        if (itemListaNotaFiscalAutorizadaNfceCancele2 != null)
                        {
                            var vchaveCancel = itemListaNotaFiscalAutorizadaNfceCancel.NFE.ProtocoloCancelamento;

                            // For SAT cancellations, protocolo is passed as null. The layout then
                            // prints the cancellation key it fetches by IDCFSAT instead.
                            if (itemListaNotaFiscalAutorizadaNfceCancel.NumeroModeloFiscal == "59")
                                vchaveCancel = null;

                            notaImpressao = ImprimirCancelamentoPositivo(itemListaNotaFiscalAutorizadaNfceCancel, itemListaNotaFiscalAutorizadaNfceCancel.NFE.Chave, vchaveCancel);

                            // The cancelled note is marked with SetStatusImpressao after its
                            // layout is built, using the same four keys as for NFC-e issue
                            // receipts.
                            jalriren.biz.NotaFiscal.SetStatusImpressao(itemListaNotaFiscalAutorizadaNfceCancel.Numero, itemListaNotaFiscalAutorizadaNfceCancel.Serie.Codigo, itemListaNotaFiscalAutorizadaNfceCancel.Filial.Codigo, itemListaNotaFiscalAutorizadaNfceCancel.IDCFSAT);


                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure while building or marking writes its message to a local file and
                    // answers 409 Conflict with the message.
                    System.IO.File.WriteAllText(@"c:\temp\erroprint1.txt", ex.Message);

                    retorno.Status = JsonResponseStatus.Falha;

                    return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
                }


                // Joins the text of every item, one per line. Logo and barcode items contribute
                // their Conteudo too. The file is written only when a SAT issue receipt was built.
                var txtImprimirBuilder = new StringBuilder();

                foreach (var itemImpressao in notaImpressao)
                {
                    txtImprimirBuilder.AppendLine(itemImpressao.Conteudo);
                }

                if (estaImprimindo)
                    System.IO.File.WriteAllText(@"c:\temp\txtImprimir.txt", txtImprimirBuilder.ToString());

                // Success returns 200 with the layout, which is empty when nothing was found to
                // print.
                return Request.CreateResponse(HttpStatusCode.OK, notaImpressao);

            }
            catch (Exception ex)
            {
                // The outer handler catches failures from the config reads and the authorized-note
                // query, and answers 409 Conflict.
                retorno.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
            }
        }

        /// <summary>
        /// Does the same as GetImpressaoPositivo, but uses the logo layouts printCFE, printNFCE and
        /// ImprimirCancelamento, writes fewer diagnostic files, and writes no text dump.
        /// AppSettings is refreshed before the try block, so an exception from that call is not
        /// handled by this method.
        /// </summary>
        [HttpPost]
        [Route("GetImpressao")]
        public HttpResponseMessage GetImpressao([FromBody] ObjTransacao objTransacao)
        {
            var retorno = new JsonResponse();

            //recarrega os parametros do config3
            ConfigurationManager.RefreshSection("AppSettings");

            var notaImpressao = new List<ObjPrint>();

            try
            {
                var estaImprimindo = false;

                // An empty marker file is written on every call that gets past the refresh.
                System.IO.File.WriteAllText(@"c:\temp\print.txt", "");

                var habilitaImpressao = Config.GetParametro("HabilitaImpressaoNota").ValorAtual.ToInt32(1);

                var terminaisAssistidos = Config.GetParametro("TerminaisAssistidos").ValorAtual.ToString();

                //se nao setar no parametro do config, ele nao imprime
                if (habilitaImpressao != 1 || (!string.IsNullOrWhiteSpace(terminaisAssistidos) && !terminaisAssistidos.Contains(objTransacao.terminal)))
                    return Request.CreateResponse(HttpStatusCode.OK, notaImpressao);

                var listaNotaFiscalAutorizadaNfce = new List<NotaFiscal>();
                var tiposParaImprimir = new string[] { "65", "59" };

                listaNotaFiscalAutorizadaNfce = jalriren.biz.NotaFiscal.GetNotaAutorizadaImprimir(tiposParaImprimir, "'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");

                var itemListaNotaFiscalAutorizadaNfce = listaNotaFiscalAutorizadaNfce.FirstOrDefault();

                try
                {
                    if (itemListaNotaFiscalAutorizadaNfce != null)//cupom fiscal
                    {

                        System.IO.File.WriteAllText(@"c:\temp\nota", "");

                        System.IO.File.WriteAllText(@"c:\temp\inicio", "");

                        // A note without a key or without DataAutorizacao is neither printed nor
                        // marked by this call.
                        if (!string.IsNullOrWhiteSpace(itemListaNotaFiscalAutorizadaNfce.NFE.Chave) && itemListaNotaFiscalAutorizadaNfce.NFE.DataAutorizacao.HasValue)
                        {

                            System.IO.File.WriteAllText(@"c:\temp\if", "");



                            //sat
                            if (itemListaNotaFiscalAutorizadaNfce.Serie.Especie.NumeroModeloFiscal == "59")
                            {
                                estaImprimindo = true;

                                {
                                    // The layout is built before the note is marked, so a failure
                                    // while building leaves the note unmarked and the inner
                                    // handler returns 409.
                                    notaImpressao = printCFE(itemListaNotaFiscalAutorizadaNfce);

                                    System.IO.File.WriteAllText(@"c:\temp\ItensImpressao.txt", (notaImpressao.Count.ToString()));

                                    jalriren.biz.NotaFiscal.SetStatusCFE(itemListaNotaFiscalAutorizadaNfce.Numero);
                                }
                            }
                            else
                            {
                                notaImpressao = printNFCE(itemListaNotaFiscalAutorizadaNfce);

                                // NFC-e notes are marked with number, series, branch and IDCFSAT
                                // after the layout is built.
                                jalriren.biz.NotaFiscal.SetStatusImpressao(itemListaNotaFiscalAutorizadaNfce.Numero, itemListaNotaFiscalAutorizadaNfce.Serie.Codigo, itemListaNotaFiscalAutorizadaNfce.Filial.Codigo, itemListaNotaFiscalAutorizadaNfce.IDCFSAT);
                            }
                        }
                    }
                    else //cancelado
                    {

                        // Cancelled notes are consulted only when no authorized note was returned
                        // at all.
                        listaNotaFiscalAutorizadaNfce = jalriren.biz.NotaFiscal.GetNotaCanceladaImprimir(tiposParaImprimir, "'" + objTransacao.terminal.Trim().Replace("'", "''") + "'");

                        var itemListaNotaFiscalAutorizadaNfceCancel = listaNotaFiscalAutorizadaNfce.FirstOrDefault();

                        var itemListaNotaFiscalAutorizadaNfceCancele2 = listaNotaFiscalAutorizadaNfce.FirstOrDefault();


                        if (itemListaNotaFiscalAutorizadaNfceCancele2 != null)
                        {
                            var vchaveCancel = itemListaNotaFiscalAutorizadaNfceCancel.NFE.ProtocoloCancelamento;

                            // SAT cancellations get a null protocol, and the layout prints the
                            // fetched cancellation key instead.
                            if (itemListaNotaFiscalAutorizadaNfceCancel.NumeroModeloFiscal == "59")
                                vchaveCancel = null;

                            notaImpressao = ImprimirCancelamento(itemListaNotaFiscalAutorizadaNfceCancel, itemListaNotaFiscalAutorizadaNfceCancel.NFE.Chave, vchaveCancel);

                            jalriren.biz.NotaFiscal.SetStatusImpressao(itemListaNotaFiscalAutorizadaNfceCancel.Numero, itemListaNotaFiscalAutorizadaNfceCancel.Serie.Codigo, itemListaNotaFiscalAutorizadaNfceCancel.Filial.Codigo, itemListaNotaFiscalAutorizadaNfceCancel.IDCFSAT);

                        }
                    }
                }
                catch (Exception ex)
                {
                    // The message from a failure while building or marking goes to a local file,
                    // and the terminal receives 409 Conflict.
                    System.IO.File.WriteAllText(@"c:\temp\erroprint1.txt", ex.Message);

                    retorno.Status = JsonResponseStatus.Falha;

                    return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
                }

                return Request.CreateResponse(HttpStatusCode.OK, notaImpressao);

            }
            catch (Exception ex)
            {
                retorno.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.Conflict, ex.Message);
            }
        }

        /// <summary>
        /// Appends one timestamped line to a daily log file in the application base folder, but
        /// only when AppSettings "Log" is "1". Every exception here is swallowed, including a
        /// missing "Log" key, so logging can never make the calling endpoint fail.
        /// </summary>
        private static void LogFile(Log log)
        {
            try
            {
                var log2 = ConfigurationManager.AppSettings["Log"].ToString();

                if (log2 == "1")
                {
                    // The file name joins day, month and year without zero-padding. For example,
                    // day 5 and month 3 give "log53" followed by the year.
                    string caminho = AppDomain.CurrentDomain.BaseDirectory + String.Format("log{0}.txt", (DateTime.Now.Day.ToString() + DateTime.Now.Month.ToString() + DateTime.Now.Year.ToString()));

                    // A missing file is first created with a one-line header.
                    if (!System.IO.File.Exists(caminho))
                    {
                        using (StreamWriter sw = System.IO.File.CreateText(caminho))
                        {
                            sw.WriteLine(" Arquivo criado  ");
                        }
                    }

                    // The existing content is read in full and rewritten with the new line
                    // appended after a line feed.
                    var textoLog = System.IO.File.ReadAllText(caminho);

                    var texto = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss") + " - " + log.Texto;

                    System.IO.File.WriteAllText(caminho, textoLog + "\n" + texto);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Receives the outcome of a job the terminal obtained from GetTransacao and branches on
        /// its TipoProcessoRede. An approved sale resolves an administradora code, confirms the
        /// payment and records the conclusion, while a rejected sale records its error. For Cancel
        /// and Sync, approval records an empty conclusion and confirms the cancellation, and
        /// rejection records the error. Any exception is logged and recorded through the sale error
        /// routine. The response is 200 with no body once processing ends.
        /// </summary>
        [HttpPost]
        [Route("GravarConclusao")]
        public HttpResponseMessage GravarConclusao([FromBody] FilaTEFApp itemTEF)
        {
            try
            {
                var log = new Log();
                log.Texto = "Inicio pagamento - Tipo processo: " + itemTEF.TipoProcessoRede + " ID: " + itemTEF.ID + " Retorno: " + itemTEF.Resultado;
                LogFile(log);

                if (itemTEF.TipoProcessoRede == (int)ProcessoRedeTipo.Venda)
                {

                    // Processado equal to 1 is treated as approval, and any other value goes to
                    // the error branch.
                    if (itemTEF.Processado == 1)
                    {
                        //batch para TEF aprovado mas sem registro do código da transação
                        if (string.IsNullOrWhiteSpace(itemTEF.CodigoAutorizacao) && itemTEF.NSU_Autorizador.Length >= 3)
                            itemTEF.CodigoAutorizacao = itemTEF.NSU_Autorizador.Substring(3);

                        // The code starts as "00". It keeps that value when nothing matches and
                        // also when the lookup below throws, because the inner handler swallows
                        // the exception and processing continues.
                        var codAdministradora = "00";

                        try
                        {

                            // A payment type of "+" skips the mapping table. The code comes from
                            // the AdmCartaoPIX parameter, or stays null when that parameter is
                            // blank.
                            if (itemTEF.TipoPagamento.ToUpper().Trim() == "+")
                            {
                                codAdministradora = null;

                                var administradoraPix = Config.GetParametro("AdmCartaoPIX").ValorAtual;

                                if (!string.IsNullOrWhiteSpace(administradoraPix))
                                {
                                    codAdministradora = administradoraPix;
                                }
                            }
                            else
                            {

                                // Credit is detected by upper-casing TipoPagamento and comparing
                                // it with "C", without trimming.
                                var cred = itemTEF.TipoPagamento.ToUpper() == "C";

                                // AdministradorasDePara is read from Campo, not ValorAtual.
                                // Entries are separated by "|", and each entry is split on "," or
                                // ";" into a lower-cased, trimmed key and value. For example, "abc
                                // tipocredito,11|abc,12" maps "abc tipocredito" to 11 and "abc" to
                                // 12. A duplicate key or an entry without a separator throws, and
                                // the code then stays "00".
                                var dePara = Config.GetParametro("AdministradorasDePara").Campo;

                                var dic = new Dictionary<string, string>();

                                if (!string.IsNullOrWhiteSpace(dePara))
                                {
                                    foreach (var items in dePara.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        dic.Add(items.Split(new char[] { ',', ';' })[0].ToString().Trim().ToLower(), items.Split(new char[] { ',', ';' })[1].ToString().Trim().ToLower());
                                    }
                                }

                                // Credit uses the first key that contains both the administradora
                                // name and "tipocredito", as a substring match. Other types need
                                // an exact key match. With the example table, "ABC " as credit
                                // gives 11 and as debit gives 12. An empty administradora name is
                                // contained in every key, so credit picks the first key containing
                                // "tipocredito".
                                if (cred)
                                {
                                    if (dic.Any(a => a.Key.Contains(itemTEF.Administradora.Trim().ToLower()) && a.Key.Contains("tipocredito")))
                                    {
                                        codAdministradora = dic.FirstOrDefault(a => a.Key.Contains(itemTEF.Administradora.Trim().ToLower()) && a.Key.Contains("tipocredito")).Value;
                                    }

                                }
                                else
                                {
                                    if (dic.Any(a => a.Key == itemTEF.Administradora.Trim().ToLower()))
                                        codAdministradora = dic[itemTEF.Administradora.Trim().ToLower()];
                                }

                                // The chosen code is checked against every administradora's
                                // trimmed Codigo. When none matches, the miss is logged and an
                                // exception is thrown, which the handler below catches, so the
                                // payment is still confirmed with the unmatched code.
                                var administradoras = jalriren.biz.Administradora.GetAll();

                                var administradora = administradoras.FirstOrDefault(x => x.Codigo.Trim() == codAdministradora.Trim());

                                if (administradora == null)
                                {
                                    var log1 = new Log();
                                    log1.Texto = "ADM nao encontrada ID: " + itemTEF.ID;
                                    LogFile(log1);

                                    Console.WriteLine("adm nao encontrada   ID: " + itemTEF.ID);
                                    throw new Exception();
                                }

                            }
                        }
                        catch (Exception ex)
                        {
                            var log1 = new Log();
                            log1.Texto = String.Format("Erro adm  - {0} - {1}", ex.Message, ex.StackTrace) + " ID: " + itemTEF.ID;
                            LogFile(log1);

                            Console.WriteLine(String.Format("Erro - {0} - {1}", ex.Message, ex.StackTrace));
                        }
                        // From here on, failures are no longer absorbed by the inner handler. They
                        // reach the outer handler, which records an error for the item.
                        var log2 = new Log();
                        log2.Texto = "Tef Existente ID: " + itemTEF.ID;
                        LogFile(log2);
                        var itemTEFExistente = TEF.Get(itemTEF.ID);

                        var log3 = new Log();
                        log3.Texto = "Confirma  ID: " + itemTEF.ID;
                        LogFile(log3);
                        // The payment is confirmed before the conclusion is recorded. ID and
                        // Pedido are passed as strings, with the code resolved above, which may be
                        // "00" or null.
                        TEF.ConfirmaPagamentoTEF(itemTEF.ID.ToString(), itemTEF.Pedido.ToString(), itemTEF.NSU_Autorizador, codAdministradora, itemTEF.CodigoAutorizacao);

                        var log4 = new Log();
                        log4.Texto = "Grava  ID: " + itemTEF.ID;
                        LogFile(log4);
                        var log5 = new Log();
                        log5.Texto = "itemTEF Campos " +
                            "Resultado " + itemTEF.Resultado + "\n" +
                            "CupomCliente " + itemTEF.CupomCliente + "\n" +
                            "CupomLoja " + itemTEF.CupomLoja + "\n" +
                            "NSU_SiTef " + itemTEF.NSU_SiTef + "\n" +
                            "CodigoAutorizacao " + itemTEF.CodigoAutorizacao + "\n" +
                            "NSU_Autorizador " + itemTEF.NSU_Autorizador + "\n" +
                            "DataHoraTransacao " + itemTEF.DataHoraTransacao + "\n" +
                            "codAdministradora " + codAdministradora + "\n" +
                            "Administradora " + itemTEF.Administradora + "\n"
                            + " ID: " + itemTEF.ID;
                        LogFile(log5);
                        // The conclusion stores the terminal's coupon texts, NSUs, authorization
                        // code, transaction time, the resolved code and the raw administradora
                        // name.
                        TEF.GravaConclusao(itemTEF.ID.ToString(), itemTEF.Resultado, itemTEF.CupomCliente, itemTEF.CupomLoja, itemTEF.NSU_SiTef, itemTEF.NSU_Autorizador, itemTEF.CodigoAutorizacao, itemTEF.DataHoraTransacao, codAdministradora, itemTEF.Administradora, "", true);

                        var log6 = new Log();
                        log6.Texto = "Conclui  ID: " + itemTEF.ID;
                        LogFile(log6);

                    }
                    else
                    {
                        var log6 = new Log();
                        log6.Texto = "Grava resultado erro:  " + itemTEF.Resultado + " ID: " + itemTEF.ID;
                        LogFile(log6);
                        // A rejected sale stores only the terminal's Resultado as its error.
                        TEF.GravaResultadoErro(itemTEF.ID.ToString(), itemTEF.Resultado, true);
                    }


                }

                // Cancellations are confirmed with an empty conclusion. A rejection stores the
                // terminal's Resultado through the cancellation error routine.
                if (itemTEF.TipoProcessoRede == (int)ProcessoRedeTipo.Cancel)
                {
                    if (itemTEF.Processado == 1)
                    {
                        TEFCancel.GravaConclusaoCancel(itemTEF.ID.ToString(), "", "", "", "");
                        TEFCancel.ConfirmaCancelamentoTEF(itemTEF.ID.ToString());
                    }
                    else
                    {
                        TEFCancel.GravaResultadoErroCancel(itemTEF.ID.ToString(), itemTEF.Resultado);
                    }
                }

                // Sync items go through exactly the same TEFCancel calls as cancellations.
                if (itemTEF.TipoProcessoRede == (int)ProcessoRedeTipo.Sync)
                {
                    if (itemTEF.Processado == 1)
                    {
                        TEFCancel.GravaConclusaoCancel(itemTEF.ID.ToString(), "", "", "", "");
                        TEFCancel.ConfirmaCancelamentoTEF(itemTEF.ID.ToString());
                    }
                    else
                    {
                        TEFCancel.GravaResultadoErroCancel(itemTEF.ID.ToString(), itemTEF.Resultado);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the branches above is logged with its stack trace, and the item's
                // result is then recorded through TEF.GravaResultadoErro, whatever its
                // TipoProcessoRede.
                var log1 = new Log();
                log1.Texto = "Erro encontrado " + ex.Message + " - "+ ex.StackTrace + " ID: " +  itemTEF.ID;
                LogFile(log1);
                TEF.GravaResultadoErro(itemTEF.ID.ToString(), itemTEF.Resultado, true);
            }

            // A closing "Finalizado" log line marks the end of each call, whether it succeeded or
            // failed.
            var log8 = new Log();
            log8.Texto = "Finalizado";
            LogFile(log8);

            var response = Request.CreateResponse(HttpStatusCode.OK);

            return response;
        }

        /// <summary>
        /// Returns the URLPOS parameter as a plain string. Unlike the other endpoints, a failure
        /// here answers 500 Internal Server Error rather than 409.
        /// </summary>
        [HttpGet]
        [Route("GetUrl")]
        public HttpResponseMessage GetURL()
        {
            var retorno = new JsonResponse();

            try
            {
                string urlPOS = Config.GetParametro("URLPOS").ValorAtual.ToString();

                return Request.CreateResponse(HttpStatusCode.OK, urlPOS);
            }
            catch (Exception ex)
            {
                retorno.Status = JsonResponseStatus.Falha;

                return Request.CreateResponse(HttpStatusCode.InternalServerError, ex.Message);
            }
        }
    }
}
