/*
 * Processes pending TEF card cancellations for this terminal through the CliSiTef interactive
 * library. Start loads Config and calls Configura, which binds the library to the server and
 * checks the pinpad; Run then fetches the queued items and passes each to cancelamentoTEF. That
 * method opens a GPC or GPD function and loops on ContinuaFuncaoSiTefInterativo, answering prompts
 * with the item's value, date and NSU. RotinaResultado prints the receipts and keeps them in
 * static fields, and the method then finalizes and records the outcome. Status, errors and
 * conclusions are written through the biz-layer TEFCancel, and every item processed shares the
 * static fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using jalriren.entities;
using jalriren.biz;
using System.Runtime.InteropServices;
using jalriren.repository.Helpers;
using jalriren.repository;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.Controllers
{
    public static class TEFCancel
    {
        /// <summary>
        /// Set by cancelamentoTEF only when command 13 fails with 255 on a first attempt; Run
        /// clears it before each item and reads it afterwards to decide on one retry with the other
        /// NSU.
        /// </summary>
        static bool indicaErroCancelamento = false;
        /// <summary>
        /// Configura reads Config.Filial, so Config must be set, as Start does, before Configura
        /// runs.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        #region | Variaveis |

        // Mensagem padrão exibida no Pinpad do cliente
        public const string mensagem_padrao = "  CALVOZA POS|  SELROZO SISTEMAS";

        /// <summary>
        /// Filled by RotinaResultado from result fields 121, 122, 133 and 105 and passed to
        /// GravarConclusao; they are not cleared between items, so each holds the last value
        /// received.
        /// </summary>
        private static string _Cupom_Cliente = "";
        private static string _Cupom_Loja = "";
        private static string _NSU_Cancel = "";
        private static string _Data_Hora_Transacao = "";
        /// <summary>
        /// True once the customer receipt (field 121) arrives; it is cleared at the start of each
        /// Continua loop and sent to FinalizaFuncaoSiTefInterativo as its Confirma argument.
        /// </summary>
        private static bool ImprimiuCF = false;

        #endregion                

        #region | Métodos exportados pela biblioteca CliSiTef |

        //Configuração do SiTef
        [DllImport("CliSiTef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ConfiguraIntSiTefInterativo(
                                        [In] byte[] pEnderecoIP,
                                        [In] byte[] pCodigoLoja,
                                        [In] byte[] pNumeroTerminal,
                                        [In] Int16 ConfiguraResultado);

        //Configuração do Sitef com parametro adicional 
        [DllImport("CliSiTef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ConfiguraIntSiTefInterativoEx(
                                        [In] byte[] IPSiTef,
                                        [In] byte[] IdLoja,
                                        [In] byte[] IdTerminal,
                                        [In] Int16 Reservado,
                                        [In] byte[] ParametrosAdicionais);
        //Iniciar Função
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int IniciaFuncaoSiTefInterativo(
                                        [In] int Funcao,
                                        [In] byte[] pValor,
                                        [In] byte[] pCupomFiscal,
                                        [In] byte[] pDataFiscal,
                                        [In] byte[] pHorario,
                                        [In] byte[] pOperador,
                                        [In] byte[] pRestricoes);

        // Continua Função
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ContinuaFuncaoSiTefInterativo(
                                        ref Int32 pComando,
                                        ref Int32 pTipoCampo,
                                        ref Int16 pTamMinimo,
                                        ref Int16 pTamMaximo,
                                        [Out] byte[] pBuffer,
                                        [In] Int32 TamBuffer,
                                        [In] Int32 Continua);

        // Finalizar Função
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int FinalizaFuncaoSiTefInterativo(
                                        [In] Int32 Confirma,
                                        [In] byte[] CupomFiscal,
                                        [In] byte[] DataFiscal,
                                        [In] byte[] HoraFiscal,
                                        [In] byte[] ParamAdic);

        // Verificar a conexão com o PinPad
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int KeepAlivePinPad();

        // Escrever Mensagem no PinPad
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int EscreveMensagemPermanentePinPad(
                                                [In] byte[] Mensagem);
        // Obter a quantidade de transações pendentes
        [DllImport("CliSitef32I.dll", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        static extern int ObtemQuantidadeTransacoesPendentes(
                                        [In] byte[] DataFiscal,
                                        [In] byte[] CupomFiscal);
        #endregion


        /// <summary>
        /// Setup entry point: starts the context, loads Config and configures the library, all of
        /// which Run's cancellations depend on.
        /// </summary>
        public static void Start(string impressora = "")
        {
            Controllers.Config.StartContext();
                
            Config = jalriren.biz.Config.Get();

            Configura();
        }

        /// <summary>
        /// Configures the library and verifies the pinpad, retrying the pair up to three times with
        /// a 3-second pause after each failed attempt, so a run that never succeeds waits at least
        /// nine seconds before throwing.
        /// </summary>
        public static void Configura()
        {
            int iRetorno = 0; //int
            string strEnderecoIP = TEFSettings.IPServidor.Trim();
            string strCodigoLoja = TEFSettings.IDLoja.Trim();
            // The terminal code is left-padded to three digits behind "PV000": "7" gives
            // "PV000007" and "12" gives "PV000012"; a longer code is not cut, so "1234" gives
            // "PV0001234".
            string strNumeroTerminal = "PV000"+TEFSettings.Terminal.PadLeft(3, '0');
            Int16 sConfirmaTransacoesPendentes = 0;
            
            // The library reads C strings, so each argument is ASCII with a trailing NUL.
            byte[] pEnderecoIP = ASCIIEncoding.ASCII.GetBytes(strEnderecoIP + '\0');
            byte[] pCodigoLoja = ASCIIEncoding.ASCII.GetBytes(strCodigoLoja + '\0');
            byte[] pNumeroTerminal = ASCIIEncoding.ASCII.GetBytes(strNumeroTerminal + '\0');
            // Only the Ex call sends this, and that call runs only when a CNPJ exists, in which
            // case the value is replaced below.
            byte[] comando = ASCIIEncoding.ASCII.GetBytes("");
            if (Config.Filial?.CNPJ != null)
            {
                // The additional parameters carry the branch CNPJ as item 1 and a fixed zero
                // string as item 2, NUL-terminated.
                comando = ASCIIEncoding.ASCII.GetBytes($"[ParmsClient=1={Config.Filial.CNPJ};2=00000000000000]\0");
            }

            int tentativas = 0;
            bool iRetornoConfigura = false;
            bool iRetornoPinPad = false;
            while (tentativas < 3)
            {
                iRetorno = 0;
                Console.WriteLine("Iniciando configuração do SiTEF - ConfiguraIntSiTefInterativo");
                // Without a CNPJ the plain configure call is used, and it takes no additional
                // parameters.
                if (Config.Filial?.CNPJ != null)
                {
                    iRetorno = ConfiguraIntSiTefInterativoEx(pEnderecoIP, pCodigoLoja, pNumeroTerminal, sConfirmaTransacoesPendentes, comando);
                }
                else 
                {
                    Console.WriteLine("Nao foi possivel definir o CNPJ da empresa!");
                    iRetorno = ConfiguraIntSiTefInterativo(pEnderecoIP, pCodigoLoja, pNumeroTerminal, sConfirmaTransacoesPendentes);
                }
                // Configuration counts as successful on a return of 0. The pinpad counts as
                // present only on a positive KeepAlivePinPad result, and that check runs only
                // after configuration succeeded.
                iRetornoConfigura = (iRetorno == 0);
                if (iRetornoConfigura)
                {
                    Console.WriteLine("Verificando PinPad");
                    iRetorno = KeepAlivePinPad();
                    iRetornoPinPad = iRetorno > 0;
                }
                if (iRetornoConfigura && iRetornoPinPad)
                {
                    break;
                }

                // iRetorno holds the pinpad code when configuration succeeded and the configure
                // code otherwise; codes that TratarResultado does not list print an empty
                // description.
                Console.WriteLine("Não foi possível conectar ao Sitef ou ao Pinpad. Tentando novamente em 3 segundos. resultado: " + TratarResultado(iRetorno));
                Thread.Sleep(3000);
                tentativas++;
            }

            // A configure failure is reported ahead of a pinpad failure, and the code in the
            // message is the last configure result.
            if (!iRetornoConfigura)
                throw new ApplicationException(string.Format("Ocorreu um erro ({0}) ao executar o método ConfiguraIntSiTefInterativo", iRetorno));

            if (!iRetornoPinPad)
                throw new ApplicationException("Não foi encontrado o PinPad. Verifique se o PinPad está conectado ao computador e a configuração [PinPadCompartilhado] no arquivo CliSiTef.ini esteja configurado com a porta correta.");

            EscreveMensagemPermanentePinPad(ASCIIEncoding.ASCII.GetBytes(mensagem_padrao + '\0'));
            Console.WriteLine("Configuração concluída com sucesso.");
            Console.WriteLine(Helper.Console.GetLine());
        }
        /// <summary>
        /// Processa os cancelamentos de TEF pendentes do terminal
        /// </summary>
        public static void Run()
        {
            // Obter cancelamentos pendentes
            List<FilaTEFCancel> lista = jalriren.biz.TEFCancel.GetTEFPendenteCancelSitef(TEFSettings.Terminal);

            // Items are processed one after another, each with one attempt and at most one retry.
            foreach(FilaTEFCancel item in lista)
            {
                // Cleared per item so that a flag left by the previous item cannot trigger a retry
                // here.
                indicaErroCancelamento = false;

                cancelamentoTEF(item);
                // A retry needs both NSUs, the multiple-attempt setting enabled and the first
                // attempt flagged by the command 13 / code 255 case.
                if (!string.IsNullOrEmpty(item.NSUSITEF) && 
                    !string.IsNullOrEmpty(item.NSUAutorizador) &&
                     Settings.TEFConfig.IndicaMultiplasTentativasCancelamento &&  indicaErroCancelamento)
                {
                    // The retry switches NSU_TEF to whichever NSU was not just used. For example,
                    // if NSU_TEF "100" equals NSUAutorizador "100" and NSUSITEF is "200", the
                    // retry sends "200"; otherwise it sends the authorizer NSU.
                    if(item.NSU_TEF == item.NSUAutorizador)
                    {
                        item.NSU_TEF = item.NSUSITEF;
                    } else
                    {
                        item.NSU_TEF = item.NSUAutorizador;
                    }
                    // indicaErroCancelamento stays true here, so a second 255 on command 13
                    // records the error and returns instead of flagging again; Run makes no third
                    // attempt.
                    cancelamentoTEF(item);
                }
            }
        }


        #region Cancelatamento

        /// <summary>
        /// Function codes for IniciaFuncaoSiTefInterativo: GPC for TipoPagamento "C" or "1", GPD
        /// for "D".
        /// </summary>
        const int GPD = 211;
        const int GPC = 210;

        /// <summary>
        /// Counts consecutive command 23 waits in RotinaColeta; any other command resets it.
        /// </summary>
        private static int nVezes = 0;

        /// <summary>
        /// Cancelamento do TEF
        /// </summary>
        /// <param name="item"></param>
        private static void cancelamentoTEF(FilaTEFCancel item)
        {
            int iRetorno = 0; //int

            string itemId = item.ID.ToString();
            

            int comando = 0;
            // string.Contains matches "C", "1", "C1" and also the empty string, so an empty
            // TipoPagamento selects GPC. "D" overrides, and any other value leaves 0.
            if ("C1".Contains(item.TipoPagamento)) comando = GPC;
            if (item.TipoPagamento == "D") comando = GPD;
            // Unsupported payment types return without recording any status, error or conclusion.
            if (comando == 0) return;

            // "N2" uses the current culture, so 1234.5 becomes "1,234.50", or "1.234,50" under
            // pt-BR.
            string strValor = item.Valor.ToString("N2");
            DateTime dataFiscal = item.Data;
            // Eight digits: day, then month, then four-digit year, with no separators.
            string strDataFiscal = dataFiscal.ToString("ddMMyyyy");
            string strNSUCancelamento = item.NSU_TEF;

            // GetBytes adds another NUL and zero-pads to 20000 bytes. Because '\0' is appended
            // first, the text is never blank, so these buffers are never null.
            byte[] pValor = GetBytes(strValor + '\0');
            byte[] pDataFiscal = GetBytes(strDataFiscal + '\0');
            byte[] pNSUCancelamento = GetBytes(strNSUCancelamento + '\0');

            #region Inicia função
            //Inicia Função
            iRetorno = IniciaFuncaoSiTefInterativo(
                                        comando,
                                        pValor,
                                        null,
                                        pDataFiscal,
                                        null,
                                        null,
                                        null);

            // 10000 means the function started and needs Continua calls; any other code ends the
            // item here with no status or error written.
            if (iRetorno != 10000)
            {
                string resultado = TratarResultado(iRetorno);
                return;
            }

            #endregion                  

            #region Continua Função

            // Continua Função
            int pComando = 0; //int32
            // pComando and pTipoCampo are set by the library on each call to say what it wants and
            // which field the buffer holds.
            int pTipoCampo = 0; //int32
            short pTamMinimo = 0; //Int16
            short pTamMaximo = 0; //Int16
            // Shared in/out buffer: the library writes prompts and results into it, and whatever
            // array is assigned here before the next call is what it receives as the answer.
            byte[] pDadosComando = new byte[20000];
            int pTamBuffer = 0; //int32
            // Carries the RotinaColeta or RotinaResultado return into the next Continua call;
            // RotinaColeta returns -1 only on a command 23 timeout, and every other path gives 0.
            int pContinua = 0; //int32

            iRetorno = 0;
            // Reset per cancellation so that a receipt from an earlier item does not set Confirma.
            ImprimiuCF = false;
            do
            {

                iRetorno = ContinuaFuncaoSiTefInterativo(ref pComando, ref pTipoCampo, ref pTamMinimo, ref pTamMaximo, pDadosComando, pTamBuffer, pContinua);

                // A return of 0 skips error handling. The buffer is still processed, and because
                // the loop runs only while the return is 10000, the function then goes to
                // finalize.
                if (iRetorno != 10000 && iRetorno != 0) // Se iRetorno == 0, continua digitação
                {
                    // Each handled failure records an error and returns without calling
                    // FinalizaFuncaoSiTefInterativo or recording a conclusion.
                    if (iRetorno == -5)
                    {
                        Console.WriteLine("Sem Conexão ao SiTef. Verificar serviço de TEF. Retornando ao POS.");
                        GravarResultadoErro(itemId, "Sem Conexão ao SiTef. Verificar serviço de TEF.");
                        return;
                    }
                    else if (iRetorno == -43)
                    {
                        Console.WriteLine("Cartão foi removido, refazer o processo de pagamento. Retornando ao POS.");
                        GravarResultadoErro(itemId, "Cartão foi removido, refazer o processo de pagamento.");
                        return;
                    }
                    else if (iRetorno == -2)
                    {
                        Console.WriteLine("Operação Cancelada no PinPad, refazer o processo de pagamento. Retornando ao POS.");
                        GravarResultadoErro(itemId, "Operação Cancelada no PinPad, refazer o processo de pagamento.");
                        return;
                    }
                    else if (iRetorno == 4)
                    {
                        Console.WriteLine("Transação não foi aceita, refazer o processo de pagamento. Retornando ao POS.");
                        GravarResultadoErro(itemId, "Transação não foi aceita, refazer o processo de pagamento.");
                        return;
                    }
                    else if(iRetorno == -2022)
                    {
                        Console.WriteLine("Erro número -2022, refazer o processo de pagamento. Retornando ao POS.");
                        GravarResultadoErro(itemId, "Erro número -2022, refazer o processo de pagamento.");
                        return;
                    }
                    else if (pComando == 22 && iRetorno == 255)
                    {
                        Console.WriteLine("Transação não foi aceita. Limite inválido.");
                        GravarResultadoErro(itemId, "Transação não foi aceita. Limite inválido.");
                        return;
                    }
                    else
                    {
                        // Codes not listed in TratarResultado give an empty text, so the message
                        // may start with just a space before the code.
                        string resultado = TratarResultado(iRetorno);
                        if (!string.IsNullOrWhiteSpace(resultado))
                            Console.WriteLine(resultado);

                        Console.WriteLine(string.Format("{0} Ocorreu um erro ({1}) ao executar o método ContinuaFuncaoSiTefInterativo", resultado, iRetorno));
                        // The first 255 on command 13 for an item only flags the error. iRetorno
                        // is no longer 10000, so the loop still processes this buffer and ends,
                        // and the item is finalized and concluded before Run retries it.
                        if (iRetorno == 255 && pComando == 13 &&!indicaErroCancelamento)
                        {
                            GravarResultadoErro(itemId, "Ocorreu um problema no cancelamento, será realizado uma nova tentativa autamaticamente .");
                            indicaErroCancelamento = true;
                        } else
                        {
                            GravarResultadoErro(itemId, string.Format("{0} Ocorreu um erro ({1}) ao executar o método ContinuaFuncaoSiTefInterativo", resultado, iRetorno));
                            return;
                        }
                    }
                }

                // Takes the text up to the first NUL, lower-cases it and collapses "; " to ";" so
                // the prompt checks below ignore case.
                string buffer = GetString(pDadosComando);
                string buffer_str = buffer.ToLower().Replace("; ", ";");

                // Command 0 delivers a result field identified by pTipoCampo.
                if (pComando == 0)
                {
                    pContinua = RotinaResultado(pTipoCampo,  item, pDadosComando);    
                }
                else
                {
                    // Command 23 goes straight back to the library with the buffer and pContinua
                    // unchanged; in a do-while, continue jumps to the 10000 test, not past it.
                    if (pComando == 23)
                        continue;

                    // The same buffer is passed as both data and field, so RotinaColeta sees the
                    // current prompt.
                    pContinua = RotinaColeta(pComando, pTipoCampo, ref pTamMinimo, ref pTamMaximo, pDadosComando, pDadosComando);

                    // Commands 1 to 4 are messages, and their lower-cased text is recorded as the
                    // item's status.
                    if (new[] { 1, 2, 3, 4 }.Contains(pComando))
                    {
                        GravarStatus(itemId, buffer_str);
                    }

                    // The checks below overwrite the buffer with the answer sent on the next call;
                    // when none matches, the bytes the library wrote are sent back unchanged.
                    if (pComando == 20 && pTipoCampo == 5013)
                    {
                        pDadosComando = GetBytes("0");
                        continue;
                    }

                    // Tested on the original-case text and answered with "0", like the command 20
                    // and 22 cases.
                    if (pComando == 3 && pTipoCampo == -1 && GetString(pDadosComando).StartsWith("70"))
                    {
                        pDadosComando = GetBytes("0");
                        continue;
                    }

                    // Both command 22 messages are dismissed with "0" and the loop goes on.
                    if (pComando == 22 && buffer_str.StartsWith("fora do prazo permitido"))
                    {
                        pDadosComando = GetBytes("0");
                        continue;
                    }

                    if (pComando == 22 && buffer_str.StartsWith("data invalida"))
                    {
                        pDadosComando = GetBytes("0");
                        continue;
                    }

                    // Both value prompts are answered with the N2-formatted value from the queue
                    // item.
                    if (pComando == 34 && buffer_str.StartsWith("forneca o valor da transacao"))
                    {
                        pDadosComando = pValor;
                        continue;
                    }
                    else if (pComando == 34 && buffer_str.StartsWith("digite o valor da transacao"))
                    {
                        pDadosComando = pValor;
                        continue;
                    }

                    if (pComando == 30 && pTipoCampo == 515) //Data Fiscal
                    {
                        pDadosComando = pDataFiscal;
                        continue;
                    }
                    else if (pComando == 30 && pTipoCampo == 516) //NSU Cancelamento
                    {
                        // pNSUCancelamento comes from NSU_TEF, which Run swaps before a retry.
                        pDadosComando = pNSUCancelamento;
                        continue;
                    }

                    // The cancel confirmation is answered "0"; a command 20 with field 5013 was
                    // already answered above, because that check runs first.
                    if (pComando == 20 && buffer_str.Contains("confirma cancelamento"))
                    {
                        pDadosComando = GetBytes("0");
                        continue;
                    }

                    // A transaction missing from the log records an error, answers "1" and keeps
                    // looping, so a conclusion can still be written afterwards.
                    if (pComando == 20 && buffer_str.Contains("transacao nao localizada no log"))
                    {
                        pDadosComando = GetBytes("1");
                        GravarResultadoErro(itemId, "Transacao nao encontrada no log.");
                        continue;
                    }
                    // Only a menu whose text starts with "1:magnetico" is answered, choosing
                    // option 1; other menus get the library's own buffer back.
                    if (pComando == 21)
                    {
                        if (!string.IsNullOrWhiteSpace(buffer_str))
                        {
                            if (buffer_str.StartsWith("1:magnetico"))
                            {
                                pDadosComando = GetBytes("1");
                                continue;
                            }
                        }
                    }
                }

            } while (iRetorno == 10000);

            // Confirma is 1 only when the customer receipt arrived during this loop.
            Int16 ParamAdic = (Int16)(ImprimiuCF ? 1 : 0);
            // Finalize passes only the fiscal date. The conclusion is then recorded with the
            // static receipt and NSU fields whatever Finalize returned.
            iRetorno = FinalizaFuncaoSiTefInterativo(ParamAdic, null, pDataFiscal, null, null);
            GravarConclusao(itemId, _Cupom_Cliente, _Cupom_Loja, _NSU_Cancel, _Data_Hora_Transacao);
            #endregion

        }
        #endregion

        #region Gravar Status

        /// <summary>
        /// Thin wrappers that forward the item id, as text, to the biz-layer TEFCancel.
        /// </summary>
        private static void GravarStatus(string id, string mensagem)
        {
            jalriren.biz.TEFCancel.GravaStatusCancel(id, mensagem);
        }

        private static void GravarResultadoErro(string id, string mensagem)
        {
            jalriren.biz.TEFCancel.GravaResultadoErroCancel(id, mensagem);
        }
        private static void GravarConclusao(string id, string strCupom_Cliente, string strCupom_Loja, string strNSU_SITEF, string strData_Hora_Transacao)
        {
            jalriren.biz.TEFCancel.GravaConclusaoCancel(id, strCupom_Cliente, strCupom_Loja, strNSU_SITEF, strData_Hora_Transacao);
        }
        #endregion

        #region Funções Auxiliares
        /// <summary>
        /// Rotina de coleta de dados - Interagir com o cliente
        /// </summary>
        /// <param name="comando"></param>
        /// <param name="tipoCampo"></param>
        /// <param name="pTamanhoMinimo"></param>
        /// <param name="pTamanhoMaximo"></param>
        /// <param name="pDadosComando"></param>
        /// <param name="pCampo"></param>
        /// <returns></returns>
        static int RotinaColeta(Int32 comando, Int32 tipoCampo, ref Int16 pTamanhoMinimo, ref Int16 pTamanhoMaximo, byte[] pDadosComando, byte[] pCampo)
        {
            string buffer = GetString(pDadosComando);
            // Any command other than 23 restarts the wait counter.
            if (comando != 23)
            {
                nVezes = 0;
            }

            switch (comando)
            {
                // Display messages only log and return 0; cancelamentoTEF records them as status
                // itself.
                case 1:
                case 2:
                case 3:
                case 4: 
                            
                    Console.WriteLine("[" + comando.ToString() + ": " + buffer.ToString() + "]");
                    return 0;

                case 11:
                case 12:
                case 13:
                case 14:
                    Console.WriteLine("Apaga Visor: [" + comando.ToString() + "]");
                    return 0;

                case 20:
                    Console.WriteLine("Coleta Sim/Nao: [20: " + buffer.ToString() + "]");
                    return 0;

                case 21:
                    Console.WriteLine("Menu: [21: " + buffer.ToString() + "]");
                    // TratarOpcoes returns 0 for every input, so menu answers come only from
                    // cancelamentoTEF.
                    return TratarOpcoes(comando, tipoCampo, pDadosComando, pCampo);

                case 22:
                    Console.WriteLine("Obtem qualquer tecla: [22: " + buffer.ToString() + "]");
                    return 0;

                case 23:
                    Thread.Sleep(1000);
                    Console.Write(".");
                    // Post-increment: calls with nVezes 0 to 30 return 0, so the 32nd consecutive
                    // call, after about 32 seconds of sleeps, returns -1. The counter is not reset
                    // here, so later 23s keep returning -1 until another command arrives.
                    if (nVezes++ > 30)
                    {
                        Console.WriteLine();
                        return -1;
                    }
                    return 0;

                case 30: //Coleta dados de Reimpressão ou Cancelamento
                case 31:
                case 32:
                case 33:
                case 34:
                    // Collection commands 30 to 34 return 0, and cancelamentoTEF supplies their
                    // data.
                    return 0;

                case 37:
                    Console.WriteLine("Coleta confirmacao no PinPad: [37: " + buffer.ToString() + "]");
                    return 0;
            }
            // Unlisted commands are logged and passed to TratarComando, which returns 0 on every
            // path.
            Console.WriteLine("Comando: [" + comando.ToString() + "] TipoCampo: [" + tipoCampo.ToString() + "]");
            return TratarComando(comando, tipoCampo, pDadosComando, pCampo);
        }
        
        private static int RotinaResultado(Int32 tipoCampo, FilaTEFCancel tefCancel, byte[] buffer)
        {

            // Each result field is read as text up to its NUL, and the method returns 0 for every
            // field.
            string buffer_str = GetString(buffer);

            switch (tipoCampo)
            {
                case 105:
                    Console.WriteLine("[105] Data Transacao: [" + buffer_str.ToString() + "]");
                    _Data_Hora_Transacao = buffer_str;
                    break;

                case 121:
                    Console.WriteLine("[121] Comprovante Cliente: \r\n" + buffer_str.ToString());
                    // ImprimiuCF is set once field 121 is received, whether or not a printer was
                    // found.
                    Print(buffer_str, tefCancel);
                    _Cupom_Cliente = buffer_str;
                    ImprimiuCF = true;
                    break;

                case 122:
                    Console.WriteLine("[122] Comprovante Estabelecimento: \r\n" + buffer_str.ToString());
                    _Cupom_Loja = buffer_str;
                    Print(buffer_str, tefCancel);                   
                    break;

                // Stored as the NSU handed to GravarConclusao's strNSU_SITEF argument; field 134
                // below is only logged.
                case 133:
                    Console.WriteLine("[133] NSU Cancel: [" + buffer_str.ToString() + "]");
                    _NSU_Cancel = buffer_str;
                    break;

                case 134:
                    Console.WriteLine("[134] NSU Cancel: [" + buffer_str.ToString() + "]");
                    break;

                default:
                    Console.WriteLine("[" + tipoCampo.ToString() + "] - [" + buffer_str.ToString()+ "]");
                    break;

            }
            return 0;
        }
        #region Resultado

        /// <summary>
        /// Resultado
        /// </summary>
        /// <param name="resultado"></param>
        /// <returns></returns>
        static string TratarResultado(int resultado)
        {
            // Descrição do retorno
            switch (resultado)
            {
                // Codes not listed here, such as 0, 4, 255, 10000 or -2022, fall to the default
                // and give an empty string.
                case -1: return ("Módulo não inicializado. O PDV tentou chamar alguma rotina sem antes executar a função configura.");
                case -2: return ("Operação cancelada pelo operador.");
                case -3: return ("O parâmetro função / modalidade é inválido.");
                case -4: return ("Falta de memória no PDV.");
                case -5: return ("Sem comunicação com o SiTef.");
                case -6: return ("Operação cancelada pelo usuário (no pinpad).");
                case -7: return ("Reservado");
                case -8: return ("A CliSiTef não possui a implementação da função necessária, provavelmente está desatualizada (a CliSiTefI é mais recente).");
                case -9: return ("A automação chamou a rotina ContinuaFuncaoSiTefInterativo sem antes iniciar uma função iterativa.");
                case -10: return ("Algum parâmetro obrigatório não foi passado pela automação comercial.");
                case -12: return ("Erro na execução da rotina iterativa. Provavelmente o processo iterativo anterior não foi finalizado até o final (enquanto o retorno for igual a 10000).");
                case -15: return ("Operação cancelada pela automação comercial.");
                case -20: return ("Parâmetro inválido passado para a função.");
                case -21: return ("Utilizada uma palavra proibida, por exemplo SENHA, para coletar dados em aberto no pinpad. Por exemplo na função ObtemDadoPinpadDiretoEx.");
                case -25: return ("Erro no Correspondente bancário: Deve realizar sangria.");
                case -30: return ("Erro de acesso ao arquivo. Certifique que o usuário que roda a aplicação tem direitos de leitura/escrita.");
                case -40: return ("Transação negada pelo SiTef.");
                case -41: return ("Dados inválidos.");
                case -42: return ("Reservado ");
                case -43: return ("Problema na execução de alguma das rotinas no pinpad.");
                case -50: return ("Transação não segura.");
                case -100: return ("Erro interno do módulo.");
                case -120: return ("O cartão foi removido antes da transação ser concluída.");
                case 1: return ("Endereço IP inválido ou não resolvido");
                case 2: return ("Código da loja inválido ");
                case 3: return ("Código de terminal inválido");
                case 6: return ("Erro na inicialização do Tcp/Ip");
                case 7: return ("Falta de memória ");
                case 8: return ("Não encontrou a CliSiTef ou ela está com problemas ");
                case 9: return ("Configuração de servidores SiTef foi excedida. ");
                case 10: return ("Erro de acesso na pasta CliSiTef (possível falta de permissão para escrita) ");
                case 11: return ("Dados inválidos passados pela automação. ");
                case 12: return ("Modo seguro não ativo (possível falta de configuração no servidor SiTef do arquivo .cha)");
                case 13: return ("Caminho DLL inválido (o caminho completo das bibliotecas está muito grande).");
                default: return ("");
            }
        }
        #endregion
        #region Tratar Opções
        /// <summary>
        /// Tratar Opções
        /// </summary>
        /// <param name="comando"></param>
        /// <param name="tipoCampo"></param>
        /// <param name="pDadosComando"></param>
        /// <param name="pCampo"></param>
        /// <returns></returns>
        static int TratarOpcoes(int comando, int tipoCampo, byte[] pDadosComando, byte[] pCampo)
        {
            // Returns 0 whatever the menu, leaving the answer to cancelamentoTEF.
            int iRetorno = 0;
            return iRetorno;
        }
        #endregion
        #region Tratar Comando
        /// <summary>
        /// Tratar Comando
        /// </summary>
        /// <param name="comando"></param>
        /// <param name="tipoCampo"></param>
        /// <param name="pDadosComando"></param>
        /// <param name="pCampo"></param>
        /// <returns></returns>
        static int TratarComando(int comando, int tipoCampo, byte[] pDadosComando, byte[] pCampo)
        {
            int iRetorno = 0;
            // Every path returns 0, including the two command 34 field cases.
            if (tipoCampo == 504 && comando == 34)
                return 0;
            else if (tipoCampo == 130 && comando == 34)
                return 0;

            return iRetorno;
        }

        #endregion

        #region Funções uteis

        /// <summary>
        /// Recebe a string do pDadosComando
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        private static string GetString(byte[] buffer)
        {
            // Decodes the whole buffer as UTF-8 and keeps the text before the first NUL; a buffer
            // with no NUL yields "" rather than its content.
            var str = System.Text.Encoding.UTF8.GetString(buffer);
            int dt = str.IndexOf('\0');
            if (dt < 0) return "";

            return str.Substring(0, str.IndexOf('\0'));
        }

        /// <summary>
        /// Retorna um byte[] a partir do texto informado
        /// </summary>
        /// <param name="texto"></param>
        /// <returns></returns>
        private static byte[] GetBytes(string texto)
        {
            // Null or whitespace text gives null; every call in this class passes non-blank text.
            if (string.IsNullOrWhiteSpace(texto)) return null;

            var b = System.Text.Encoding.UTF8.GetBytes(texto + '\0');
            // The array is zero-padded to at least 20000 bytes, matching the Continua buffer;
            // GetBytes("0") gives '0' followed by 19999 zero bytes.
            Array.Resize(ref b, Math.Max(20000, texto.Length));
            return b;
        }

        private static void InserirTerminalNaImpressaoTEF(ref string mensagem, string terminal)
        {
            // Splits the receipt on "\n" and, after each line containing "PDV", inserts "Terminal:
            // <code>" right-aligned to that line's width. For a 40-character line and terminal
            // "005", the 13-character label gets 27 leading spaces; a label longer than the line
            // is neither padded nor cut.
            String[] separators = { "\n"};
            String[] words = mensagem.Split(separators, System.StringSplitOptions.None);

            List<String> novaMensagem = new List<string>();

            int indice = -1;
            foreach (string m in words)
            {
                indice++;

                if (m.Contains("PDV"))
                {
                    int tamanhoLinha = m.Length;
                    String label = "Terminal: " + terminal;
                    char caracter = ' ';
                    String textoPdv = label.PadLeft(tamanhoLinha, caracter);

                    novaMensagem.Add(m);
                    novaMensagem.Add(textoPdv);
                }
                else
                {
                    novaMensagem.Add(m);
                }
            }

            // Split always returns at least one element, so the text is always rebuilt with each
            // line followed by "\n", which adds a newline after the last line.
            if(novaMensagem != null && novaMensagem.Count > 0)
            {
                mensagem = "";
                foreach (string m in novaMensagem)
                {
                    mensagem = mensagem + m +  "\n";
                }
            } 

        }

        /// <summary>
        /// Imprimir Cupom
        /// </summary>
        /// <param name="mensagem"></param>
        private static void Print(string mensagem, FilaTEFCancel tefCancel)
        {
            // Looks up the printer for the item's terminal and application; when none is found,
            // the receipt is only logged as unprintable.
            var t = jalriren.biz.Terminal.GetTerminalImpressora(tefCancel.Terminal.Codigo, Settings.Aplicacao.AplicationName);
            if (t == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
            }
            else
            {
                // The found printer is copied onto the queue item's Terminal, which the rest of
                // the method reads.
                tefCancel.Terminal.Impressora = t.Impressora;
                tefCancel.Terminal.CodigoImpressora = t.CodigoImpressora;
                InserirTerminalNaImpressaoTEF(ref mensagem, tefCancel.Terminal.Codigo);
                // A named printer gets the text raw; otherwise it goes to the serial port from
                // PrinterSettings. Both paths append two blank lines and then ESC and character
                // 109 after the receipt.
                if (!string.IsNullOrWhiteSpace(tefCancel.Terminal.Impressora))
                {
                    try
                    {
                        var sb = new System.Text.StringBuilder();
                        sb.AppendLine();
                        sb.AppendLine(mensagem);
                        sb.AppendLine();
                        sb.AppendLine();
                        sb.Append((char)27); // Gilliotina
                        sb.Append((char)109); // Gilliotina
                        RawPrinterHelper.SendStringToPrinter(tefCancel.Terminal.Impressora, sb.ToString());
                    }
                    catch (Exception err)
                    {
                        Console.WriteLine("Não foi possível imprimir o cupom. " + err.Message);
                    }
                }
                else
                {
                    // A new port is opened per receipt and closed in finally if it opened; setting
                    // or open failures are logged, not rethrown, so the cancellation goes on.
                    System.IO.Ports.SerialPort com = new System.IO.Ports.SerialPort();
                    try
                    {
                        com.PortName = PrinterSettings.PortName;
                        com.BaudRate = PrinterSettings.BaudRate;
                        com.Parity = PrinterSettings.Parity;
                        com.DataBits = PrinterSettings.DataBits;
                        com.StopBits = PrinterSettings.StopBits;
                        com.Handshake = PrinterSettings.Handshake;

                        com.Open();

                        var sb = new System.Text.StringBuilder();
                        sb.AppendLine();
                        sb.AppendLine(mensagem);
                        sb.AppendLine();
                        sb.AppendLine();
                        sb.Append((char)27); // Gilliotina
                        sb.Append((char)109); // Gilliotina

                        // WriteLine also sends the port's NewLine after the text.
                        com.WriteLine(sb.ToString());
                    }
                    catch (Exception err)
                    {
                        System.Console.WriteLine("Não foi possível imprimir o cupom. " + err.Message);
                    }
                    finally
                    {
                        if (com.IsOpen) com.Close();
                    }
                }
            }
        }
        #endregion

        #endregion
    }

}
