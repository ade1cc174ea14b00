/*
 * Runs pending PayGo cancellations for the terminal in TEFSettings. For each queued entry, Run
 * starts a cancel transaction with the original NSU, authorization code and date. It prints any
 * merchant and cardholder receipts that come back, then calls confirmUndoTransaction with the
 * result list. Unlike the sale flow, this file has no license check. An error on one entry is
 * recorded through GravaResultadoErroCancel and the loop continues.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using jalriren.biz;
using jalriren.entities;
using jalriren.services.core.PayGo;
using jalriren.services.core.PayGo.CustomObjects;
using jalriren.services.core.PayGo.Enums;

namespace jalriren.services.core.Controllers
{
    public static class TEFPayGoCancel
    {
        public static jalriren.entities.Config Config { get; set; }
        
        public static void Start()
        {
            Controllers.Config.StartContext();
            Config = jalriren.biz.Config.Get();
            if (String.IsNullOrWhiteSpace(Settings.Terminal.Codigo))
                throw new ApplicationException("O terminal de TEF não foi informado nas configurações.");
        }

        public static void Run()
        {
            if (Config == null || Config.Migrate == null)
                Config = jalriren.biz.Config.Get(true);

            var terminal = "'" + Settings.Terminal.Codigo + "'";
            // Pending cancellations are looked up by TEFSettings.Terminal.
            var filaTefPendente = jalriren.biz.TEFCancel.GetTEFPendenteCancelPayGo(TEFSettings.Terminal);

            foreach (var tef in filaTefPendente)
            {
                try
                {
                    E_PWOPER pwOper = (E_PWOPER)Enum.Parse(typeof(E_PWOPER), PayGo.Operations.Cancelar);
                    var iTipoTransacao = "C1".Contains(tef.TipoPagamento) ? 1 : 2;
                    var mandatory = PayGo.PayGoUtils.GetParametrosObrigatorios();

                    PayGo.PGWLib pgwlib = new PayGo.PGWLib(true);
                    // Cancelamento is set before setValores, which here also receives the original
                    // NSU, authorization code and date; the installment count is fixed at 1.
                    pgwlib.Cancelamento = true;
                    // After lowercasing, $, r, dots and commas are removed from the currency
                    // string, so 1.234,50 leaves the digits 123450. There is no Trim on this path.
                    pgwlib.setValores(Config, 1, tef.Valor.ToString("c").ToLower().Replace("$","").Replace("r", "").Replace(".", "").Replace(",", ""),
                        tef.ID.ToString(),iTipoTransacao,tef.NSU_TEF,tef.CodigoAutorizacao,tef.Data);

                    int resultado = pgwlib.startTransaction(pwOper, mandatory);
                    var retorno = new List<PW_Parameter>();
                    retorno = pgwlib.getTransactionResult();
                    // The merchant receipt prints before the cardholder receipt, and each prints
                    // only when its parameter is present in the result.
                    if (retorno.Any(obj => obj.parameterName == "PWINFO_RCPTMERCH"))
                        PrintCancel(retorno.FirstOrDefault(obj => obj.parameterName == "PWINFO_RCPTMERCH").parameterValue, tef);
                    if(retorno.Any(obj => obj.parameterName == "PWINFO_RCPTCHOLDER"))
                        PrintCancel(retorno.FirstOrDefault(obj => obj.parameterName == "PWINFO_RCPTCHOLDER").parameterValue,tef);

                    // Runs after printing. PrintCancel reports its failures on the console instead
                    // of throwing, so a print problem does not keep this call from running.
                    pgwlib.confirmUndoTransaction(retorno);
                }
                catch (Exception ex)
                {
                    PayGo.PGWLib.GravaResultadoErroCancel(tef.ID.ToString(), ex.Message);
                }
            }
        }

        /// <summary>
        /// Prints one receipt text for the entry's terminal. A missing printer record ends the call
        /// with a console message. A non-blank printer name goes through RawPrinterHelper;
        /// otherwise the serial port from PrinterSettings is used. Print errors are written to the
        /// console and are not rethrown.
        /// </summary>
        public static void PrintCancel(string mensagem,FilaTEFCancel tef)
        {
            var impressora = jalriren.biz.Terminal.GetTerminalImpressora(tef.Terminal.Codigo, Settings.Aplicacao.AplicationName);

            if (impressora == null)
            {
                Console.WriteLine("Impressora não configura, verifique!");
                return;
            }

            tef.Terminal.Impressora = impressora.Impressora;
            tef.Terminal.CodigoImpressora = impressora.CodigoImpressora;
            // mensagem is passed by ref, so any change this makes to it is what gets printed
            // below.
            TEF.InserirTerminalNaImpressaoTEF(ref mensagem, tef.Terminal.Codigo);
            if (!string.IsNullOrWhiteSpace(tef.Terminal.Impressora))
            {
                try
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    sb.AppendLine(mensagem);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append('\x1B');
                    sb.Append('m');
                    RawPrinterHelper.SendStringToPrinter(impressora.Impressora, sb.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Não foi possível imprimir o cupom. " + ex.Message);
                }
            }
            else
            {
                SerialPort serial = new SerialPort();
                try
                {
                    #region Settings Porta

                    serial.PortName = PrinterSettings.PortName;
                    serial.BaudRate = PrinterSettings.BaudRate;
                    serial.Parity = PrinterSettings.Parity;
                    serial.DataBits = PrinterSettings.DataBits;
                    serial.StopBits = PrinterSettings.StopBits;
                    serial.Handshake = PrinterSettings.Handshake;

                    #endregion

                    serial.Open();
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    sb.AppendLine(mensagem);
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.Append('\x1B');
                    sb.Append('m');
                    // WriteLine adds the port's NewLine after the buffer, so on this path a line
                    // break follows the ESC and 'm' pair.
                    serial.WriteLine(sb.ToString());
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Não foi possível imprimir o cupom. " + ex.Message);
                }
                finally
                {
                    if (serial.IsOpen)
                        serial.Close();
                }
            }
        }
    }
}
