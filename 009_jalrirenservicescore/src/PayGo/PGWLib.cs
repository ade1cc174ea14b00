/*
 * Runs one card sale or sale void through PGWebLib for a TEF queue item and writes the outcome
 * back to the sale or void queue. The caller sets Cancelamento and then calls setValores, which
 * fills the per-transaction PWINFO map and the item id. startTransaction then opens the
 * transaction, sends the mandatory parameters followed by that map, and loops on PW_iExecTransac.
 * In that loop each requested datum is answered from the map, from the menu defaults, or by a
 * PIN-pad capture followed through PW_iPPEventLoop. getTransactionResult reads every E_PWINFO code
 * back. confirmUndoTransaction uses that list, together with the final code kept in ultimoRetorno,
 * to record success or error and to confirm or undo the transaction in PayGo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using jalriren.services.core.PayGo.CustomObjects;
using jalriren.services.core.PayGo.Enums;

namespace jalriren.services.core.PayGo
{
    /// <summary>
    /// Transação de cartão pela PayGo Web (PGWebLib) para um item da fila de TEF: venda (TEFPayGo) ou
    /// cancelamento (TEFPayGoCancel). O serviço roda sem operador: os dados que a biblioteca pede são
    /// os da fila (valor, parcelas, tipo de cartão, dados da transação original), as opções padrão dos
    /// menus, e as capturas no PIN-pad (cartão, senha, chip) feitas pelo próprio cliente.
    /// </summary>
    public class PGWLib
    {
        /// <summary>
        /// Shared by all instances so that PW_iInit runs once per process. It is set only after
        /// PW_iInit succeeds, so after a failed init the next constructor called with inicializar
        /// true tries again.
        /// </summary>
        private static bool inicializada;

        /// <summary>
        /// PWINFO values of the current transaction, filled by setValores. startTransaction sends
        /// all of them before executing, and CapturarDado looks here first when the library asks
        /// for a menu or typed value.
        /// </summary>
        private readonly Dictionary<E_PWINFO, string> valores = new Dictionary<E_PWINFO, string>();
        /// <summary>
        /// Queue item id used for every status, error and conclusion write. Only setValores sets
        /// it, so setValores must run before the other calls.
        /// </summary>
        private string id;
        /// <summary>
        /// The last PWRET code from startTransaction, or the code of the capture that failed.
        /// confirmUndoTransaction treats anything other than PWRET_OK as a transaction that was not
        /// approved.
        /// </summary>
        private short ultimoRetorno;

        /// <summary>Indica que a transação é um cancelamento (os registros vão para a fila de cancelamento).</summary>
        public bool Cancelamento { get; set; }

        public PGWLib(bool inicializar)
        {
            if (inicializar && !inicializada)
            {
                // Working directory for the library, next to the executable. CreateDirectory does
                // nothing if the folder already exists.
                var diretorio = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PGWebLib");
                Directory.CreateDirectory(diretorio);

                var retorno = Interop.PW_iInit(diretorio);
                // On failure, the message is read through GetResult. If the library has no
                // message, GetResult gives null and string.Format prints it as empty.
                if (retorno != (short)E_PWRET.PWRET_OK)
                    throw new ApplicationException(string.Format("Não foi possível iniciar a biblioteca PayGo ({0}). {1}", retorno, GetResult(E_PWINFO.PWINFO_RESULTMSG)));

                inicializada = true;
            }
        }

        /// <summary>
        /// Dados da transação. <paramref name="valor"/> vem em centavos, só dígitos;
        /// <paramref name="tipoTransacao"/> é 1 para crédito e 2 para débito. No cancelamento,
        /// <paramref name="nsu"/>, <paramref name="codigoAutorizacao"/> e <paramref name="data"/> são os da venda original.
        /// </summary>
        public void setValores(jalriren.entities.Config config, int parcelas, string valor, string id, int tipoTransacao,
            string nsu = null, string codigoAutorizacao = null, DateTime? data = null)
        {
            this.id = id;
            // Cleared so that values from an earlier transaction on the same instance, such as
            // installments or the original NSU, are not sent again.
            valores.Clear();

            valores[E_PWINFO.PWINFO_CURRENCY] = "986";
            // With exponent 2 the amount is read in cents: valor "1050" stands for 10.50.
            valores[E_PWINFO.PWINFO_CURREXP] = "2";
            valores[E_PWINFO.PWINFO_TOTAMNT] = valor;
            // The queue id is also sent as the fiscal reference.
            valores[E_PWINFO.PWINFO_FISCALREF] = id;
            valores[E_PWINFO.PWINFO_CARDTYPE] = tipoTransacao.ToString();

            // Config and Filial may be null. The CNPJ is sent only when present, after
            // RemoveCaracteresCPFCNPJ has run on it.
            if (!string.IsNullOrWhiteSpace(config?.Filial?.CNPJ))
                valores[E_PWINFO.PWINFO_MERCHCNPJCPF] = config.Filial.CNPJ.RemoveCaracteresCPFCNPJ();

            if (Cancelamento)
            {
                // A void sends the same amount again as the original amount. NSU and authorisation
                // code are trimmed, and each is left out when blank.
                valores[E_PWINFO.PWINFO_TRNORIGAMNT] = valor;
                if (!string.IsNullOrWhiteSpace(nsu)) valores[E_PWINFO.PWINFO_TRNORIGNSU] = nsu.Trim();
                if (!string.IsNullOrWhiteSpace(codigoAutorizacao)) valores[E_PWINFO.PWINFO_TRNORIGAUTH] = codigoAutorizacao.Trim();
                if (data.HasValue)
                {
                    // Original date and time are sent as two fields, formatted ddMMyy and HHmmss.
                    valores[E_PWINFO.PWINFO_TRNORIGDATE] = data.Value.ToString("ddMMyy");
                    valores[E_PWINFO.PWINFO_TRNORIGTIME] = data.Value.ToString("HHmmss");
                }
            }
            else if (tipoTransacao == 1 && parcelas > 1)
            {
                // Crédito parcelado pelo estabelecimento.
                valores[E_PWINFO.PWINFO_FINTYPE] = "4";
                // Only credit (tipoTransacao 1) with more than one installment gets here: parcelas
                // 3 sends FINTYPE "4" and INSTALLMENTS "3".
                valores[E_PWINFO.PWINFO_INSTALLMENTS] = parcelas.ToString();
            }
            else
            {
                // Debit, and credit with 0 or 1 installment, go as FINTYPE "1" with no installment
                // count. Voids send no FINTYPE at all.
                valores[E_PWINFO.PWINFO_FINTYPE] = "1";
            }
        }

        /// <summary>
        /// Executa a transação até o fim, respondendo aos dados que a biblioteca pedir. Retorna o código
        /// PWRET_xxx final (0 quando aprovada; -2599 quando há uma transação pendente no PayGo).
        /// </summary>
        public int startTransaction(E_PWOPER operacao, List<PW_Parameter> obrigatorios)
        {
            // If opening fails, that code is returned before any parameter is sent, and
            // ultimoRetorno keeps it for confirmUndoTransaction.
            ultimoRetorno = Interop.PW_iNewTransac((byte)operacao);
            if (ultimoRetorno != (short)E_PWRET.PWRET_OK)
                return ultimoRetorno;

            // The mandatory automation data is sent before this transaction's own values.
            foreach (var parametro in obrigatorios)
                Interop.PW_iAddParam((ushort)parametro.parameterCode, parametro.parameterValue);

            foreach (var valor in valores)
                Interop.PW_iAddParam((ushort)valor.Key, valor.Value);

            while (true)
            {
                // A fresh array of 10 is built on every pass. quantidade goes in as the array size
                // and comes back as the number of entries the library filled.
                short quantidade = 10;
                var dados = new PW_GetData[quantidade];
                for (int i = 0; i < dados.Length; i++)
                {
                    // Menu buffers are allocated for MaxItensMenu entries, 41 bytes per text and
                    // 256 bytes per value, before the array is marshalled in.
                    dados[i].vszTextoMenu = new byte[PW_GetData.MaxItensMenu * 41];
                    dados[i].vszValorMenu = new byte[PW_GetData.MaxItensMenu * 256];
                }
                ultimoRetorno = Interop.PW_iExecTransac(dados, ref quantidade);

                // Only PWRET_MOREDATA keeps the loop going. PWRET_OK (approved),
                // PWRET_FROMHOSTPENDTRN and any error end the transaction with that code.
                if (ultimoRetorno != (short)E_PWRET.PWRET_MOREDATA)
                    return ultimoRetorno;

                // Entries are answered in order, passing their array index, which the PIN-pad
                // functions take. The first answer that isn't PWRET_OK ends the transaction with
                // that code, for example PWRET_CANCEL for a request nobody can answer.
                for (int i = 0; i < quantidade; i++)
                {
                    var retornoCaptura = CapturarDado(dados[i], (ushort)i);
                    if (retornoCaptura != (short)E_PWRET.PWRET_OK)
                    {
                        ultimoRetorno = retornoCaptura;
                        return ultimoRetorno;
                    }
                }
            }
        }

        /// <summary>Todos os dados do resultado da transação que a biblioteca devolve.</summary>
        public List<PW_Parameter> getTransactionResult()
        {
            var resultado = new List<PW_Parameter>();
            // Asks for every E_PWINFO member, the PND ones included. Codes the library has no
            // value for give null from GetResult and are left out of the list.
            foreach (E_PWINFO info in Enum.GetValues(typeof(E_PWINFO)))
            {
                var valor = GetResult(info);
                if (valor != null)
                    resultado.Add(PayGoUtils.Parametro(info, valor));
            }
            return resultado;
        }

        /// <summary>
        /// Fecha a transação: aprovada, grava a conclusão na fila (venda ou cancelamento) e a confirma no
        /// PayGo; se a gravação falhar, desfaz a transação. Negada, grava o erro na fila. Com uma transação
        /// pendente no PayGo (parâmetro "Pendente"), desfaz a pendente e devolve o item para ser refeito.
        /// </summary>
        public void confirmUndoTransaction(List<PW_Parameter> retorno)
        {
            // Looks a value up by enum member name, which Parametro stores as parameterName. A
            // missing or null value becomes an empty string, so PW_iConfirmation never receives
            // null.
            Func<E_PWINFO, string> valor = info => retorno.FirstOrDefault(p => p.parameterName == info.ToString())?.parameterValue ?? string.Empty;

            // A pending transaction is undone with its PND references, and the item gets an error
            // so it can be processed again. Nothing of the current transaction is confirmed.
            if (retorno.Any(p => p.parameterName == "Pendente"))
            {
                Interop.PW_iConfirmation((uint)E_PWCNF.PWCNF_REV_MANU_AUT, valor(E_PWINFO.PWINFO_PNDREQNUM), valor(E_PWINFO.PWINFO_PNDAUTLOCREF),
                    valor(E_PWINFO.PWINFO_PNDAUTEXTREF), valor(E_PWINFO.PWINFO_PNDVIRTMERCH), valor(E_PWINFO.PWINFO_PNDAUTHSYST));
                GravarErro("Havia uma transação pendente no PayGo, que foi desfeita. Refazer o processo de pagamento.");
                return;
            }

            // Confirmation is needed only when PWINFO_CNFREQ is "1". Otherwise no PW_iConfirmation
            // call is made on any path below.
            bool confirmar = valor(E_PWINFO.PWINFO_CNFREQ) == "1";

            // A transaction that was not approved but asks for confirmation is undone as a manual
            // reversal. The error recorded is PayGo's message, or "Transação não realizada pelo
            // PayGo (-2491)." when there is none and the code was PWRET_CANCEL.
            if (ultimoRetorno != (short)E_PWRET.PWRET_OK)
            {
                if (confirmar)
                    Confirmar(E_PWCNF.PWCNF_REV_MANU_AUT, valor);

                var mensagem = valor(E_PWINFO.PWINFO_RESULTMSG);
                GravarErro(string.IsNullOrWhiteSpace(mensagem) ? string.Format("Transação não realizada pelo PayGo ({0}).", ultimoRetorno) : mensagem);
                return;
            }

            try
            {
                // Each receipt falls back to the full receipt when its own copy is empty.
                var cupomCliente = valor(E_PWINFO.PWINFO_RCPTCHOLDER);
                var cupomLoja = valor(E_PWINFO.PWINFO_RCPTMERCH);
                if (string.IsNullOrWhiteSpace(cupomCliente)) cupomCliente = valor(E_PWINFO.PWINFO_RCPTFULL);
                if (string.IsNullOrWhiteSpace(cupomLoja)) cupomLoja = valor(E_PWINFO.PWINFO_RCPTFULL);

                // A void records its conclusion and marks it confirmed in the void queue. A sale
                // goes to Controllers.TEF.GravarConclusao with ultimoRetorno, which is always "0"
                // at this point.
                if (Cancelamento)
                {
                    jalriren.biz.TEFCancel.GravaConclusaoCancel(id, cupomCliente, cupomLoja, valor(E_PWINFO.PWINFO_AUTEXTREF), valor(E_PWINFO.PWINFO_DATETIME));
                    jalriren.biz.TEFCancel.ConfirmaCancelamentoTEF(id);
                }
                else
                {
                    Controllers.TEF.GravarConclusao(id, ultimoRetorno.ToString(), cupomCliente, cupomLoja, valor(E_PWINFO.PWINFO_AUTLOCREF),
                        valor(E_PWINFO.PWINFO_AUTEXTREF), valor(E_PWINFO.PWINFO_AUTHCODE), valor(E_PWINFO.PWINFO_DATETIME),
                        valor(E_PWINFO.PWINFO_AUTHSYST), valor(E_PWINFO.PWINFO_CARDNAME));
                }
            }
            catch (Exception)
            {
                // If writing the conclusion throws, an approved transaction that needs
                // confirmation is reversed in PayGo, and then the exception is rethrown to the
                // caller.
                if (confirmar)
                    Confirmar(E_PWCNF.PWCNF_REV_OTHER_AUT, valor);
                throw;
            }

            // Reached only after the queue write succeeded.
            if (confirmar)
                Confirmar(E_PWCNF.PWCNF_CNF_AUTO, valor);
        }

        public static void GravarResultadoErro(string id, string mensagem)
        {
            jalriren.biz.TEF.GravaResultadoErro(id, mensagem);
        }

        public static void GravaResultadoErroCancel(string id, string mensagem)
        {
            jalriren.biz.TEFCancel.GravaResultadoErroCancel(id, mensagem);
        }

        private void GravarErro(string mensagem)
        {
            // Printed to the console and written as the error of the sale or void item, chosen by
            // Cancelamento.
            Console.WriteLine(mensagem);
            if (Cancelamento)
                GravaResultadoErroCancel(id, mensagem);
            else
                GravarResultadoErro(id, mensagem);
        }

        private void GravarStatus(string mensagem)
        {
            // Progress messages, such as PIN-pad prompts and unexpected requests, go to the item's
            // status, not to its error.
            Console.WriteLine(mensagem);
            if (Cancelamento)
                jalriren.biz.TEFCancel.GravaStatusCancel(id, mensagem);
            else
                jalriren.biz.TEF.GravaStatus(id, mensagem);
        }

        private static void Confirmar(E_PWCNF status, Func<E_PWINFO, string> valor)
        {
            // Uses the references of the current transaction. A pending transaction is undone with
            // the PND values directly in confirmUndoTransaction.
            Interop.PW_iConfirmation((uint)status, valor(E_PWINFO.PWINFO_REQNUM), valor(E_PWINFO.PWINFO_AUTLOCREF),
                valor(E_PWINFO.PWINFO_AUTEXTREF), valor(E_PWINFO.PWINFO_VIRTMERCH), valor(E_PWINFO.PWINFO_AUTHSYST));
        }

        private static string GetResult(E_PWINFO info)
        {
            // Capacity 10000 is passed as the buffer size. Any return other than PWRET_OK gives
            // null, which callers read as "no value".
            var buffer = new StringBuilder(10000);
            return Interop.PW_iGetResult((short)info, buffer, (uint)buffer.Capacity) == (short)E_PWRET.PWRET_OK ? buffer.ToString() : null;
        }

        /// <summary>Responde a um dado pedido por PW_iExecTransac.</summary>
        private short CapturarDado(PW_GetData dado, ushort indice)
        {
            switch ((E_PWDAT)dado.bTipoDeDado)
            {
                case E_PWDAT.PWDAT_MENU:
                    {
                        string valor;
                        // A menu is answered with the value stored in valores for that identifier,
                        // or else with the default item bItemInicial, or with item 0 when that
                        // index is out of range. For example, bItemInicial 5 with 3 options picks
                        // item 0.
                        if (!valores.TryGetValue((E_PWINFO)dado.wIdentificador, out valor))
                            valor = dado.ValorMenu(dado.bItemInicial < dado.bNumOpcoesMenu ? dado.bItemInicial : 0);
                        return Interop.PW_iAddParam(dado.wIdentificador, valor);
                    }
                case E_PWDAT.PWDAT_TYPED:
                    {
                        string valor;
                        // A typed field uses valores first, then the library's initial value, then
                        // an empty string if nulls are accepted. Otherwise the prompt is recorded
                        // as status and the transaction is cancelled.
                        if (!valores.TryGetValue((E_PWINFO)dado.wIdentificador, out valor))
                        {
                            if (!string.IsNullOrEmpty(dado.szValorInicial))
                                valor = dado.szValorInicial;
                            else if (dado.bAceitaNulo == 1)
                                valor = string.Empty;
                            else
                            {
                                GravarStatus("Dado não previsto pedido pelo PayGo: " + dado.szPrompt);
                                return (short)E_PWRET.PWRET_CANCEL;
                            }
                        }
                        return Interop.PW_iAddParam(dado.wIdentificador, valor);
                    }
                case E_PWDAT.PWDAT_CARDINF:
                    // Each PIN-pad request starts the capture for this entry's index and then
                    // waits for it to finish in AguardarPinPad.
                    return AguardarPinPad(Interop.PW_iPPGetCard(indice));
                case E_PWDAT.PWDAT_PPENTRY:
                    return AguardarPinPad(Interop.PW_iPPGetData(indice));
                case E_PWDAT.PWDAT_PPENCPIN:
                    return AguardarPinPad(Interop.PW_iPPGetPIN(indice));
                case E_PWDAT.PWDAT_CARDOFF:
                    return AguardarPinPad(Interop.PW_iPPGoOnChip(indice));
                case E_PWDAT.PWDAT_CARDONL:
                    return AguardarPinPad(Interop.PW_iPPFinishChip(indice));
                case E_PWDAT.PWDAT_PPCONF:
                    return AguardarPinPad(Interop.PW_iPPConfirmData(indice));
                case E_PWDAT.PWDAT_PPREMCRD:
                    return AguardarPinPad(Interop.PW_iPPRemoveCard());
                case E_PWDAT.PWDAT_PPGENCMD:
                    return AguardarPinPad(Interop.PW_iPPGenericCMD(indice));
                case E_PWDAT.PWDAT_PPDATAPOSCNF:
                    return AguardarPinPad(Interop.PW_iPPPositiveConfirmation(indice));
                // Barcode, user authentication and any other type cancel the transaction, since no
                // operator is there to answer.
                default:
                    GravarStatus("Dado não previsto pedido pelo PayGo: " + dado.szPrompt);
                    return (short)E_PWRET.PWRET_CANCEL;
            }
        }

        /// <summary>Acompanha a captura no PIN-pad (PW_iPPEventLoop) até terminar, gravando as mensagens na fila.</summary>
        private short AguardarPinPad(short retornoInicio)
        {
            // If the capture could not start, its code is returned without polling.
            if (retornoInicio != (short)E_PWRET.PWRET_OK)
                return retornoInicio;

            var display = new StringBuilder(1000);
            while (true)
            {
                // Cleared before each poll so that only this call's message is recorded.
                display.Clear();
                var retorno = Interop.PW_iPPEventLoop(display, (uint)display.Capacity);

                // Carriage returns become spaces: "INSIRA\rCARTAO" is recorded as "INSIRA CARTAO".
                // PWRET_NOTHING waits 100 ms and polls again. Any other code, PWRET_OK included,
                // ends the capture and becomes CapturarDado's result.
                if (retorno == (short)E_PWRET.PWRET_DISPLAY)
                    GravarStatus(display.ToString().Replace("\r", " ").Trim());
                else if (retorno == (short)E_PWRET.PWRET_NOTHING)
                    Thread.Sleep(100);
                else
                    return retorno;
            }
        }
    }
}
