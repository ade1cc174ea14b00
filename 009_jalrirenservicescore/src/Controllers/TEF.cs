/*
 * Drives card payments through the CliSiTef interactive library and a pinpad for payment requests
 * queued in the database. Start loads configuration and calls Configura, which registers this
 * terminal with the SiTef server and checks the pinpad, retrying before it gives up. Each call to
 * Run checks the license, reads the pending queue entries for this terminal and, for each one,
 * runs the start, continue and finish sequence of the library, answering prompts from the queue
 * data or from answers polled from the database. RotinaResultado collects the returned data into
 * static fields, and GravarConclusao then resolves the card administrator code and records the
 * outcome. All transaction state lives in static fields that each item overwrites, so calls to Run
 * must not overlap.
 */
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;
using System.Reflection;
using System.Threading;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Static entry point for the payment service: Start must run once before Run, because
    /// Configura sets up the library session that every later library call relies on.
    /// </summary>
    public static class TEF
    {
        /// <summary>
        /// _Tipo_Pagamento starts each item as the function code chosen in Run and is replaced when
        /// field 100 arrives; _QtParcelas takes the queue item's installment count once the
        /// administrator check passes and is passed to the detailed GravarConclusao.
        /// </summary>
        private static int _Tipo_Pagamento, _QtParcelas;
        /// <summary>
        /// Rede code taken from field 131. RotinaResultado sets it only while it is empty, and the
        /// per-item reset in Run does not clear it, so after the first value arrives it keeps that
        /// value.
        /// </summary>
        private static string _codigoCustomRede;

        /// <summary>
        /// Every entry point below takes its text as byte arrays. The callers build them with
        /// Encoding.ASCII and add a trailing "\0", so the native side gets null-terminated ANSI
        /// strings whatever CharSet says.
        /// </summary>
        [DllImport("CliSiTef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int ConfiguraIntSiTefInterativo(byte[] pEnderecoIP, byte[] pCodigoLoja, byte[] pNumeroTerminal, short ConfiguraResultado);

        /// <summary>
        /// Extended form of the configure call with an extra parameter string. Configura uses it
        /// only when the branch has a CNPJ, so the client parameters can carry it.
        /// </summary>
        [DllImport("CliSiTef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int ConfiguraIntSiTefInterativoEx(byte[] IPSiTef, byte[] IdLoja, byte[] IdTerminal, short Reservado, byte[] ParametrosAdicionais);

        /// <summary>
        /// Starts an interactive function. In Run the code 10000 means the dialog goes on through
        /// ContinuaFuncaoSiTefInterativo, and any other value is handled as an error.
        /// </summary>
        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int IniciaFuncaoSiTefInterativo(int Funcao, byte[] pValor, byte[] pCupomFiscal, byte[] pDataFiscal, byte[] pHorario, byte[] pOperador, byte[] pRestricoes);

        /// <summary>
        /// One step of the interactive dialog. The ref arguments return the command, the field type
        /// and the allowed sizes. pBuffer works both ways: the library puts its message or data
        /// there, and the caller writes its reply into the array it passes on the next call.
        /// </summary>
        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int ContinuaFuncaoSiTefInterativo(ref int pComando, ref int pTipoCampo, ref short pTamMinimo, ref short pTamMaximo, byte[] pBuffer, int TamBuffer, int Continua);

        /// <summary>
        /// Ends the current function. Run passes 0 to undo it and passes 1 only when the customer
        /// receipt (field 121) was received; the restrictions buffer goes in as the extra
        /// parameters.
        /// </summary>
        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int FinalizaFuncaoSiTefInterativo(int Confirma, byte[] CupomFiscal, byte[] DataFiscal, byte[] HoraFiscal, byte[] ParamAdic);

        /// <summary>
        /// Configura reads a result greater than zero as a pinpad that answers.
        /// </summary>
        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int KeepAlivePinPad();

        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int EscreveMensagemPermanentePinPad(byte[] Mensagem);

        /// <summary>
        /// Run calls this before each new item with that item's fiscal date and coupon. A count
        /// above zero makes it undo the pending work and skip the item.
        /// </summary>
        [DllImport("CliSitef32I.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int ObtemQuantidadeTransacoesPendentes(byte[] DataFiscal, byte[] CupomFiscal);


        /// <summary>
        /// Configuration loaded by Start. Run reloads it when it is null or its Migrate part is
        /// null, and the payment flow reads IndicaMulParaDePara, Filial and the administrator
        /// settings from it.
        /// </summary>
        public static jalriren.entities.Config Config { get; set; }

        /// <summary>
        /// Idle text written to the pinpad display once configuration succeeds.
        /// </summary>
        public const string mensagem_padrao = "  CALVOZA POS|  SELROZO SISTEMAS";

        /// <summary>
        /// Order matters: the context is started before the configuration is read, and Configura
        /// needs both the loaded Config (for Filial.CNPJ) and the terminal settings.
        /// </summary>
        public static void Start()
        {
            Controllers.Config.StartContext();

            Config = jalriren.biz.Config.Get();

            // Checked here against Settings.Terminal.Codigo, while Configura checks
            // TEFSettings.Terminal; either one being blank stops the start.
            if (string.IsNullOrWhiteSpace(Settings.Terminal.Codigo)) throw new ApplicationException("O terminal de TEF não foi informado nas configurações.");

            // Configura returns false only when the terminal setting is blank. Failed connection
            // attempts raise their own ApplicationException, which passes through Start unchanged.
            if (!Configura())
            {
                throw new System.Exception("Não foi possível iniciar o serviço.");
            }
        }

        /// <summary>
        /// Connects to the SiTef server and checks the pinpad, making up to three attempts three
        /// seconds apart. It returns true on success, returns false when no terminal is set, and
        /// throws when every attempt fails.
        /// </summary>
        public static bool Configura()
        {
            Console.WriteLine(Helper.Console.GetLine());
            Console.WriteLine("Iniciando configuração do Serviço");
            Console.WriteLine(Helper.Console.GetLine());

            int resultado = 0;
            if (string.IsNullOrWhiteSpace(jalriren.services.core.Controllers.TEFSettings.Terminal)) return false;

            string ipConfigRef = TEFSettings.IPServidor.Trim();
            string idLojaConfigRef = TEFSettings.IDLoja.Trim();
            // The terminal ID is "PV000" plus the terminal number left-padded with zeros to three
            // digits. For example, "7" becomes "PV000007" and "123" becomes "PV000123"; a number
            // longer than three digits is left as it is.
            string idTerminalConfigRef = "PV000" + TEFSettings.Terminal.PadLeft(3, '0');
            short Reservado = 0;

            Console.WriteLine("Servidor TEF: " + ipConfigRef + " - ID Loja: " + idLojaConfigRef + " - ID Terminal: " + idTerminalConfigRef);
            Console.WriteLine(Helper.Console.GetLine());

            // Each value is sent as ASCII with an explicit "\0" terminator, because the native
            // functions read C strings.
            byte[] IPSiTef = Encoding.ASCII.GetBytes(ipConfigRef + "\0");
            byte[] IdLoja = Encoding.ASCII.GetBytes(idLojaConfigRef + "\0");
            byte[] IdTerminal = Encoding.ASCII.GetBytes(idTerminalConfigRef + "\0");
            byte[] ParametrosAdicionais = Encoding.ASCII.GetBytes("");

            // The parameter string is built only when the branch has a CNPJ. It holds the trimmed
            // CNPJ as item 1 and the literal text CNPJ_SOFTWARE_HOUSE as item 2, and it ends with
            // "\0".
            if (Config.Filial?.CNPJ != null)
                ParametrosAdicionais = Encoding.ASCII.GetBytes("[ParmsClient=1=" + Config.Filial.CNPJ.Trim() + ";2=CNPJ_SOFTWARE_HOUSE]\0");

            Console.WriteLine("Iniciando SitefInterativo");

            int tentativa = 0;
            bool tef_ok = false, pinpad_ok = false;

            // Each pass tries the server first and the pinpad only when the server answered 0.
            // After the loop, tef_ok and pinpad_ok reflect the last pass, and they decide which
            // exception is thrown.
            while (tentativa < 3)
            {
                resultado = 0;

                Console.WriteLine("Iniciando configuração do SiTEF - ConfiguraIntSiTefInterativo");

                // The extended call, with the CNPJ parameters, is used only when a CNPJ exists;
                // otherwise the basic call goes out without them.
                if (Config.Filial?.CNPJ != null)
                {
                    resultado = ConfiguraIntSiTefInterativoEx(IPSiTef, IdLoja, IdTerminal, Reservado, ParametrosAdicionais);
                }
                else
                {
                    Console.WriteLine("Nao foi possivel definir o CNPJ da empresa!");
                    resultado = ConfiguraIntSiTefInterativo(IPSiTef, IdLoja, IdTerminal, Reservado);
                }

                tef_ok = resultado == 0;

                if (tef_ok)
                {
                    Console.WriteLine("Verificando PinPad");
                    resultado = KeepAlivePinPad();
                    // A pinpad check is made only after a successful configure, so pinpad_ok can
                    // only be true when tef_ok is.
                    pinpad_ok = resultado > 0;
                }

                if (tef_ok && pinpad_ok)
                {
                    break;
                }
                else
                {
                    // resultado holds either the configure code or the pinpad result, whichever
                    // ran last, so TratarResultado's text refers to that call; codes it doesn't
                    // know give an empty text.
                    Console.WriteLine("Não foi possível conectar ao Sitef ou ao Pinpad. Tentando novamente em 3 segundos. Resultado: " + TratarResultado(resultado));
                    Thread.Sleep(3000);
                    tentativa++;
                }
            }


            // After three failed passes the server error is reported first. The pinpad message
            // comes up only when the server connected but the pinpad never answered.
            if (!tef_ok) throw new ApplicationException(string.Format("Ocorreu um erro ({0}) ao executar o método ConfiguraIntSiTefInterativo", resultado));
            if (!pinpad_ok) throw new ApplicationException("Não foi encontrado o PinPad. Verifique se o PinPad está conectado ao computador e a configuração [PinPadCompartilhado] no arquivo CliSiTef.ini esteja configurado com a porta correta.");

            // Shows the standard idle text on the pinpad. Its return value is not checked.
            EscreveMensagemPermanentePinPad(Encoding.ASCII.GetBytes(mensagem_padrao + "\0"));

            Console.WriteLine("Configuração concluída com sucesso.");
            Console.WriteLine(Helper.Console.GetLine());

            return true;
        }

        /// <summary>
        /// Turns a result text into a readable message. Input without "(" is returned unchanged,
        /// and an integer's ToString, as Run passes it, never contains one, so in those calls the
        /// number's text comes back. If "(" is the last character, the two-character Substring
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static string TrataMensagem(string resultado)
        {
            var ret = resultado.IndexOf("(");
            if (ret < 0) return resultado;

            var val = resultado.Substring(resultado.IndexOf("("), 2);

            // The cases compare the whole input string against two-digit codes, and any text not
            // listed is returned as it is.
            switch (resultado)
            {
                /*00    Transação aprovada    Venda autorizada.*/
                case "01":
                    return "Ligar para o emissor do cartão";
                case "03":
                    return "Estab.Inval Estabelecimento Comercial inválido";
                case "05":
                    return "Transação negada pelo emissor (do not honor)";
                case "06":
                    return "Refaça Trans Erro na Transação – Dados inválidos";
                case "07":
                    return " Cartão com restrição Oriente o portador a contatar o emissor do cartão(Problemas com o cartão)";
                case "08":
                    return " Código de segurança inválido	O código de segurança foi informado errado no momento da compra";
                case "10":
                    return "Não é permitido o envio do cartão	Adquirente está com os serviços instáveis, caso o erro continue ocorrendo entre em contato com nosso suporte técnico";
                case "11":
                    return "	Transação Internacional Autorizada com sucesso"; //Transação aprovada				
                case "12":
                    return "	Transação inválida	Venda não autorizada pelo banco emissor do cartão. Cartão informado no momento da compra está incorreto";
                case "13":
                    return "Valor inválido	Verifique valor mínimo de R$5,00 para parcelamento";
                case "14":
                    return "Probl.cartão Cartão Inválido";
                case "15":
                    return "Probl.cartão Instituição Não Cadastrada";
                case "19":
                    return "Refaça Trans. Refaça a Transação";
                case "20":
                    return "Refaça Trans. Resposta Inválida";
                case "25":
                    return "Refaça Trans. Registro não Encontrado";
                case "30":
                    return "Refaça Trans. Erro de Formato";
                case "31":
                    return "Probl.cartão Instituição Não Pertence à Rede";
                case "38":
                    return "Probl.cartão Excedido Número de Tentativas do PIN";
                case "39":
                    return "Conta Inval. Número da Conta Inválido";
                case "41":
                    return "Probl.cartão Cartão Extraviado";
                case "43":
                    return "Probl.cartão Cartão Roubado";
                case "51":
                    return "Excede Limite Saldo Insuficiente";
                case "52":
                    return "Probl.cartão Conta Corrente Não Cadastrada";
                case "54":
                    return "Probl.cartão Não Autorizado - Cartão Vencido";
                case "55":
                    return "Senha Inval. Senha Incorreta";
                case "56":
                    return "Probl.cartão Cartão Sem Registro";
                case "57":
                    return "Probl.cartão Transação Não Permitida a esse Cliente";
                case "58":
                    return "Transação não permitida";
                case "59":
                    return "Conta Inval. Conta Irregular";
                case "60":
                    return "Ligue cartão Entrar em Contato com a Instituição";
                case "61":
                    return "Banco emissor Visa indisponível.	Transação não autorizada. Tente novamente. Se o erro persistir, entre em contato com seu banco emissor.";
                case "62":
                    return "Cartão com restrição	Oriente o portador a contatar o emissor do cartão. Cartão com algum bloqueio para transações online.";
                case "63":
                    return "	Cartão com restrição	Oriente o portador a contatar o emissor do cartão. Possível erro de segurança ao tentar processar";
                case "65":
                    return "Excede Limite Excedido Freqüência de Saque";
                case "75":
                    return "	Cartão com restrição	Motivo provável, Bloqueio de senha. Oriente o portador a contatar o emissor do cartão.";
                case "76":
                    return "Probl.cartão Cartão Bloqueado";
                case "78":
                    return "Cartão não foi desbloqueado pelo portador	Cartão bloqueado. Oriente o portador a desbloqueá-lo junto ao emissor do cartão.";
                case "79":
                    return "Probl.Banco Transação Não Permitida Neste Ciclo";
                case "82":
                    return "Transação inválida  Provável Código de Segurança Incorreto ou Inválido";
                case "83":
                    return "Refaça Trans. Time -out";
                case "84":
                    return "Refaça Trans. Log - On(Terminal não aberto)";
                case "85":
                    return "Refaça Trans. Problema Rede Local";
                case "87":
                    return "Falta Cartão Cartão Obrigatório na Transação";
                case "91":
                    return "Refaça Trans. Instituição Temporariamente Fora de Operação";
                default:
                    return resultado;
            }
        }

        /// <summary>
        /// License check cache. dateValidate is when the last successful check expires, and
        /// dateReValidate is the end of the ten-minute block set after a failed check.
        /// </summary>
        public static DateTime? dateValidate = null;
        public static DateTime? dateReValidate = null;

        /// <summary>
        /// Returns false while a failed check's ten-minute block is running. Otherwise it calls
        /// Security.CheckLicencaTrayService at most once a day and caches a success for one day. A
        /// warning exception logs a message and still returns true, but it sets no expiry, so the
        /// next call checks again.
        /// </summary>
        public static bool ValidateLicense()
        {
            // A failure time still in the future means the block after a failed check is active,
            // so the license service is not called again yet.
            if (dateReValidate != null && dateReValidate.Value > DateTime.Now)
            {
                Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                return false;
            }


            dateReValidate = null;

            // A null dateValidate, or one already passed, triggers a real check; otherwise the
            // cached success stands.
            if (dateValidate == null || dateValidate < DateTime.Now)
            {
                try
                {
                    Security.CheckLicencaTrayService();
                    dateReValidate = null;
                    dateValidate = DateTime.Now.AddDays(1);
                }
                catch (LicenseWarningException licensex)
                {
                    Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
                }
                catch (Exception ex)
                {
                    // On any other failure the daily cache is cleared and a ten-minute block
                    // starts; for example, a failure at 14:00 makes every call return false until
                    // 14:10.
                    dateValidate = null;
                    dateReValidate = DateTime.Now.AddMinutes(10);
                    Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Processes every pending queue entry for this terminal in one call. For each one it
        /// checks for pending library work, starts the payment, answers the library's prompts in a
        /// loop and finally confirms or undoes the payment and records the outcome. An error that
        /// returns from inside the loop ends the whole call, so later entries in the list wait for
        /// the next call; the paths that use continue move on to the next entry instead.
        /// </summary>
        public static void Run()
        {
            // Get(true) reloads the configuration when it was never loaded or lacks its Migrate
            // part.
            if (Config == null || Config.Migrate == null) Config = jalriren.biz.Config.Get(true);

            if (!ValidateLicense()) return;

            // The terminal code is wrapped in single quotes before it is passed to the queue
            // query.
            string codigo_terminal = "'" + Settings.Terminal.Codigo + "'";

            List<FilaTEF> lista = jalriren.biz.TEF.GetTEFPendente(codigo_terminal);

            foreach (var item in lista)
            {
                string itemID = item.ID.ToString();

                Console.WriteLine();
                Console.WriteLine();

                Console.WriteLine("Processando TEF para Cupom Fiscal " + item.CupomFiscal);

                int Resultado = 0; //guarda o retorno das rotinas ContinuaFuncaoSiTefInterativo e FinalizaFuncaoSiTefInterativo
                // Chooses the library function code from the queue's payment type: 3 when the type
                // is a substring of "C1", otherwise 2. For example, "C" or "1" gives 3 and "D"
                // gives 2; an empty string is a substring of any string, so it also gives 3.
                int Funcao = "C1".Contains(item.TipoPagamento) ? 3 : 2;
                _Tipo_Pagamento = Funcao;
                int QtParcelas = item.Parcelas;
                // Highest installment count that the store finances itself. The menu handling
                // below compares QtParcelas against it to choose between store and administrator
                // financing.
                int numCreditoLoja = TEFSettings.NumeroParcelasLoja;

                //TRECHO INCLUIDO PARA DEBUG
                StringBuilder sb = new StringBuilder();
                var path = "";
                var PathLog = "";
                // When logging is on, the log path is logtef\<item ID>.txt under the folder of the
                // running assembly. CodeBase is a file URI, so Uri.LocalPath turns it back into a
                // normal path. The StringBuilder gathers lines during the dialog and is written
                // out at the end or on an exception.
                if (Settings.TEFConfig.IndicaGerarLog == true)
                {
                    path = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
                    if (!Directory.Exists(path + "\\logtef"))
                        Directory.CreateDirectory(path + "\\logtef");
                    PathLog = string.Format(string.Format("{0}\\logtef\\{1}.txt", path, item.ID));
                    sb.AppendLine(string.Format("Log Relacionado a Tef de Id {0}", item.ID));
                }
                //

                string Valor = item.Valor.ToString("N2");
                string CupomFiscal = item.CupomFiscal;
                DateTime dtfiscal = item.Data;
                // yyyyMMdd and HHmmss use only digits, so this part doesn't depend on the culture.
                string DataFiscal = dtfiscal.ToString("yyyyMMdd"); //Formato aceito: AAAAMMDD. P.ex.: 02 de dezembro de 2004 = 20041202
                string HorarioFiscal = dtfiscal.ToString("HHmmss"); //Formato aceito: HHMMSS
                string OperadorCaixa = "";
                string RestricoesTransacao = "";

                bool solicitouInformacoesAdicionaisAdministradora = false;

                // "N2" uses the current culture's separators and adds group separators. For
                // example, 1234.5 becomes "1.234,50" under pt-BR and "1,234.50" under en-US.
                byte[] pValor = Encoding.ASCII.GetBytes(Valor + "\0"); //Valor já deve ser passado no formato ASCII (p ex. "123,45\0")
                byte[] pCupomFiscal = Encoding.ASCII.GetBytes(CupomFiscal + "\0"); //CupomFiscal já deve ser passado no formato ASCII (p ex. "00012345\0")
                byte[] pDataFiscal = Encoding.ASCII.GetBytes(DataFiscal + "\0"); //DataFiscal já deve ser passado no formato ASCII (p ex. "20050125\0")
                byte[] pHorario = Encoding.ASCII.GetBytes(HorarioFiscal + "\0"); //HoraFiscal já deve ser passado no formato ASCII  (p ex. "102355\0")
                byte[] pOperador = Encoding.ASCII.GetBytes(OperadorCaixa + "\0"); //Operador já deve ser passado no formato ASCII (p ex "1\0")
                byte[] pRestricoes = Encoding.ASCII.GetBytes(RestricoesTransacao + "\0"); //Restrições já deve ser passado no formato ASCII (p ex "CHEQUE;TROCO\0")

                // Pending work in the library for this coupon and date is undone before anything
                // else. The item is then recorded as cancelled, and processing moves on to the
                // next item without starting a new payment.
                int temPendente = ObtemQuantidadeTransacoesPendentes(pDataFiscal, pCupomFiscal);
                if (temPendente > 0)
                {
                    Resultado = FinalizaFuncaoSiTefInterativo(0, pCupomFiscal, pDataFiscal, pHorario, pRestricoes); //Desfaz operação do TEF 

                    Console.WriteLine(string.Format("Transacao cancelada ({0})", CupomFiscal));

                    GravarResultadoErro(itemID, string.Format("Transacao cancelada ({0})", CupomFiscal));

                    continue;
                }

                // These fields hold the last item's results. They are cleared so that data from
                // one item cannot end up in the next item's conclusion. _CodigoRedeAutorizadora
                // and _codigoCustomRede are not in this reset.
                _Cupom_Cliente = "";
                _Cupom_Loja = "";
                _NSU_SITEF = "";
                _NSU_Autorizador = "";
                _Cod_Autorizacao = "";
                _Data_Hora_Transacao = "";
                _Administradora = "";
                lxcodadministradora = "";

                jalriren.biz.TEF.AbortarTEF(item.ID.ToString(), false);

                // From here on, any outcome except 10000 records the error and returns from Run,
                // so the rest of the list is not processed in this call.
                Resultado = IniciaFuncaoSiTefInterativo(Funcao, pValor, pCupomFiscal, pDataFiscal, pHorario, pOperador, pRestricoes); //Inicia o processo de pagamento no SiTef

                if (Resultado != 10000)
                {
                    var msg = "";

                    if (Resultado < 0)
                        msg = TratarResultado(Resultado);
                    else
                        msg = TrataMensagem(Resultado.ToString());

                    Console.WriteLine(msg);

                    Console.WriteLine(string.Format("Ocorreu um erro ({0}) ao executar o método IniciaFuncaoSiTefInterativo", Resultado));

                    GravarResultadoErro(itemID, msg);

                    return;
                }

                int Comando = 0; //onde a função ContinuaFuncaoSiTefInterativo retorna o código do comando
                int TipoCampo = 0;
                short TamanhoMinimo = 0;
                short TamanhoMaximo = 0;
                // 20000-byte buffer shared by the library and this code. It holds the library's
                // message after each step and this code's reply before the next one. The replies
                // built with GetBytes are new arrays of the same size.
                byte[] pCampo = new byte[20000];
                // A buffer size of 0 goes with every ContinuaFuncaoSiTefInterativo call.
                int TamanhoBuffer = 0;
                int Continua = 0;
                Resultado = 0;
                // Counts wait commands (23) so that the abort flag in the database is read only on
                // every third one.
                int contadorEspera = 0;

                // Reset for each item; RotinaResultado sets it when the customer receipt (field
                // 121) arrives, and that later decides whether the finish call confirms.
                ImprimiuCF = false;

                // The loop runs while the library returns 10000, and a return of 0 ends it
                // normally. Other codes are sorted into specific messages before the general error
                // message, and every one of them records the error and returns.
                do
                {
                    try
                    {
                        Resultado = ContinuaFuncaoSiTefInterativo(ref Comando, ref TipoCampo, ref TamanhoMinimo, ref TamanhoMaximo, pCampo, TamanhoBuffer, Continua);
                        // The message text is lowercased and "; " is collapsed to ";" so that the
                        // prefix checks below are fixed. For example, "1:A Vista; 2:Financ. Loja;"
                        // becomes "1:a vista;2:financ. loja;".
                        string buffer = GetString(pCampo).ToLower().Replace("; ", ";");

                        if (Resultado != 10000 && Resultado != 0)
                        {
                            //Tratamento para Cancelamento pelo Cliente no PinPad
                            if (Resultado == -2)
                            {
                                Console.WriteLine("Operação Cancelada no PinPad, refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Operação Cancelada no PinPad, refazer o processo de pagamento.");
                                return;
                            }
                            //Tratamento para Cancelamento pelo Cliente no PinPad

                            //Tratamento para mensagem de tempo expirado
                            if (Resultado == -5)
                            {
                                Console.WriteLine("Sem Conexão ao SiTef. Verificar serviço de TEF. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Sem Conexão ao SiTef. Verificar serviço de TEF.");
                                return;
                            }
                            //Tratamento para mensagem de tempo expirado	

                            // TEMPO EXPIRADO NO PIN-PAD
                            if (Resultado == -43 && Comando == 22 && buffer.StartsWith("12 - erro pinpad"))
                            {
                                Console.WriteLine("Tempo limite excedido, por favor refaça o processo!");
                                GravarResultadoErro(itemID, "Tempo limite excedido, por favor refaça o processo!");
                                return;
                            }

                            // -43 REMOÇÃO DO CARTÃO  
                            if (Resultado == -43)
                            {
                                Console.WriteLine("Cartão foi removido, refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Cartão foi removido, refazer o processo de pagamento.");
                                return;
                            }

                            // TRANSAÇÃO NÃO FOI ACEITA PELO CARTÃO            
                            if (Resultado == 4)
                            {
                                Console.WriteLine("Transação não foi aceita, refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Transação não foi aceita, refazer o processo de pagamento.");
                                return;
                            }


                            if (Resultado == -2022)
                            {
                                Console.WriteLine("Erro número -2022, refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Erro número -2022, refazer o processo de pagamento.");
                                return;
                            }

                            // Command 22 together with result 255 is reported as an invalid limit.
                            // It has to come before the general error message at the end.
                            if (Comando == 22 && Resultado == 255)
                            {
                                Console.WriteLine("Transação não foi aceita. Limite inválido.");
                                GravarResultadoErro(itemID, "Transação não foi aceita. Limite inválido.");
                                return;
                            }

                            if (Resultado == -40)
                            {
                                Console.WriteLine("Transação negada pelo SiTEF. " + buffer);
                                GravarResultadoErro(itemID, "Transação negada pelo SiTEF. " + buffer);
                                return;
                            }

                            // Any remaining code gets the general handling: a message from
                            // TratarResultado or TrataMensagem, the error recorded, and a return
                            // from Run.
                            var msg = "";

                            if (Resultado < 0)
                                msg = TratarResultado(Resultado);
                            else
                                msg = TrataMensagem(Resultado.ToString());

                            if (!string.IsNullOrWhiteSpace(msg)) Console.WriteLine(msg);

                            Console.WriteLine(string.Format("{0} Ocorreu um erro ({1}) ao executar o método ContinuaFuncaoSiTefInterativo", msg, Resultado));

                            GravarResultadoErro(itemID, msg);

                            return;
                        }

                        // Command 0 delivers a result field, which RotinaResultado stores. Its
                        // return value, always 0, becomes the Continua argument of the next call.
                        if (Comando == 0)
                        {
                            Continua = RotinaResultado(TipoCampo, item, pCampo);
                        }
                        else if (Comando == 23)
                        {
                            if (contadorEspera == 2)
                            {
                                contadorEspera = 0;
                                bool abortado = jalriren.biz.TEF.TEFAbortado(item.ID.ToString());

                                if (abortado)
                                {
                                    Resultado = FinalizaFuncaoSiTefInterativo(0, pCupomFiscal, pDataFiscal, pHorario, pRestricoes); //Desfaz operação do TEF 
                                    GravarResultadoErro(item.ID.ToString(), "Tef abortado por conta de tela ter sido fechada!", false); //Grava no banco operação cancelada	
                                    return;
                                }
                            }
                            else
                                contadorEspera = contadorEspera + 1;

                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // RotinaColeta only logs the prompt and returns the Continua value.
                            // The replies that commands need are written into pCampo by the checks
                            // that follow it.
                            Continua = RotinaColeta(Comando, TipoCampo, ref TamanhoMinimo, ref TamanhoMaximo, pDadosComando: pCampo, pCampo: pCampo); //Pede o campo desejado
                            // Display messages (commands 1 to 4) are also stored as the entry's
                            // status text in the database.
                            if (new int[] { 1, 2, 3, 4 }.Contains(Comando))
                            {
                                GravarStatus(itemID, buffer);
                            }

                            // The cancel choice on a yes/no prompt is recorded as an error, and
                            // "0" is sent as the reply. The continue statement jumps to the loop
                            // condition, so the dialog goes on only while Resultado is still
                            // 10000.
                            if (Comando == 20 && TipoCampo == 5013)
                            {
                                Console.WriteLine("Operação Cancelada no PinPad, refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Operação Cancelada no PinPad, refazer o processo de pagamento.");
                                pCampo = GetBytes("0");
                                continue;
                            }

                            sb.AppendLine(string.Format("Mensagem relacionada ao retorno Buffer {0} do Tef de Id {1} , Tipo Campo {2}, Comando = {3}", GetString(pCampo), item.ID, TipoCampo, Comando));

                            // Setting Resultado to -1 before continue makes the loop condition
                            // fail. Control then leaves the loop and goes on to the finish and
                            // conclusion steps below, after the mismatch error has been recorded.
                            if (Comando == 3 && TipoCampo == -1 && GetString(pCampo).StartsWith("70"))
                            {
                                Console.WriteLine("Tipo de Cartão diferente do tipo de pagamento. Refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Tipo de Cartão diferente do tipo de pagamento. Refazer o processo de pagamento.");
                                pCampo = GetBytes("0");
                                Resultado = -1;
                                continue;
                            }

                            if (Comando == 22 && buffer.StartsWith("valor minimo da parcela invalido"))
                            {
                                Console.WriteLine("Valor mínimo da parcela inválido. Refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Valor mínimo da parcela inválido. Refazer o processo de pagamento.");
                                pCampo = GetBytes("0");
                                continue;
                            }

                            //PARCELAMENTO
                            if (Comando == 21)
                            {
                                if (!string.IsNullOrWhiteSpace(buffer))
                                {
                                    //1:a visa;2:visa electron
                                    //1:a vista;2:financ. loja;3:financ. adm.
                                    string[] pref = buffer.Split(new char[] { ';', ':' }, StringSplitOptions.RemoveEmptyEntries);

                                    //Tratar Cartao de debito

                                    if (buffer.StartsWith("1:magnetico"))
                                    {
                                        pCampo = GetBytes("1");
                                    }

                                    // With function 2, a menu that starts with the cash option or
                                    // the visa electron option gets option 1.
                                    if (Funcao == 2 && (buffer.StartsWith("1:a vista") || buffer.StartsWith("1:visa electron")))
                                    {
                                        pCampo = GetBytes("1");
                                    }

                                    //Tratar Cartao de Credito
                                    if (Funcao == 3 && (
                                        buffer.StartsWith("1:a vista;2:parcelado pelo estabelecimento;3:parcelado pela administradora;") ||
                                        buffer.StartsWith("1:a vista;2:financ. loja;") || buffer.StartsWith("1:a vista;2:financ. loja;3:financ. adm.;")
                                        ))
                                    {
                                        // Worked cases with numCreditoLoja = 6: 1 installment
                                        // selects "1", 3 installments select "2" (store), and 10
                                        // installments select "3" (administrator), unless the menu
                                        // is exactly the two-option store menu. In that case Run
                                        // returns without recording an error.
                                        if (QtParcelas == 1)
                                        {
                                            pCampo = GetBytes("1");
                                        }
                                        else if (QtParcelas > 1 && QtParcelas <= numCreditoLoja)
                                        {
                                            GravarStatus(itemID, "Parcelado pelo estabelecimento");
                                            Console.WriteLine("Parcelado pelo estabelecimento");
                                            pCampo = GetBytes("2");
                                        }
                                        else
                                        {
                                            if (QtParcelas > 1 && QtParcelas > numCreditoLoja && buffer.Equals("1:a vista;2:financ. loja;"))
                                            {
                                                Console.WriteLine("Tipo de Operação não configurada");
                                                return;
                                            }
                                            else if (QtParcelas > 1 && QtParcelas > numCreditoLoja)
                                            {
                                                GravarStatus(itemID, "Parcelado pela Administradora");
                                                pCampo = GetBytes("3");
                                                Console.WriteLine("Parcelado pela Administradora");
                                            }
                                        }
                                    }
                                    else if (Funcao == 3 && !buffer.StartsWith("1:magnetico"))
                                    {
                                        Console.WriteLine("Opções de parcelamento nao identificadas, entrar em contato com o administrador!");
                                        GravarResultadoErro(itemID, "Opções de parcelamento nao identificadas, entrar em contato com o administrador!");
                                        Resultado = -1;
                                        return;
                                    }
                                }
                            }


                            // Field 505 asks for the number of installments, which is answered
                            // with the queue item's count as text; for example, 3 becomes "3\0".
                            if (Comando == 30 && TipoCampo == 505)
                            {
                                pCampo = GetBytes(QtParcelas.ToString());
                            }

                            // Resultado is set to -1, as in the card-type check above, so the loop
                            // ends after the chip message has been recorded.
                            if (Comando == 22 && buffer.StartsWith("cartao com chip. insira o cartao"))
                            {
                                Console.WriteLine("Cartão com chip. Refazer o processo de pagamento. Retornando ao POS.");
                                GravarResultadoErro(itemID, "Cartão com chip. Refaça o processo de pagamento e insira o cartão.");
                                pCampo = GetBytes("0");
                                Resultado = -1;
                                continue;
                            }

                            // For fields 514 and 1190 the question is stored as status with a
                            // leading "?", and then the database is polled every second until a
                            // non-blank answer arrives, with no time limit. That answer is sent as
                            // the reply.
                            if (Comando == 30 && (TipoCampo == 514 || TipoCampo == 1190))
                            {
                                GravarStatus(itemID, "?" + buffer);
                                bool recebeu_resp = false;
                                string resposta = "";
                                while (!recebeu_resp)
                                {
                                    Thread.Sleep(1000);
                                    resposta = GetResposta(itemID);
                                    if (!string.IsNullOrWhiteSpace(resposta)) recebeu_resp = true;
                                }

                                pCampo = GetBytes(resposta);
                            }
                        }

                        // Runs once per item, right after field 132 has set lxcodadministradora.
                        // An active administrator must exist whose code is contained in that
                        // value, and the installment count must be neither negative nor above the
                        // administrator's limit; each failure undoes the payment and returns.
                        if (!solicitouInformacoesAdicionaisAdministradora && !string.IsNullOrEmpty(lxcodadministradora))
                        {
                            // The match is by substring: for example, a returned value of "00123"
                            // matches an administrator with code "123", and the first match in
                            // GetAll's order wins.
                            var admNFe = jalriren.biz.Administradora.GetAll().FirstOrDefault(x => lxcodadministradora.Trim().Contains(x.Codigo.Trim()));

                            if (admNFe == null)
                            {
                                Resultado = FinalizaFuncaoSiTefInterativo(0, pCupomFiscal, pDataFiscal, pHorario, pRestricoes); //Desfaz operação do TEF 
                                GravarResultadoErro(item.ID.ToString(), "A administradora de codigo " + lxcodadministradora + " não foi encontrada na base dados ou não está ativa."); //Grava no banco operação cancelada	
                                return;
                            }

                            solicitouInformacoesAdicionaisAdministradora = true;

                            if (item.Parcelas < 0)
                            {
                                Resultado = FinalizaFuncaoSiTefInterativo(0, pCupomFiscal, pDataFiscal, pHorario, pRestricoes); //Desfaz operação do TEF 
                                GravarResultadoErro(item.ID.ToString(), "Tef abortado, as parcelas digitadas não podem ser negativas!"); //Grava no banco operação cancelada	
                                return;
                            }

                            // A limit of 0 or less means no limit. For example, a limit of 6 with
                            // 10 installments aborts, and a limit of 0 with 10 installments
                            // passes.
                            if (admNFe?.Limite_Parcelas < item.Parcelas && admNFe?.Limite_Parcelas > 0)
                            {
                                Resultado = FinalizaFuncaoSiTefInterativo(0, pCupomFiscal, pDataFiscal, pHorario, pRestricoes); //Desfaz operação do TEF 
                                GravarResultadoErro(item.ID.ToString(), "Tef abortado, as parcelas digitadas são maiores que as parcelas permitidas pela administradora!"); //Grava no banco operação cancelada	
                                return;
                            }

                            _QtParcelas = item.Parcelas;
                        }
                    }
                    catch (Exception ex)
                    {
                        sb.AppendLine("Erro grave no while " + ex.Message);
                        if (Settings.TEFConfig.IndicaGerarLog == true)
                            System.IO.File.AppendAllText(PathLog, sb.ToString());

                        Console.WriteLine("Tipo de Cartão diferente do tipo de pagamento. Refazer o processo de pagamento. Retornando ao POS.");
                        GravarResultadoErro(itemID, "Tipo de Cartão diferente do tipo de pagamento. Refazer o processo de pagamento.");
                        return;
                    }
                }
                while (Resultado == 10000);

                if (Settings.TEFConfig.IndicaGerarLog == true)
                {
                    sb.AppendLine("Fim coleta informação buffer.");

                    sb.AppendLine(string.Format(@"itemID = {0}, Resultado.ToString() = {1}, _Cupom_Cliente = {2}, _Cupom_Loja = {3}, _NSU_SITEF = {4}, _NSU_Autorizador = {5},
                  _Cod_Autorizacao =  {6}, _Data_Hora_Transacao = {7}, _Administradora =  {8},
                    lxcodadministradora = =  {9}, _CodigoRedeAutorizadora = {10}, _QtParcelas = {11}, item.TipoPagamento = {12}, _codigoCustomRede = {13}",
                               itemID, Resultado.ToString(), _Cupom_Cliente, _Cupom_Loja, _NSU_SITEF, _NSU_Autorizador,
                               _Cod_Autorizacao, _Data_Hora_Transacao, _Administradora,
                                 lxcodadministradora, _CodigoRedeAutorizadora, _QtParcelas, item.TipoPagamento, _codigoCustomRede));
                    System.IO.File.AppendAllText(PathLog, sb.ToString());
                }

                // The finish call confirms (1) only when the customer receipt was received during
                // the dialog; otherwise it passes 0, the same value used above to undo. Its result
                // is then recorded as the conclusion's result text.
                Resultado = FinalizaFuncaoSiTefInterativo(Convert.ToInt16(ImprimiuCF ? 1 : 0), pCupomFiscal, pDataFiscal, pHorario, pRestricoes);

                // Without the multi de/para option the simpler GravarConclusao is used. With it,
                // the detailed one runs only when at least one identifying field came back, and
                // otherwise the item is recorded as an error.
                if (!Config.IndicaMulParaDePara)
                    GravarConclusao(itemID, Resultado.ToString(), _Cupom_Cliente, _Cupom_Loja, _NSU_SITEF, _NSU_Autorizador, _Cod_Autorizacao, _Data_Hora_Transacao, _Administradora, lxcodadministradora);
                else
                {

                    if (string.IsNullOrWhiteSpace(_Administradora) && string.IsNullOrWhiteSpace(_Cupom_Cliente) && string.IsNullOrWhiteSpace(_Cupom_Cliente) && string.IsNullOrWhiteSpace(_NSU_SITEF) && string.IsNullOrWhiteSpace(_NSU_Autorizador) && string.IsNullOrWhiteSpace(lxcodadministradora))
                    {
                        Console.WriteLine("Ocorreu um erro no processo de pagamento do Tef , por favor refazer operação .");
                        GravarResultadoErro(itemID, "Ocorreu um erro no processo de pagamento do Tef , por favor refazer operação .");
                    }
                    else
                    {
                        GravarConclusao(itemID, Resultado.ToString(), _Cupom_Cliente, _Cupom_Loja, _NSU_SITEF, _NSU_Autorizador, _Cod_Autorizacao,
                        _Data_Hora_Transacao, _Administradora, lxcodadministradora, _CodigoRedeAutorizadora, _QtParcelas, item.TipoPagamento, _codigoCustomRede);

                        Console.WriteLine("Processo de pagamento concluido com sucesso.");
                        Console.WriteLine(Helper.Console.GetLine());

                        Console.WriteLine("Ciclo de processo TEF concluido.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads the answer typed for a question that Run stored with a leading "?". An empty or
        /// blank answer makes Run keep polling.
        /// </summary>
        private static string GetResposta(string id)
        {
            return jalriren.biz.TEF.GetRespostaTEF(id);
        }

        private static void GravarStatus(string id, string mensagem)
        {
            jalriren.biz.TEF.GravaStatus(id, mensagem);
        }

        /// <summary>
        /// zerarDados defaults to true and is passed to the data layer as is; only the abort path
        /// passes false.
        /// </summary>
        private static void GravarResultadoErro(string id, string mensagem, bool zerarDados = true)
        {
            jalriren.biz.TEF.GravaResultadoErro(id, mensagem, zerarDados);
        }

        //TRECHO INCLUIDO PARA DEBUG
        private static void PrintQueryAdministradoraHibrido(string id, string rede, int parcelas, string nomebandeira, string tipoPagamento)
        {
            var path = new Uri(Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase)).LocalPath;
            var PathLog = string.Format(path + "\\logtef\\" + id + ".txt");
            var str_sql =
                        "Select Codigo_administradora, Administradora, Tipo_Cartao, Cartao_Pre_Parcelas from Administradoras_Cartao  (nolock)\r\n                             Where Inativo = '0' and  COD_REDE_CONTROLADORA = '" + rede.Trim() + "' and Tipo_Cartao = '" + (tipoPagamento == "D" ? "1" : "0") + "' and \r\n                     ACEITA_PARCELAMENTO = " + (parcelas == 1 ? "0" : "1") + " and LX_COD_ADMINISTRADORA  =  '" + lxcodadministradora.Trim() + "' order by Administradora";
            System.IO.File.AppendAllText(PathLog, str_sql);
        }

        /// <summary>
        /// Records a finished payment using only the administrator name and the de/para table. It
        /// maps the name to a code, checks that the code exists, then records the conclusion and
        /// confirms the payment on the order. Any failure in the mapping gives an empty code when
        /// ObrigaAdministradoraTEF is set and "00" otherwise.
        /// </summary>
        internal static void GravarConclusao(string id, string strResultado, string strCupom_Cliente, string strCupom_Loja, string strNSU_SITEF, string strNSU_Autorizador, string strCod_Autorizacao, string strData_Hora_Transacao, string strAdministradora, string strNomeBandeira)
        {
            // With no authorization code, the host NSU minus its first three characters is used;
            // for example, "000123456" becomes "123456". An NSU shorter than three characters
            // makes Substring throw, and this line is outside the try.
            if (string.IsNullOrWhiteSpace(strCod_Autorizacao)) strCod_Autorizacao = strNSU_Autorizador.Substring(3);

            string codAdministradora = "00";


            jalriren.entities.Config configtef = null;
            try
            {
                Controllers.Config.StartContext();
                configtef = jalriren.biz.Config.Get();

                Console.WriteLine("Retorno" + strAdministradora.Trim());
                var para = configtef.AdministradorasDePara;

                Dictionary<string, string> depara = new Dictionary<string, string>();

                // The table has the form "name,code|name;code", with pairs split on "|" and each
                // pair on "," or ";", both sides trimmed and lowercased. For example,
                // "Visa,01|Master;02" gives visa→01 and master→02. A repeated name or a pair
                // without a separator throws, and the catch below handles it.
                if (!string.IsNullOrWhiteSpace(para))
                {
                    foreach (var pp in para.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        depara.Add(pp.Split(new char[] { ',', ';' })[0].ToString().Trim().ToLower(), pp.Split(new char[] { ',', ';' })[1].ToString().Trim().ToLower());
                    }
                }


                // The name is compared after trimming and lowercasing, and unknown names keep
                // "00". The mapped code is lowercase and is compared case-sensitively with the
                // trimmed administrator codes.
                if (depara.Any(a => a.Key == strAdministradora.Trim().ToLower())) codAdministradora = depara[strAdministradora.Trim().ToLower()];

                Console.WriteLine("ADM" + codAdministradora);
                var adm = jalriren.biz.Administradora.GetAll().FirstOrDefault(x => x.Codigo.Trim().Equals(codAdministradora.Trim()));
                if (adm == null)
                {
                    Console.WriteLine("adm nao encontrada");
                    // An unknown code is turned into an exception so that it reaches the same
                    // fallback as a parse error.
                    throw new Exception();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro - " + ex.Message + " - " + ex.StackTrace);
                bool isBitEquivale = configtef.ObrigaAdministradoraTEF;

                codAdministradora = isBitEquivale ? string.Empty : "00";
            }


            // The conclusion is recorded whatever code was chosen, including an empty one. The
            // order's payment method is updated before the conclusion is saved and the payment
            // confirmed.
            var tef = jalriren.biz.TEF.Get(itemID: id);

            var pedido = jalriren.biz.Pedido.Get(pedido: tef.Pedido.ToString());

            jalriren.biz.TEF.UpdateFormaPgto(pedido);
            jalriren.biz.TEF.GravaConclusao(id, strResultado, strCupom_Cliente, strCupom_Loja, strNSU_SITEF, strNSU_Autorizador, strCod_Autorizacao, strData_Hora_Transacao, codAdministradora, strAdministradora, strNomeBandeira, false);
            jalriren.biz.TEF.ConfirmaPagamentoTEF(id, pedido.Numero, strNSU_Autorizador, codAdministradora, strCod_Autorizacao);
        }

        /// <summary>
        /// Records a finished payment by matching the administrator on rede, installments, LX code
        /// and payment type. If that finds nothing, the LX code is mapped through the de/para table
        /// and the lookup is repeated. If neither finds a match, the code stays empty; an exception
        /// outside the inner parse sets it to empty or "00" according to ObrigaAdministradoraTEF.
        /// </summary>
        private static void GravarConclusao(string id, string strResultado, string strCupom_Cliente, string strCupom_Loja, string strNSU_SITEF, string strNSU_Autorizador, string strCod_Autorizacao, string strData_Hora_Transacao, string strAdministradora, string lxcodadministradora, string codigoRedeAutorizadora, int qtParcelas, string tipoPagamento, string customRede)
        {
            jalriren.entities.Config configtef = null;
            string codAdministradora = string.Empty;
            try
            {
                Controllers.Config.StartContext();
                configtef = jalriren.biz.Config.Get();

                var para = configtef.AdministradorasDePara;
                // listAdms and getRedeOperadora are fetched here, but the lookups below do not
                // read them.
                var listAdms = jalriren.biz.Administradora.GetAll();

                var getRedeOperadora = RedeCartao.GetRedeOperadora();
                Dictionary<string, string> depara = new Dictionary<string, string>();


                //Primeira tentativa do cod que esta responsado no arquivo
                var adm = jalriren.biz.Administradora.GetAllBy(customRede, qtParcelas, lxcodadministradora, tipoPagamento)?.FirstOrDefault();

                //CUSTONREDE - CARTAO
                //QTDEPARCELAS -  PARCELAS
                //LXCODANDMINISTRADORA - BUFFER - CODAMINISTRADORA DEVE ESTAR CONTIDO
                //Tipo Pagamento = D­ebito,C­redito

                if (!configtef.IsNativo && Settings.TEFConfig.IndicaGerarLog == true) PrintQueryAdministradoraHibrido(id, customRede, qtParcelas, lxcodadministradora, tipoPagamento);

                if (adm != null)
                {
                    codAdministradora = adm.Codigo;
                }
                else
                {
                    try
                    {
                        // Parse errors in the table are only logged here. Pairs added before the
                        // error stay in the dictionary and can still match.
                        if (!string.IsNullOrWhiteSpace(para))
                        {
                            foreach (var pp in para.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
                            {
                                depara.Add(pp.Split(new char[] { ',', ';' })[0].ToString().Trim().ToLower(), pp.Split(new char[] { ',', ';' })[1].ToString().Trim().ToLower());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Atenção foi encontrado um erro no momento  de obter o De/Para  relacionado ao código LX_Cod_Administradora ");
                    }

                    //Segunda tentativa atraves do dep/para
                    if (depara.Any(obj => obj.Key == lxcodadministradora.ToLower()))
                    {
                        lxcodadministradora = depara.FirstOrDefault(obj => obj.Key == lxcodadministradora.ToLower()).Value;
                        adm = jalriren.biz.Administradora.GetAllBy(customRede, qtParcelas, lxcodadministradora, tipoPagamento)?.FirstOrDefault();

                        if (adm != null) codAdministradora = adm.Codigo;

                        if (!configtef.IsNativo && Settings.TEFConfig.IndicaGerarLog == true) PrintQueryAdministradoraHibrido(id, customRede, qtParcelas, lxcodadministradora, tipoPagamento);
                    }
                    else
                    {
                        Console.WriteLine("O código " + lxcodadministradora + " não foi encontrado no De/Para.");
                    }

                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Erro - " + ex.Message + " - " + ex.StackTrace);

                bool isBitEquivale = configtef.ObrigaAdministradoraTEF;

                codAdministradora = isBitEquivale ? string.Empty : "00";
            }

            // As in the other overload, the order's payment method is updated, the conclusion
            // recorded and the payment confirmed, even when codAdministradora is empty.
            var tef = jalriren.biz.TEF.Get(itemID: id);

            var pedido = jalriren.biz.Pedido.Get(pedido: tef.Pedido.ToString());

            jalriren.biz.TEF.UpdateFormaPgto(pedido);
            jalriren.biz.TEF.GravaConclusao(id, strResultado, strCupom_Cliente, strCupom_Loja, strNSU_SITEF, strNSU_Autorizador, strCod_Autorizacao, strData_Hora_Transacao, codAdministradora, strAdministradora, lxcodadministradora, false);
            jalriren.biz.TEF.ConfirmaPagamentoTEF(id, pedido.Numero, strNSU_Autorizador, codAdministradora, strCod_Autorizacao);
        }

        private static void GravarReimpresso(string id)
        {
            jalriren.biz.TEF.GravaReimpresso(id);
        }

        /// <summary>
        /// Counts consecutive wait commands seen by RotinaColeta and is reset by any other command.
        /// </summary>
        private static int nVezes = 0;
        /// <summary>
        /// True once the customer receipt has arrived for the current item, which makes the finish
        /// call confirm.
        /// </summary>
        private static bool ImprimiuCF = false;

        /// <summary>
        /// Logs the library's prompt and returns the Continua value for the next step. Every
        /// command gives 0, except that case 23 gives -1 after more than 30 consecutive waits. It
        /// doesn't write replies itself; Run fills pCampo when a command needs one.
        /// </summary>
        private static int RotinaColeta(int comando, int tipoCampo, ref short pTamanhoMinimo, ref short pTamanhoMaximo, byte[] pDadosComando, byte[] pCampo)
        {
            string buffer = GetString(pDadosComando);

            if (comando != 23)
            {
                //tenta de tantas em tantas vezes
                nVezes = 0;
            }

            switch (comando)
            {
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
                    return TratarOpcoes(comando, tipoCampo, pDadosComando, pCampo);
                case 22:
                    Console.WriteLine("Obtem qualquer tecla: [22: " + buffer.ToString() + "]");
                    return 0;
                case 23:
                    System.Threading.Thread.Sleep(1000);
                    Console.Write(".");

                    // Post-increment: the test sees 0 to 30 on the first 31 consecutive waits, so
                    // -1 is first returned on the 32nd, after about 32 seconds of one-second
                    // sleeps.
                    if (nVezes++ > 30)
                    {
                        Console.WriteLine();
                        return -1;
                    }

                    //PARA O COMANDO SER EXECUTADO NOVAMENTE
                    return 0;
                case 37:
                    Console.WriteLine("Coleta confirmacao no PinPad: [37: " + buffer.ToString() + "]");
                    return 0;
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                    if (tipoCampo == 130)
                        return 0;
                    return 0;
                default:
                    Console.WriteLine("Comando: [" + comando.ToString() + "] TipoCampo: [" + tipoCampo.ToString() + "]");
                    return TratarComando(comando, tipoCampo, pDadosComando, pCampo);
            }
        }

        /// <summary>
        /// Stores one result field by its type code in the static fields that the conclusion later
        /// reads, and logs unmapped types. It always returns 0, so the dialog goes on.
        /// </summary>
        private static int RotinaResultado(int tipoCampo, FilaTEF tef, byte[] buffer)
        {
            string result = GetString(buffer);

            switch (tipoCampo)
            {
                case 1: // Finalizacao
                    Console.WriteLine("[1] Finalizacao: [" + result.ToString() + "]");
                    break;
                case 105: //Data nfiscal
                    Console.WriteLine("[105] Data Transacao: [" + result.ToString() + "]");
                    _Data_Hora_Transacao = result;
                    break;
                case 100: // Tipo de pagamento
                    // The first two characters are read as the payment kind. 1 maps to function 2
                    // and 2 maps to function 3, and any other value keeps the current one; a
                    // result shorter than two characters makes Substring throw, which Run's catch
                    // handles.
                    var pagamento_tipo = result.Substring(0, 2).ToInt32();
                    Console.WriteLine("[100] Tipo Pagamento: [" + result.ToString() + "----" + result.ToString().Substring(0, 2).ToInt32().ToString() + "]");
                    _Tipo_Pagamento = pagamento_tipo == 1 ? 2 : pagamento_tipo == 2 ? 3 : _Tipo_Pagamento;
                    break;
                case 121: //Comprovante via cliente
                    Console.WriteLine("[121] Comprovante Cliente: \r\n" + result.ToString());
                    _Cupom_Cliente = result;
                    // This is the only place that sets ImprimiuCF, so only a customer receipt
                    // makes Run confirm the payment.
                    ImprimiuCF = true;
                    break;
                case 122: //Comprovante via estabelecimento
                    Console.WriteLine("[122] Comprovante Estabelecimento: \r\n" + result.ToString());
                    _Cupom_Loja = result;
                    break;
                case 131: // Codigo da Custom da Rede
                    if (string.IsNullOrEmpty(_codigoCustomRede)) _codigoCustomRede = result.ToString();
                    Console.WriteLine("[131] NSU SiTef: [" + result.ToString() + "]");
                    break;
                case 132: // Codigo da lx_administradora
                    Console.WriteLine("[132] NSU SiTef: [" + result.ToString() + "]");
                    // Setting this field is what starts the administrator check in Run's loop.
                    lxcodadministradora = result;
                    break;
                case 133: // NSU SiTef
                    Console.WriteLine("[133] NSU SiTef: [" + result.ToString() + "]");
                    _NSU_SITEF = result;
                    break;
                case 134: // NSU Host
                    Console.WriteLine("[134] NSU Host: [" + result.ToString() + "]");
                    _NSU_Autorizador = result;
                    break;
                case 135: // Codigo autorizacao
                    Console.WriteLine("[135] Codigo Autorizacao: [" + result.ToString() + "]");
                    _Cod_Autorizacao = result;
                    break;
                case 156: // Nome da bandeira / Administradora
                    Console.WriteLine("[156] Nome Administradora: [" + result.ToString() + "]");
                    _Administradora = result;
                    break;
                case 158: //Codigo da Rede Autorizadora
                    Console.WriteLine("[158]Código da Rede Autorizadora: [" + result.ToString() + "]");
                    _CodigoRedeAutorizadora = result;
                    break;
                default:     // Outro tipo de informacoes                      
                    Console.WriteLine("Não mapeado" + tipoCampo.ToString() + "--" + result);
                    break;
            }

            return 0;
        }

        /// <summary>
        /// Maps library result codes to readable text and returns an empty string for unknown
        /// codes. The negative codes describe interactive-function errors and the positive ones
        /// configure errors, and both Configura and Run use this one table.
        /// </summary>
        private static string TratarResultado(int resultado)
        {
            switch (resultado)
            {
                case -1:
                    return "Módulo não inicializado. O PDV tentou chamar alguma rotina sem antes executar a função configura.";
                case -2:
                    return "Operação cancelada pelo operador.";
                case -3:
                    return "O parâmetro função / modalidade é inválido.";
                case -4:
                    return "Falta de memória no PDV.";
                case -5:
                    return "Sem comunicação com o SiTef.";
                case -6:
                    return "Operação cancelada pelo usuário (no pinpad).";
                case -7:
                    return "Reservado";
                case -8:
                    return "A CliSiTef não possui a implementação da função necessária, provavelmente está desatualizada (a CliSiTefI é mais recente).";
                case -9:
                    return "A automação chamou a rotina ContinuaFuncaoSiTefInterativo sem antes iniciar uma função iterativa.";
                case -10:
                    return "Algum parâmetro obrigatório não foi passado pela automação comercial.";
                case -12:
                    return "Erro na execução da rotina iterativa. Provavelmente o processo iterativo anterior não foi finalizado até o final (enquanto o retorno for igual a 10000).";
                case -15:
                    return "Operação cancelada pela automação comercial.";
                case -20:
                    return "Parâmetro inválido passado para a função.";
                case -21:
                    return "Utilizada uma palavra proibida, por exemplo SENHA, para coletar dados em aberto no pinpad. Por exemplo na função ObtemDadoPinpadDiretoEx.";
                case -25:
                    return "Erro no Correspondente bancário: Deve realizar sangria.";
                case -30:
                    return "Erro de acesso ao arquivo. Certifique que o usuário que roda a aplicação tem direitos de leitura/escrita.";
                case -40:
                    return "Transação negada pelo SiTef."; ;
                case -41:
                    return "Dados inválidos."; ;
                case -42:
                    return "Reservado ";
                case -43:
                    return "Problema na execução de alguma das rotinas no pinpad.";
                case -50:
                    return "Transação não segura.";
                case -100:
                    return "Erro interno do módulo.";
                case -120:
                    return "O cartão foi removido antes da transação ser concluída.";
                case 1:
                    return "Endereço IP inválido ou não resolvido";
                case 2:
                    return "Código da loja inválido ";
                case 3:
                    return "Código de terminal inválido";
                case 6:
                    return "Erro na inicialização do Tcp/Ip";
                case 7:
                    return "Falta de memória ";
                case 8:
                    return "Não encontrou a CliSiTef ou ela está com problemas ";
                case 9:
                    return "Configuração de servidores SiTef foi excedida. ";
                case 10:
                    return "Erro de acesso na pasta CliSiTef (possível falta de permissão para escrita) ";
                case 11:
                    return "Dados inválidos passados pela automação. ";
                case 12:
                    return "Modo seguro não ativo (possível falta de configuração no servidor SiTef do arquivo .cha)";
                case 13:
                    return "Caminho DLL inválido (o caminho completo das bibliotecas está muito grande).";
                default:
                    return "";
            }
        }

        /// <summary>
        /// Hook for menu commands; it currently answers 0, so the menu choice is made in Run.
        /// </summary>
        private static int TratarOpcoes(int comando, int tipoCampo, byte[] pDadosComando, byte[] pCampo)
        {
            int resultado = 0;
            return resultado;
        }

        /// <summary>
        /// Default hook for unlisted commands; every path returns 0, including the two field 34
        /// cases.
        /// </summary>
        private static int TratarComando(int comando, int tipoCampo, byte[] pDadosComando, byte[] pCampo)
        {
            int resultado = 0;

            if (tipoCampo == 504 && comando == 34) return 0;
            if (tipoCampo == 130 && comando == 34) return 0;

            return resultado;
        }

        /// <summary>
        /// Reads the bytes as UTF-8 up to the first "\0". A buffer with no terminator gives an
        /// empty string, not its whole contents.
        /// </summary>
        private static string GetString(byte[] buffer)
        {
            var str = Encoding.UTF8.GetString(buffer);
            var fim = str.IndexOf('\0');
            if (fim < 0) return "";
            return str.Substring(0, fim);
        }

        /// <summary>
        /// Builds a reply for the library: the text as UTF-8 with "\0", padded with zeros to 20000
        /// bytes, the size of the original buffer. Blank text returns null.
        /// </summary>
        private static byte[] GetBytes(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto)) return null;

            var bytes = Encoding.UTF8.GetBytes(texto + '\0');
            Array.Resize(ref bytes, Math.Max(20000, texto.Length));

            return bytes;
        }

        /// <summary>
        /// Inserts a "Terminal: &lt;code&gt;" line after each receipt line containing "PDV",
        /// right-aligned to that line's width. For example, a 20-character "PDV" line followed by
        /// terminal "3" gets an 11-character text padded to 20 characters; a line shorter than the
        /// new text leaves it unpadded.
        /// </summary>
        public static void InserirTerminalNaImpressaoTEF(ref string mensagem, string terminal)
        {
            var linhas = mensagem.Split(new char[] { '\n' });

            var list = new List<string>();

            int r_index = -1;
            foreach (var l in linhas)
            {
                r_index++;

                if (l.Contains("PDV"))
                {
                    var tmp_len = l.Length;
                    var linha = "Terminal: " + terminal;
                    var linha_total = linha.PadLeft(tmp_len, ' ');

                    list.Add(l);
                    list.Add(linha_total);
                }
                else
                {
                    list.Add(l);
                }
            }

            // Split always yields at least one element, so the message is always rebuilt, with
            // "\n" after every line. A message that ended in "\n" therefore gains one extra blank
            // line.
            if (list != null && list.Count > 0)
            {
                mensagem = "";
                foreach (var li in list)
                {
                    mensagem += li + "\n";
                }
            }
        }

        /// <summary>
        /// Prints a TEF receipt on the printer linked to the POS terminal. The printer set on the
        /// TEF terminal is overwritten first. A printer name sends raw text to that printer, and an
        /// empty name falls back to the serial port settings; errors are logged, not thrown.
        /// </summary>
        public static void Print(string mensagem, FilaTEF tef)
        {
            // Without a printer linked to this terminal and application, nothing is printed.
            var terminalPOS = biz.Terminal.GetTerminalImpressora(tef.TerminalTef.Codigo, Settings.Aplicacao.AplicationName);

            if (terminalPOS == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return;
            }

            //forçado para imprimir nas impressoras do POS
            tef.TerminalTef.Impressora = terminalPOS.Impressora;
            tef.TerminalTef.CodigoImpressora = terminalPOS.CodigoImpressora;

            //Inserir a inf do terminal no corpo do cupom de tef
            TEF.InserirTerminalNaImpressaoTEF(ref mensagem, tef.Terminal);

            if (!string.IsNullOrWhiteSpace(tef.TerminalTef.Impressora))
            {
                try
                {
                    // Adds blank lines around the receipt and ends with ESC m, which ESC/POS
                    // printers treat as a paper cut.
                    var builder = new StringBuilder();
                    builder.AppendLine();
                    builder.AppendLine(mensagem);
                    builder.AppendLine();
                    builder.AppendLine();
                    //EPSON
                    builder.Append((char)27);
                    builder.Append('m');

                    RawPrinterHelper.SendStringToPrinter(tef.TerminalTef.Impressora, builder.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Não foi possível imprimir o cupom. " + ex.Message);
                }
            }
            else
            {
                // The port is closed in finally only when Open succeeded, so a failed Open leaves
                // nothing to close.
                System.IO.Ports.SerialPort s = new System.IO.Ports.SerialPort();
                try
                {
                    s.PortName = PrinterSettings.PortName;
                    s.BaudRate = PrinterSettings.BaudRate;
                    s.Parity = PrinterSettings.Parity;
                    s.DataBits = PrinterSettings.DataBits;
                    s.StopBits = PrinterSettings.StopBits;
                    s.Handshake = PrinterSettings.Handshake;
                    s.Open();

                    var builder = new StringBuilder();
                    builder.AppendLine();
                    builder.AppendLine(mensagem);
                    builder.AppendLine();
                    builder.AppendLine();
                    //EPSON
                    builder.Append((char)27);
                    builder.Append('m');
                    //EPSON

                    s.WriteLine(builder.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Não foi possível imprimir o cupom. " + ex.Message);
                }
                finally
                {
                    if (s.IsOpen) s.Close();
                }
            }
        }

        /// <summary>
        /// Results of the current transaction, written by RotinaResultado and read by Run and the
        /// conclusion methods. Run clears all of them at the start of each item except
        /// _CodigoRedeAutorizadora.
        /// </summary>
        private static string _Cupom_Cliente = "", _Cupom_Loja = "", _NSU_SITEF = "", _NSU_Autorizador = "", _Cod_Autorizacao = "", _Data_Hora_Transacao = "", _Administradora = "", lxcodadministradora = "", _CodigoRedeAutorizadora = "";
    }

}
