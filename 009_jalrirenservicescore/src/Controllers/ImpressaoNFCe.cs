/*
 * Prints fiscal documents for the print terminals configured in Settings. Run loads Config, checks
 * the license, and then works through four queues in order: TEF receipts, authorized notes,
 * cancellations and, when enabled, pin-code slips. Each queue method gets its items from the biz
 * layer and prints each one. Most of them then set a printed status, and a failure on one item is
 * logged without stopping the loop. Output goes either to a named printer, as one string of text
 * and control bytes passed to RawPrinterHelper, or, when the terminal has no printer name,
 * straight to a serial port opened from PrinterSettings. The static Config must be loaded before
 * any Print method reads Config.Migrate or Config.Filial.
 */
using jalriren.biz;
using jalriren.comm;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Web;
using FilaImpressaoPinCode = jalriren.entities.FilaImpressaoPinCode;
using NotaFiscal = jalriren.entities.NotaFiscal;

namespace jalriren.services.core.Controllers
{
	public static class ImpressaoNFCe
	{

		/// <summary>
		/// Time after which ValidateLicense must call the license check again. Null forces a check
		/// on the next call. It is set one day ahead after a check passes and cleared after a check
		/// throws.
		/// </summary>
		public static DateTime? dateValidate;
		/// <summary>
		/// End of the cool-down that starts after a failed license check, set ten minutes ahead.
		/// Until then ValidateLicense returns false without calling the check.
		/// </summary>
		public static DateTime? dateReValidate;

		/// <summary>
		/// Shared configuration read by the print methods (Migrate, Filial, AgrupaTipoPagamento,
		/// UsaPincode, IsNativo). Start sets it, and Run reloads it whenever it or its Migrate part
		/// is null.
		/// </summary>
		public static jalriren.entities.Config Config { get; set; }

		/// <summary>
		/// Fiscal model codes passed to the queue queries. A new array is built on each read. Code
		/// "59" sends a note down the CF-e path, and "65" only changes the cancellation title.
		/// </summary>
		public static string[] AllNumeroModeloFiscal { get { return new string[] { "65", "55", "59" }; } }

		/// <summary>
		/// Returns true when the print window has passed, so the caller skips the note. The limit
		/// in minutes is read fresh through biz each call rather than from the cached Config. A
		/// limit of zero or less turns the check off. Example: limit 30, emission 10:00, now 10:31;
		/// 10:30 is earlier than 10:31, so the result is true.
		/// </summary>
		public static bool VerificaTempoParaImpressao(DateTime emissao)
		{
			Int32 tempo = jalriren.biz.Config.Get().TempoLimiteImpressaoNFCE.ToInt32();
			if (tempo <= 0)
				return false;
			else
				return emissao.AddMinutes(tempo) < DateTime.Now;
		}

		/// <summary>
		/// Starts the controller context first and then reads Config through the biz layer, so
		/// later calls find Config loaded.
		/// </summary>
		public static void Start()
		{
			jalriren.services.core.Controllers.Config.StartContext();
			Config = jalriren.biz.Config.Get();
		}

		/// <summary>
		/// Gates Run. A passed check is cached for one day through dateValidate. A warning
		/// exception still returns true but leaves dateValidate unchanged, so if it was null the
		/// check runs again on the next call. Any other exception returns false and starts a
		/// ten-minute cool-down.
		/// </summary>
		public static bool ValidateLicense()
		{
			try
			{
				// During the cool-down after a failure the method returns false at once and does
				// not call the license check.
				if (dateReValidate != null && dateReValidate.Value > DateTime.Now)
				{
					Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
					return false;
				}

				// Once the cool-down has passed it is cleared, so a later success starts from a
				// clean state.
				dateReValidate = null;
				// The check runs only when nothing is cached or the cached day has run out.
				// Otherwise the method returns true with no remote call.
				if (dateValidate == null || dateValidate < DateTime.Now)
				{
					jalriren.biz.Security.CheckLicencaTrayService();
					dateReValidate = null;
					dateValidate = DateTime.Now.AddDays(1);
				}
				return true;
			}
			catch (LicenseWarningException ex)
			{
				// A warning is not a failure: printing goes on and no cool-down is set.
				Console.WriteLine("Sua licença esta expirarando.  Solicite nova licença!");
				return true;
			}
			catch (Exception ex)
			{
				// Clearing dateValidate forces a full check once the ten-minute window set on the
				// next line ends.
				dateValidate = null;
				dateReValidate = DateTime.Now.AddMinutes(10);

				Console.WriteLine("Sua licença de utilização expirou. Para continuar solicite nova licença");
				return false;
			}
		}

		/// <summary>
		/// One print cycle. Each step is timed into a local log that is written to a fixed file at
		/// the end, replacing the previous content. If the license check fails, the method returns
		/// before any queue is touched and the file is not written. Per-item errors are caught
		/// inside each queue method. An exception from a queue query itself, though, ends the cycle
		/// early.
		/// </summary>
		public static void Run()
		{
			StringBuilder l = new StringBuilder();

			l.AppendLine("Config: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
			// Reloads with the flag set to true when Config or its Migrate part is missing. The
			// print methods read Config.Migrate without a null check.
			if (Config == null || Config.Migrate == null)
				Config = jalriren.biz.Config.Get(true);

			if (!ValidateLicense()) return;

			l.AppendLine("TEF: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
			ImpressaoTEF();
            l.AppendLine("Notas: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            ImpressaoNotas();
            l.AppendLine("Cancel: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
			ImpressaoCancelamentos();
            l.AppendLine("Fim  Cancel: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            // Pin-code slips are printed only when UsaPincode is on and IsNativo is off.
            if (Config.UsaPincode && !Config.IsNativo) ImpressaoPinCodes();
            l.AppendLine("Fim  Pin Code: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            // Overwritten on every cycle, so it only holds the timings of the last full run.
            File.WriteAllText(@"c:\temp\testeRun.txt", l.ToString());
        }

		/// <summary>
		/// An empty terminal list stops the method with a console message. Each queued TEF entry
		/// can produce two prints, the customer copy first and then the store copy. Blank copies
		/// are skipped. This method sets no status of its own.
		/// </summary>
		public static void ImpressaoTEF()
		{
			List<NotaFiscal> ocf = new List<NotaFiscal>();

			String terminais = jalriren.biz.Settings.Terminal.Impressao.GetInList();

			if (string.IsNullOrEmpty(terminais))
			{
				Console.WriteLine("Necessário configurar o terminal de impressão de TEF.");
				return;
			}

			List<FilaTEF> lTEF = jalriren.biz.TEF.GetTEFByTerminais(terminais);

			foreach (var item in lTEF)
			{
				if (!String.IsNullOrWhiteSpace(item.CupomCliente))
				{
					// Both copies go through the same TEF.Print call, together with the whole
					// queue entry.
					jalriren.services.core.Controllers.TEF.Print(item.CupomCliente, item);
				}

				if (!String.IsNullOrWhiteSpace(item.CupomLoja))
				{
					jalriren.services.core.Controllers.TEF.Print(item.CupomLoja, item);
				}
			}
		}

		/// <summary>
		/// Prints authorized notes for the configured terminals. Notes older than the time limit
		/// are marked printed without printing, which takes them out of the flow. Notes with an
		/// access key and an authorization date are printed: CF-e notes through ImprimirCFE and
		/// SetStatusCFE, all others through ImprimirDANFE and SetStatusImpressao. Notes that lack
		/// either are left unchanged, and only a timing line is added.
		/// </summary>
		public static void ImpressaoNotas()
		{
			List<NotaFiscal> ocf = new List<NotaFiscal>();

			String terminais = jalriren.biz.Settings.Terminal.Impressao.GetInList();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("GetNotas: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));

			ocf = jalriren.biz.NotaFiscal.GetNotaAutorizadaImprimir(AllNumeroModeloFiscal, terminais);
            sb.AppendLine("GetNotas Fim: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));

            foreach (var nota in ocf)
			{
				try
				{
					// A null DataMovimentacao falls back to midnight today, so with a positive
					// limit such a note is judged as issued at 00:00.
					if (VerificaTempoParaImpressao(nota.DataMovimentacao ?? DateTime.Today))
					{
						System.Console.WriteLine("Atenção: Passados " + ImpressaoNFCe.Config.TempoLimiteImpressaoNFCE + " minutos da emissão. A nota " + nota.Numero + "/" + nota.Serie?.Codigo + " do modelo " + nota.NumeroModeloFiscal + " não será impressa.");
						// The expired note gets the same printed status as a real print, so it is
						// not printed late.
						jalriren.biz.NotaFiscal.SetStatusImpressao(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, nota.IDCFSAT);
						continue;
					}
					if (!string.IsNullOrWhiteSpace(nota.NFE.Chave) && nota.NFE.DataAutorizacao != null)
					{
						Helper.Console.WriteLine("Imprimindo nota " + nota.Numero + "/" + nota.Serie?.Codigo + " do modelo " + nota.NumeroModeloFiscal + "...");

						// Model is taken here from Serie.Especie, while the log messages show
						// nota.NumeroModeloFiscal.
						if (nota.Serie.Especie.NumeroModeloFiscal == "59")
						{
							// Passes string.Empty as the protocol; the CF-e path prints the SAT
							// number taken from the key instead.
							ImprimirCFE(nota, nota.NFE.Chave, string.Empty, nota.URLNota);
							jalriren.biz.NotaFiscal.SetStatusCFE(nota.Numero);
						}
						else
						{
                            System.Console.WriteLine(nota.URLNota);

							// The authorization protocol goes into the DANFE. The note URL is the
							// content encoded in the QR code.
							ImprimirDANFE(nota, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao, nota.URLNota);
							// Status is set only after the print call returns. If the print
							// throws, this line is skipped and the catch below runs.
							jalriren.biz.NotaFiscal.SetStatusImpressao(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, nota.IDCFSAT);
						}
					}
                    else
                    {
                        sb.AppendLine("Print: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
                    }
                }
				catch (Exception ex)
				{
					// Saves a notification and logs, then goes on to the next note. A printer
					// failure inside ImprimirDANFE or ImprimirCFE has already saved its own
					// notification before rethrowing, so the failure is recorded twice.
					jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, Convert.ToInt32(Enumeradores.EnumNotificacao.ImpressaoNotaFiscal), ex.Message);

					Helper.Console.WriteLine("Exceção: Erro ao processar nota " + nota.Numero + "/" + nota.Serie.Codigo + " " + nota.NumeroModeloFiscal + ". " + ex.Message);
				}
            }
            sb.AppendLine("Fim impressao: " + DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss"));
            File.WriteAllText(@"c:\temp\testeImp.txt", sb.ToString());
        }

		/// <summary>
		/// Prints cancellation slips. Before each print, the terminal's printer mapping for this
		/// application replaces the printer name and code on nota.Terminal. That choice decides
		/// whether ImprimirCancelamento uses the named printer or the serial port. When no mapping
		/// is found, the values the note already carried are kept.
		/// </summary>
		public static void ImpressaoCancelamentos()
		{
			List<NotaFiscal> ocf = new List<NotaFiscal>();

			String terminais = jalriren.biz.Settings.Terminal.Impressao.GetInList();

			ocf = jalriren.biz.NotaFiscal.GetNotaCanceladaImprimir(AllNumeroModeloFiscal, terminais);

			foreach (var nota in ocf)
			{
				try
				{
					TerminalImpressora terminalimpressora = jalriren.biz.Terminal.GetTerminalImpressora(nota.Terminal.Codigo, jalriren.biz.Settings.Aplicacao.AplicationName);
					if (terminalimpressora != null)
					{
						nota.Terminal.Impressora = terminalimpressora.Impressora;
						nota.Terminal.CodigoImpressora = terminalimpressora.CodigoImpressora;

						nota.CodSerieSintegra = nota.CodSerieSintegra;
					}

					// CF-e cancellations are printed without a protocol. The other models pass the
					// cancellation protocol.
					string protocolo = nota.NFE.ProtocoloCancelamento;
					if (nota.NumeroModeloFiscal == "59")
						protocolo = null;

					ImprimirCancelamento(nota, nota.NFE.Chave, protocolo);
					// Marked printed only after ImprimirCancelamento returns without throwing.
					jalriren.biz.NotaFiscal.SetStatusImpressao(nota.Numero, nota.Serie.Codigo, nota.Filial.Codigo, nota.IDCFSAT);
				}
				catch (Exception ex)
				{
					// A failure is only logged; unlike ImpressaoNotas, no notification is saved.
					Helper.Console.WriteLine("Exceção: Não foi possível reimprimir a nota " + nota.Numero + "/" + nota.Serie.Codigo + " " + nota.NumeroModeloFiscal + ". " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Prints queued promotional pin-code slips. The printer name comes from the entry's
		/// terminal mapping. It stays empty when the entry has no terminal or no mapping, and print
		/// is still called with that empty name. SetImpresso runs only after print returns. An
		/// exception skips it and is logged.
		/// </summary>
		public static void ImpressaoPinCodes()
		{
			List<FilaImpressaoPinCode> imprimir = new List<FilaImpressaoPinCode>();

			String terminais = jalriren.biz.Settings.Terminal.Impressao.GetInList();

			imprimir = biz.FilaImpressaoPinCode.GetAll(terminais);

			foreach (var pin in imprimir)
			{
				try
				{
					string imp = string.Empty;
					if (!string.IsNullOrWhiteSpace(pin.terminal))
					{
						TerminalImpressora terminalimpressora = jalriren.biz.Terminal.GetTerminalImpressora(pin.terminal, jalriren.biz.Settings.Aplicacao.AplicationName);
						if (terminalimpressora != null)
						{
							imp = terminalimpressora.Impressora;

							string ci = terminalimpressora.CodigoImpressora;
						}
					}

					// Sends the slip to the resolved printer name, possibly empty.
					print(imp, pin);
					jalriren.biz.FilaImpressaoPinCode.SetImpresso(pin.ID);
					Console.WriteLine("Impresso slip Pin Code " + pin.PinCode);

				}
				catch (Exception ex)
				{
					Helper.Console.WriteLine("Exceção: Erro ao processar impressao de pincode - " + ex.Message);
				}
			}
		}

		/// <summary>
		/// Prints a DANFE in two sends on the printer path. PrintDANFE sends the body, then this
		/// method builds the QR code block and footer and sends them as a second job. Without a
		/// printer name, the serial port is opened from PrinterSettings, PrintDANFE writes the body
		/// to it, and the QR block follows on the same port. Both paths save an ErroImpressao
		/// notification and rethrow on failure.
		/// </summary>
		public static void ImprimirDANFE(NotaFiscal nota, String chave, String protocolo, String qrcode)
		{
			Helper.Console.WriteLine("Imprimindo DANFE...");

			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };

				try
				{
					// Body goes out first as its own job. PrintDANFE returns an empty string, so
					// nothing here is reused.
					string impressao = PrintDANFE(nota, chave, protocolo, qrcode, null);

					byte[] enter = new byte[] { 0x1B };
					// Adds 200 U+001B characters after the URL before the length is measured.
					qrcode += new string(Encoding.UTF8.GetChars(enter).FirstOrDefault(), 200);

					// Keeps the padded length even by adding one more character. Example: a
					// 101-character URL plus 200 gives 301, which is odd, so it becomes 302.
					if (qrcode.Length % 2 > 0)
						qrcode += new string(Encoding.UTF8.GetChars(enter).FirstOrDefault(), 1);

					var qrcodeBytes = qrcode;

					// Size field sent in the data-store command, which is the content length plus
					// 3. Continuing the example: 302 + 3 = 305.
					var qrcodeDetailValue = qrcodeBytes.Length + 3;

					// Low and high bytes of the size. For 305: 305 % 256 = 49 and 305 / 256 = 1.
					// Convert.ToByte throws, and the catch rethrows, once the size reaches 65536.
					var qrcodeSize1 = System.Convert.ToByte(qrcodeDetailValue % 256);
					var qrcodeSize2 = System.Convert.ToByte(qrcodeDetailValue / 256);

					var qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 49, 0 };
					var qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
					var qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
					var qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
					var qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

					StringBuilder sb = new StringBuilder();

					// CodigoImpressora picks one of three byte layouts for the QR code. "1" writes
					// a single sequence whose length byte is qrcode.Length % 255, followed by the
					// content.
					if (nota.Terminal.CodigoImpressora == "1")
					{

						sb.Append(new char[] { (char)0x1B, 'a', (char)0x1, (char)0X1D, (char)0X6B, (char)0X51, (char)0X02, (char)0x06, (char)0x08, (char)0X01, (char)(qrcode.Length % 255), (char)0X01 });
						sb.Append(qrcodeBytes);
					}
					else if (nota.Terminal.CodigoImpressora == "2")
					{

						// "2" recomputes the same size from the same string and rebuilds the
						// commands with a different store byte. The QR block is sent as its own
						// job and the builder is reset, so the footer below becomes a third send.
						qrcodeDetailValue = qrcodeBytes.Length + 3;

						qrcodeSize1 = (byte)(qrcodeDetailValue % 256);
						qrcodeSize2 = (byte)(qrcodeDetailValue / 256);

						qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 50, 0 };
						qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
						qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
						qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
						qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

						sb.Append(Environment.NewLine);
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeStore));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetSize));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetLevel));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeDataStore));
						sb.Append(qrcodeBytes);
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodePrint));

						RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());
						sb = new StringBuilder();


					}
					else
					{
						// Any other code sends the alignment bytes, then the store, size, level
						// and data commands, then the content, a newline and the print command.
						var fontA1 = new byte[] { 0x1B, 0x61, 49 };
						sb.Append(Encoding.UTF8.GetString(fontA1));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeStore));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetSize));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetLevel));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeDataStore));
						sb.Append(qrcodeBytes);
						sb.AppendLine("");
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodePrint));
					}

					// Footer shared by all three layouts: the font bytes, a fixed text line, three
					// blank lines and the closing two-character sequence, all sent as one job.
					sb.Append(Encoding.UTF8.GetString(fontA));
					sb.Append("CalvoZa\n");

					sb.AppendLine("");
					sb.AppendLine("");
					sb.AppendLine("");
					sb.Append((char)(0x1B));
					sb.Append((char)('m'));

					RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());

				}
				catch (Exception ex)
				{
					jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, Convert.ToInt32(Enumeradores.EnumNotificacao.ErroImpressao), "Erro ao imprimir NFe na impressora." + ex.Message);
					// The rethrown message includes the stack trace, so ImpressaoNotas gets the
					// original error text in its own notification.
					throw new Exception("Erro ao imprimir NFe na impressora." + ex.Message + " " + ex.StackTrace);
				}
			}
			else
			{
				// Serial path: the port is configured entirely from PrinterSettings and is closed
				// in finally whether the writes succeed or fail.
				SerialPort port = new SerialPort();

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				try
				{
					port.PortName = PrinterSettings.PortName;
					port.BaudRate = PrinterSettings.BaudRate;
					port.Parity = PrinterSettings.Parity;
					port.DataBits = PrinterSettings.DataBits;
					port.StopBits = PrinterSettings.StopBits;
					port.Handshake = PrinterSettings.Handshake;
					port.Open();


					// The body is written to the open port; PrintDANFE needs a non-null, open port
					// on this path.
					string impressao = PrintDANFE(nota, chave, protocolo, qrcode, port);

					// Serial padding is 200 spaces and the length is not made even. Example: a
					// 100-character URL gives 300, the size is 303, and the bytes are 47 and 1.
					qrcode += new string(' ', 200);
					var qrcodeBytes = qrcode;

					var qrcodeDetailValue = qrcodeBytes.Length + 3;

					var qrcodeSize1 = System.Convert.ToByte(qrcodeDetailValue % 256);
					var qrcodeSize2 = System.Convert.ToByte(qrcodeDetailValue / 256);

					var qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 49, 0 };
					var qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
					var qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
					var qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
					var qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

					// Commands are written in order: store, size, level, data header, content as
					// UTF-8 bytes, newline, then print.
					port.Write(qrcodeBarcodeStore, 0, qrcodeBarcodeStore.Length);
					port.Write(qrcodeBarcodeSetSize, 0, qrcodeBarcodeSetSize.Length);
					port.Write(qrcodeBarcodeSetLevel, 0, qrcodeBarcodeSetLevel.Length);
					port.Write(qrcodeBarcodeDataStore, 0, qrcodeBarcodeDataStore.Length);
					port.Write(Encoding.UTF8.GetBytes(qrcodeBytes), 0, Encoding.UTF8.GetByteCount(qrcodeBytes));
					port.WriteLine("");
					port.Write(qrcodeBarcodePrint, 0, qrcodeBarcodePrint.Length);

					port.WriteLine("");
					port.WriteLine("");

					port.Write(fontA, 0, 3);
					port.Write("CalvoZa\n");

					port.WriteLine("");
					port.WriteLine("");
					port.WriteLine("");
					port.Write(((char)(0x1B)).ToString());
					port.Write(((char)('m')).ToString());

				}
				catch (Exception ex)
				{
					jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, Convert.ToInt32(Enumeradores.EnumNotificacao.ErroImpressao), "Erro ao imprimir NFe na porta." + ex.Message);
					throw new Exception("Erro ao imprimir NFe na porta." + ex.Message);
				}
				finally
				{
					// Closes only an opened port, since Open may have thrown.
					if (port.IsOpen)
						port.Close();
				}
			}
		}

		/// <summary>
		/// Builds a promotional slip as one string and sends it to the given printer name.
		/// Config.Filial must be loaded. Vencimento must have a value because .Value is read;
		/// DataInicial is optional and its line part is left out when null.
		/// </summary>
		public static void print(String impressora, FilaImpressaoPinCode filaimpressao)
		{

			var desinitCUT = new byte[] { 0x1B, 0x61, 49 };
			var desinitLF = new byte[] { 0x1B, 0x61, 48 };

			var fontA = new byte[] { 0x1B, 0x21, 0x1 };
			var fontAF7 = new byte[] { 0x1B, 0x21, 0x00 };

			var result1 = new byte[] { 0x1D, 119, 0X1 };
			var pincode = new byte[] { 0x001D, 0x006B, 0X0004 };
			var nada = new byte[1];

			var impressao = new StringBuilder();
			impressao.Append(Encoding.UTF8.GetString(desinitCUT));
			impressao.Append(Encoding.UTF8.GetString(fontAF7));
			impressao.AppendLine("\n");
			impressao.AppendLine("".PadLeft(44, '*'));
			impressao.AppendLine("CUPOM PROMOCIONAL");
			impressao.AppendLine(Config.Filial.Nome.Trim().RemoveDiacritical());
			impressao.AppendLine("".PadLeft(44, '*'));
			impressao.AppendLine("");
			impressao.Append("");

			// TipoDesconto 0 renders Desconto as a percentage. Any other value renders "R"
			// followed by Desconto in currency format, which depends on the current culture.
			string abas = "Vale " + (filaimpressao.TipoDesconto == 0 ? filaimpressao.Desconto.ToString() + "%" : "R" + filaimpressao.Desconto.ToString("C"));
			// The suffix depends on the rendered length. Example: "Vale 5%" has 7 characters,
			// which is under 13, so it becomes "Vale 5% de Desconto". Longer amounts get the
			// shorter " de Desc".
			abas = abas.Length < 13 ? abas + " de Desconto" : abas + " de Desc";
			impressao.AppendLine(abas);

			impressao.Append("\u001BE\0\u001D!\0");



			impressao.AppendLine("");
			impressao.AppendLine("Na sua compra em nossas lojas\n " +
								   "apresente este cupom e receba  \n  " +
								   "um desconto de " + (filaimpressao.TipoDesconto == 0 ? filaimpressao.Desconto.ToString() + "% " : "R" + filaimpressao.Desconto.ToString("C")) + " ");
			impressao.AppendLine("");
			impressao.AppendLine("Este cupom e valido " + (!filaimpressao.DataInicial.HasValue ? "" :
										               "\n a partir de " + filaimpressao.DataInicial.Value.ToString("dd/MM/yyyy")) +
										               " ate  " + filaimpressao.Vencimento.Value.ToString("dd/MM/yyyy") + "!");
			impressao.AppendLine("");
			impressao.AppendLine("");

			// Code section: the result1 and pincode byte prefixes, the PinCode text and a single
			// zero byte go out in that order. The PinCode is then repeated as a plain text line.
			impressao.Append(Encoding.UTF8.GetString(desinitCUT));
			impressao.Append(Encoding.UTF8.GetString(result1));
			impressao.Append(Encoding.UTF8.GetString(pincode));
			impressao.Append(filaimpressao.PinCode);
			impressao.Append(Encoding.UTF8.GetString(nada));
			impressao.AppendLine(filaimpressao.PinCode);
			impressao.AppendLine("");
			impressao.AppendLine("");
			impressao.AppendLine("");
			impressao.AppendLine("CalvoZa");
			impressao.AppendLine("");
			impressao.AppendLine("");
			impressao.AppendLine("");
			impressao.AppendLine("");
			impressao.Append((char)(0x1B));
			impressao.Append((char)('m'));


			var imprimir = impressao.ToString();

			RawPrinterHelper.SendStringToPrinter(impressora, imprimir);

		}

		/// <summary>
		/// Prints a CF-e extract the same way as ImprimirDANFE: the body through PrintCFE first,
		/// then the QR block and footer. PrintCFE does not read its protocolo or qrcode arguments.
		/// The printer path saves an ImpressaoCF notification on failure, and the serial path saves
		/// ErroImpressao. Both rethrow.
		/// </summary>
		public static void ImprimirCFE(NotaFiscal nota, String chave, String protocolo, String qrcode)
		{

			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };

				try
				{
					string impressao = PrintCFE(nota, chave, protocolo, qrcode, null);

					byte[] enter = new byte[] { 0x1B };
					// The same 200-character padding as in the DANFE, but with no step to make the
					// length even. Example: an 80-character URL gives 280, the size is 283, and
					// the bytes are 27 and 1.
					qrcode += new string(Encoding.UTF8.GetChars(enter).FirstOrDefault(), 200);

					var qrcodeBytes = qrcode;

					var qrcodeDetailValue = qrcodeBytes.Length + 3;

					var qrcodeSize1 = System.Convert.ToByte(qrcodeDetailValue % 256);
					var qrcodeSize2 = System.Convert.ToByte(qrcodeDetailValue / 256);

					var qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 49, 0 };
					var qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
					var qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
					var qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
					var qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

					StringBuilder sb = new StringBuilder();

					// Same three layouts as in the DANFE. Code "1" uses a single sequence with a
					// length byte of qrcode.Length % 255.
					if (nota.Terminal.CodigoImpressora == "1")
					{

						sb.Append(new char[] { (char)0x1B, 'a', (char)0x1, (char)0X1D, (char)0X6B, (char)0X51, (char)0X02, (char)0x06, (char)0x08, (char)0X01, (char)(qrcode.Length % 255), (char)0X01 });
						sb.Append(qrcodeBytes);

					}
					else if (nota.Terminal.CodigoImpressora == "2")
					{

						// In layout "2" the newline sits between the content and the print
						// command, and no newline is written before the store command. The block
						// is again sent as its own job.
						qrcodeDetailValue = qrcodeBytes.Length + 3;

						qrcodeSize1 = (byte)(qrcodeDetailValue % 256);
						qrcodeSize2 = (byte)(qrcodeDetailValue / 256);

						qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 50, 0 };
						qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
						qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
						qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
						qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeStore));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetSize));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetLevel));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeDataStore));
						sb.Append(qrcodeBytes);
						sb.Append(Environment.NewLine);
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodePrint));

						RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());
						sb = new StringBuilder();


					}
					else
					{
						// Default layout: alignment bytes, then the commands, the content, a
						// newline and the print command.
						var fontA1 = new byte[] { 0x1B, 0x61, 49 };
						sb.Append(Encoding.UTF8.GetString(fontA1));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeStore));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetSize));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeSetLevel));
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodeDataStore));
						sb.Append(qrcodeBytes);
						sb.AppendLine("");
						sb.Append(Encoding.UTF8.GetString(qrcodeBarcodePrint));
					}

					// The CF-e footer adds two blank lines before the font bytes and six after the
					// fixed text, ending with the closing sequence.
					sb.AppendLine("");
					sb.AppendLine("");
					sb.Append(Encoding.UTF8.GetString(fontA));
					sb.Append("CalvoZa\n");

					sb.AppendLine("");
					sb.AppendLine("");
					sb.AppendLine("");
					sb.AppendLine("");
					sb.AppendLine("");
					sb.AppendLine("");
					sb.Append((char)(0x1B));
					sb.Append((char)('m'));

					RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());

				}
				catch (Exception ex)
				{
					jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, Convert.ToInt32(Enumeradores.EnumNotificacao.ImpressaoCF), "Erro ao imprimir CFe na impressora." + ex.Message);
					throw new Exception("Erro ao imprimir CFe na impressora." + ex.Message);
				}
			}
			else
			{
				SerialPort port = new SerialPort();

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				try
				{
					port.PortName = PrinterSettings.PortName;
					port.BaudRate = PrinterSettings.BaudRate;
					port.Parity = PrinterSettings.Parity;
					port.DataBits = PrinterSettings.DataBits;
					port.StopBits = PrinterSettings.StopBits;
					port.Handshake = PrinterSettings.Handshake;
					port.Open();


					// Writes the CF-e body to the open serial port before the QR block.
					string impressao = PrintCFE(nota, chave, protocolo, qrcode, port);

					// Space padding only; the size is the padded length plus 3.
					qrcode += new string(' ', 200);
					var qrcodeBytes = qrcode;

					var qrcodeDetailValue = qrcodeBytes.Length + 3;

					var qrcodeSize1 = System.Convert.ToByte(qrcodeDetailValue % 256);
					var qrcodeSize2 = System.Convert.ToByte(qrcodeDetailValue / 256);

					var qrcodeBarcodeStore = new byte[] { 29, (byte)'(', (byte)'k', 4, 0, 49, 65, 49, 0 };
					var qrcodeBarcodeSetSize = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 67, 3 };
					var qrcodeBarcodeSetLevel = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 };
					var qrcodeBarcodeDataStore = new byte[] { 29, (byte)'(', (byte)'k', qrcodeSize1, qrcodeSize2, 49, 80, 48 };
					var qrcodeBarcodePrint = new byte[] { 29, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 };

					port.Write(qrcodeBarcodeStore, 0, qrcodeBarcodeStore.Length);
					port.Write(qrcodeBarcodeSetSize, 0, qrcodeBarcodeSetSize.Length);
					port.Write(qrcodeBarcodeSetLevel, 0, qrcodeBarcodeSetLevel.Length);
					port.Write(qrcodeBarcodeDataStore, 0, qrcodeBarcodeDataStore.Length);
					port.Write(Encoding.UTF8.GetBytes(qrcodeBytes), 0, Encoding.UTF8.GetByteCount(qrcodeBytes));
					port.WriteLine("");
					port.Write(qrcodeBarcodePrint, 0, qrcodeBarcodePrint.Length);

					port.WriteLine("");
					port.WriteLine("");

					port.Write(fontA, 0, 3);
					port.Write("CalvoZa\n");

					port.WriteLine("");
					port.WriteLine("");
					port.WriteLine("");
					port.Write(((char)(0x1B)).ToString());
					port.Write(((char)('m')).ToString());

				}
				catch (Exception ex)
				{
					jalriren.biz.FilaNotificacaoNotaFiscal.Save(nota, Convert.ToInt32(Enumeradores.EnumNotificacao.ErroImpressao), "Erro ao imprimir CFe na porta." + ex.Message);
					throw new Exception("Erro ao imprimir CFe na porta." + ex.Message);
				}
				finally
				{
					if (port.IsOpen)
						port.Close();
				}
			}
		}

		/// <summary>
		/// Prints a cancellation slip. The printer branch reads the key and protocol from nota.NFE
		/// and sends a small trailer after the body: two blank lines and the closing sequence. The
		/// serial branch uses the chave and protocolo arguments instead. No notification is saved
		/// on failure; the exception is only rethrown with a prefix.
		/// </summary>
		public static void ImprimirCancelamento(NotaFiscal nota, String chave, String protocolo)
		{
			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{
				try
				{
					// The body is a separate job sent inside PrintNFeCancelamento. The trailer
					// below is a second job.
					string impressao = PrintNFeCancelamento(nota, nota.NFE.Chave, nota.NFE.ProtocoloCancelamento, null);

					StringBuilder sb = new StringBuilder();
					sb.AppendLine("");
					sb.AppendLine("");

					sb.Append((char)(0x1B));
					sb.Append((char)('m'));


					RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());


				}
				catch (Exception ex)
				{
					throw new Exception("Erro ao imprimir Cancelamento NFCe na impressora." + ex.Message);
				}
			}
			else
			{
				// Serial path opens the port from PrinterSettings and closes it in finally.
				SerialPort port = new SerialPort();

				try
				{
					port.PortName = PrinterSettings.PortName;
					port.BaudRate = PrinterSettings.BaudRate;
					port.Parity = PrinterSettings.Parity;
					port.DataBits = PrinterSettings.DataBits;
					port.StopBits = PrinterSettings.StopBits;
					port.Handshake = PrinterSettings.Handshake;
					port.Open();

					string impressao = PrintNFeCancelamento(nota, chave, protocolo, port);

					port.WriteLine("");
					port.WriteLine("");

					port.Write(((char)(0x1B)).ToString());
					port.Write(((char)('m')).ToString());

				}
				catch (Exception ex)
				{
					throw new Exception("Erro ao imprimir Cancelamento NFCe na porta." + ex.Message);
				}
				finally
				{
					if (port.IsOpen)
						port.Close();
				}
			}
		}

		/// <summary>
		/// Adds CPF punctuation only to an 11-character string with no dot. Otherwise the input
		/// comes back unchanged. Example: "12345678901" becomes "123.456.789-01". A null argument
		/// throws on Contains.
		/// </summary>
		public static string PontuarCPF(string cpf)
		{
			if (cpf.Contains(".") || cpf.Length != 11)
				return cpf;
			else
			{
				return (cpf.Substring(0, 3) + "." +
							   cpf.Substring(3, 3) + "." +
							   cpf.Substring(6, 3) + "-" +
							   cpf.Substring(9, 2));
			}
		}

		/// <summary>
		/// Writes the DANFE body and always returns "". The output is a side effect. With a printer
		/// name the whole body is built and sent as one job, and port is ignored, since callers
		/// pass null there. Without one, each piece is written directly to port, which must already
		/// be open. The two branches lay out different content.
		/// </summary>
		public static string PrintDANFE(NotaFiscal nota, String chave, String protocolo, String qrcode, SerialPort port)
		{

			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{

				StringBuilder sb = new StringBuilder();
				decimal desconto = 0, precobruto = 0;

				jalriren.entities.MigrateTipoAmbiente tipoambiente = (Config.Migrate.TipoAmbiente);

				var fontx3 = new byte[] { 0x1B, 0x61, 49 };
				var fontx0 = new byte[] { 0x1B, 0x61, 48 };

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				var fontB = new byte[] { 0x1B, 0x21, 0x00 };

				sb.Append(Encoding.UTF8.GetString(fontx3));
				sb.Append(Encoding.UTF8.GetString(fontA));

				// NomeFantasia is printed once when it is set. Otherwise no trade-name line is
				// printed.
				if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
				{
					sb.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
				}
				else if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
				{
					sb.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
				}

				sb.Append(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
				sb.Append("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");

				sb.Append((nota.Filial.Endereco?.Linha1?.RemoveDiacritical().Trim() + " - "
						+ nota.Filial.Endereco?.Linha2?.RemoveDiacritical().Trim() + (string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3) ? "" : " - " + nota.Filial.Endereco?.Linha3?.RemoveDiacritical().Trim())
						+ "," + nota.Filial.Endereco?.Bairro?.RemoveDiacritical().Trim()).AdjustString() + "\n");

				// CEP must be non-null here, because Contains is called on it directly. A hyphen
				// is inserted at index 5 only when there is none and the length is above 6.
				// Example: "12345678" becomes "12345-678".
				string CEP = nota.Filial.Endereco?.CEP?.RemoveDiacritical().Trim();

				if (!CEP.Contains("-") && CEP.Length > 6)
				{
					CEP = CEP.Insert(5, "-");
				}
				sb.Append(CEP?.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade?.Nome?.RemoveDiacritical().Trim() + "-" + "" + nota.Filial.Endereco?.Estado?.Sigla.Trim() + "\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);

				sb.Append(Encoding.UTF8.GetString(fontA));
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) {
					sb.Append("Nota emitida em ambiente de homologacao" + Environment.NewLine);
				}
				
				sb.Append("DOCUMENTO AUXILIAR" + Environment.NewLine);
				sb.Append("DA NOTA FISCAL DE CONSUMIDOR ELETRONICA".PadLeft(40) + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append(" Cod.   Descricao " + "".PadLeft(38) + Environment.NewLine);
				sb.Append("Qtde      Un        VlrUnit        VlrTot" + Environment.NewLine);
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) sb.Append("Nota emitida em ambiente de homologacao" + Environment.NewLine);

				// Each item gets a separator, then reference and name, then a line with quantity,
				// unit, gross unit price and gross total.
				foreach (var item in nota.Itens)
				{
					sb.Append(Encoding.UTF8.GetString(fontB));
					sb.Append("".PadRight(42, '-') + Environment.NewLine);
					sb.Append(Encoding.UTF8.GetString(fontx0));
					sb.Append(Encoding.UTF8.GetString(fontA));
					sb.Append("     " + item.Referencia.RemoveDiacritical() + "  ");
					sb.Append(item.Nome.RemoveDiacritical());
					sb.Append(Environment.NewLine);
					sb.Append(Encoding.UTF8.GetString(fontx3));
					// Columns are lined up by subtracting the lengths of the earlier fields from
					// fixed widths. Example: quantity 2, unit "UN", PrecoUnitario 9.00 and
					// Desconto 1.00. "UN" is padded to 12, the gross unit "10.00" to 15, and the
					// total "20.00" to 26-1-2-4 = 19. The last width subtracts the length of
					// PrecoUnitario, not of the gross price.
					sb.Append(item.Quantidade.ToString() + item.Unidade.PadLeft(13 - item.Quantidade.ToString().Length) + ((item.PrecoUnitario + item.Desconto).ToString("N2")).PadLeft(18 - item.Quantidade.ToString().Length - item.Unidade.Length) + ((item.PrecoUnitario + item.Desconto) * item.Quantidade).ToString("N2").PadLeft(26 - item.Quantidade.ToString().Length - item.Unidade.Length - item.PrecoUnitario.ToString("N2").Length) + Environment.NewLine);

					// The item discount line is padded to 49 minus the label length of 21 minus
					// the amount's length. For 1.00 the width is 49-21-4 = 24.
					if (item.Desconto > 0)
						sb.Append("DESCONTO SOBRE ITEM: " + ("-" + item.Desconto.ToString("N2")).PadLeft(49 - ("Desconto sobre item: ".Length + (item.Desconto.ToString("N2")).Length)) + Environment.NewLine);

					// PrecoUnitario is treated as already net of the item discount. With 2 units
					// at 9.00 and a discount of 1.00, desconto gains 2.00 and precobruto gains
					// 20.00.
					desconto += (item.Desconto * item.Quantidade);
					precobruto += (item.Quantidade * (item.PrecoUnitario + item.Desconto));
				}

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append("Qtd. TOTAL DE ITENS" + nota.Quantidade.ToString().PadLeft(37) + Environment.NewLine);
				sb.Append("VALOR TOTAL BRUTO DE ITENS" + precobruto.ToString("C").PadLeft(29));
				// The note-level discount line appears only when nota.Desconto is positive, and
				// the item-discount total only when desconto is positive.
				if (nota.Desconto > 0)
					sb.Append(Environment.NewLine + "DESCONTO" + nota.Desconto.ToString("C").PadLeft(48));

				if (desconto > 0)
					sb.Append(Environment.NewLine + "TOTAL DE DESCONTOS SOBRE ITEM: " + ("-" + desconto.ToString("C")).PadLeft(23));
				else
					sb.Append(Environment.NewLine);

				sb.Append("VALOR TOTAL" + nota.Valor.ToString("C").PadLeft(45) + Environment.NewLine);
				sb.Append(Environment.NewLine + "FORMA DE PAGAMENTO " + "Valor Pago".PadLeft(37) + Environment.NewLine);

				// Without grouping, each payment prints its own line. With grouping, payments are
				// merged by Tipo.Codigo in order of first appearance, summing Valor and taking the
				// first Tipo.Nome. Example: two entries of the same code for 30.00 and 20.00 print
				// one line of 50.00.
				if (!Config.AgrupaTipoPagamento)
				{
					foreach (var item in nota.Pagamentos)
					{
						sb.Append(item.Tipo.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Tipo.Nome.RemoveDiacritical().Trim().Length) + Environment.NewLine);
					}
				}
				else
				{
					List<Pagamento> pags = new List<Pagamento>();
					var t = nota.Pagamentos.Select(a => a.Tipo);

					foreach (var tipo in t.Select(a => a.Codigo).Distinct())
					{
						pags.Add(new Pagamento { Tipo = new jalriren.entities.TipoPagamento { Codigo = tipo }, Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(), Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor) });
					}
					foreach (var item in pags)
					{
						sb.Append(item.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Nome.RemoveDiacritical().Trim().Length) + Environment.NewLine);
					}
				}

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontA));

				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao)
					sb.Append("Nota emitida em ambiente de homologacao" + Environment.NewLine);

				// Sums the values of item taxes whose names contain icms, pis or cofins, ignoring
				// case. Items with null Impostos are skipped.
				decimal totalTributoFederal = 0;
				foreach (var item in nota.Itens)
				{
					if (item.Impostos != null)
						totalTributoFederal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
				}

				// Approximate taxes per level are the gross item value times the percentage
				// divided by 100. Example: gross 20.00 at ImpostoFederal 13.45 gives 2.69.
				decimal totalTributoIBPTMunicipal = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoMunicipal / 100));
				decimal totalTributoIBPTEstadual = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoEstadual / 100));
				decimal totalTributoIBPTFederal = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoFederal / 100));

				sb.Append("Trib. Aprox R$ " + totalTributoIBPTFederal.ToString("N2") + " Federal, R$ " + totalTributoIBPTEstadual.ToString("N2") + " Estadual" + Environment.NewLine + "R$ " + totalTributoIBPTMunicipal.ToString("N2") + " Municipal" + Environment.NewLine); ;
				sb.Append("Fonte: IBPT/Empresometro.com.br" + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontA));

				// Appends the additional-info text and the consumer identification block; see
				// MontarInformacoesAdicionais.
				MontarInformacoesAdicionais(nota, fontA, fontB, sb);

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append("Numero:" + (nota.Numero) + " Serie:" + nota.Serie.Nome.RemoveDiacritical() + "\nEmissao:" + (nota.DataAutorizacao)?.ToString("dd/MM/yyyy HH:mm:ss") + Environment.NewLine);
				sb.Append("CHAVE DE ACESSO" + Environment.NewLine);
				sb.Append(chave.RemoveDiacritical() + Environment.NewLine);

				// With no protocol, notes of any model other than 59 are labelled as issued in
				// contingency and pending authorization.
				if (!string.IsNullOrWhiteSpace(protocolo))
				{
					sb.Append("Protocolo de Autorizacao" + Environment.NewLine);
					sb.Append(protocolo.RemoveDiacritical() + Environment.NewLine);
				}
				else
				{

					if (nota.NumeroModeloFiscal != "59")
					{
						sb.AppendLine("Emitida em contingencia");
						sb.AppendLine("Pendente de autorizacao");
					}
				}

				if (nota.NumeroModeloFiscal == "59")
				{
					// The SAT number is the 9 characters starting at index 22 of the access key,
					// so the key must be at least 31 characters long.
					String sat = chave.Substring(22, 9).RemoveDiacritical();
					sb.Append("Cupom Fiscal Eletronico SAT" + Environment.NewLine);
					sb.Append("SAT NO. " + sat + Environment.NewLine);
				}
				sb.Append(Encoding.UTF8.GetString(fontx3));
				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + Environment.NewLine);
				sb.Append("  Consulta via leitor Qr Code");

				// The whole body is sent as one job. ImprimirDANFE then sends the QR block
				// separately.
				RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());
			}
			else
			{

				// Serial layout: no trade name or CEP line, item prices without the discount added
				// back, no gross or discount totals, and payments never grouped.
				var tipoambiente = Config.Migrate.TipoAmbiente;

				var fontx3 = new byte[] { 0x1B, 0x61, 49 };
				var fontx0 = new byte[] { 0x1B, 0x61, 48 };

				port.Write(fontx3, 0, 3);

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				var fontB = new byte[] { 0x1B, 0x21, 0x00 };

				port.Write(Encoding.UTF8.GetString((fontA)));

				port.Write(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
				port.Write("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
				// The address parts are dereferenced without null checks, so this path needs a
				// full address with a city and a state.
				port.Write((nota.Filial.Endereco.Linha1.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Bairro.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + nota.Filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emitida em ambiente de homologacao\n");
				port.Write("DOCUMENTO AUXILIAR\n");
				port.Write("DA NOTA FISCAL DE CONSUMIDOR ELETRONICA".PadLeft(40) + "\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));

				port.Write(" Cod.   Descricao " + "".PadLeft(38) + "\n");
				port.Write("Qtde      Un        VlrUnit        VlrTot\n");
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emitida em ambiente de homologacao\n");

				foreach (var item in nota.Itens)
				{
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(42, '-') + "\n");
					port.Write(Encoding.UTF8.GetString((fontA)));

					port.Write(fontx0, 0, 3);
					port.Write(item.Referencia.RemoveDiacritical() + " " + item.Nome.RemoveDiacritical() + "\n");
					port.Write(fontx3, 0, 3);
					// Same column method as the printer path, but with the net unit price and
					// total. Example: 2 × 9.00 prints 9.00 and 18.00.
					port.Write(item.Quantidade.ToString()
								+ item.Unidade.PadLeft(13 - item.Quantidade.ToString().Length)
								+ (item.PrecoUnitario.ToString("N2")).PadLeft(18 - item.Quantidade.ToString().Length - item.Unidade.Length)
								+ (item.PrecoUnitario * item.Quantidade).ToString("N2").PadLeft(26 - item.Quantidade.ToString().Length - item.Unidade.Length - (item.PrecoUnitario).ToString("N2").Length)
								+ "\n");
				}

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write("Qtd. TOTAL DE ITENS" + nota.Quantidade.ToString().PadLeft(37) + "\n");

				if (nota.Desconto > 0)
					port.Write("DESCONTO" + nota.Desconto.ToString("C").PadLeft(48) + "\n");

				port.Write("\nVALOR TOTAL" + nota.Valor.ToString("C").PadLeft(45) + "\n");
				port.Write("FORMA DE PAGAMENTO " + "Valor Pago".PadLeft(37) + "\n");

				// Payments are always listed one by one here; AgrupaTipoPagamento is not read on
				// this path.
				foreach (var item in nota.Pagamentos)
				{
					port.Write(item.Tipo.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Tipo.Nome.RemoveDiacritical().Trim().Length) + "\n");
				}

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emitida em ambiente de homologacao\n");

				decimal totalTributoFederal = 0;
				foreach (var item in nota.Itens)
				{
					if (item.Impostos != null)
						totalTributoFederal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
				}

				// Prints the summed icms, pis and cofins value only when it is positive. Otherwise
				// the amount is left blank.
				port.Write("Valor aproximado dos tributos deste cupom " + (totalTributoFederal > 0 ? totalTributoFederal.ToString("c") : "") + " \n");
				port.Write("(Lei Federal 12.741/2012)\n");

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write("Obrigado por comprar com a gente!\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write("Numero:" + (nota.Numero) + " Serie:" + nota.Serie.Nome.RemoveDiacritical() + "\nEmissao:" + (nota.DataAutorizacao)?.ToString("dd/MM/yyyy HH:mm:ss") + "\n");
				port.Write("CHAVE DE ACESSO\n");
				port.Write(chave.RemoveDiacritical() + "\n");

				if (!string.IsNullOrWhiteSpace(protocolo))
				{
					port.Write("Protocolo de Autorizacao\n");
					port.Write(protocolo.RemoveDiacritical() + "\n");
				}

				if (nota.NumeroModeloFiscal == "59")
				{
					String sat = chave.Substring(22, 9).RemoveDiacritical();
					port.Write("Cupom Fiscal Eletronico SAT\n");
					port.Write("SAT NO. " + sat + "\n");
				}

				// The consumer block is written only when the note has a client with a non-empty
				// CPF.
				if (nota.Cliente != null && nota.Cliente.CPF != null && nota.Cliente.CPF != string.Empty)
				{
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(42, '-') + "\n");
					port.Write(Encoding.UTF8.GetString((fontA)));
					port.Write("CONSUMIDOR\n");
					port.Write("CNPJ/CPF " + nota.Cliente.CPF + "\n");
					port.Write((nota.Cliente.Endereco?.Linha1?.RemoveDiacritical().Trim() + ","
					   + nota.Cliente.Endereco?.Bairro?.RemoveDiacritical().Trim() + ","
					   + nota.Cliente.Endereco?.Cidade?.Nome?.RemoveDiacritical().Trim() + "-"
					   + "" + nota.Cliente.Endereco?.Estado?.Sigla.Trim() + "\n"));
				}

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write("  Consulta via leitor Qr Code");
			}
			// Always empty; callers ignore the result.
			return "";
 		}

		/// <summary>
		/// Writes the CF-e extract body and always returns "". It follows PrintDANFE's split: one
		/// job built as a string for a named printer, or direct writes to an open port. On the
		/// printer path the consumer and info block comes from MontarInformacoesAdicionais. The
		/// serial path builds its own consumer block.
		/// </summary>
		public static string PrintCFE(NotaFiscal nota, String chave, String protocolo, String qrcode, SerialPort port)
		{

			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{
				var tipoambiente = Config.Migrate.TipoAmbiente;

				decimal desconto = 0, precobruto = 0;

				var fontx3 = new byte[] { 0x1B, 0x61, 49 };
				var fontx0 = new byte[] { 0x1B, 0x61, 48 };

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				var fontB = new byte[] { 0x1B, 0x21, 0x00 };

				StringBuilder sb = new StringBuilder();

				sb.Append(Encoding.UTF8.GetString(fontx3));

				sb.Append(Encoding.UTF8.GetString(fontA));

				if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
				{
					sb.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
				}

				sb.Append(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
				sb.Append("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
				sb.Append((nota.Filial.Endereco?.Linha1?.RemoveDiacritical().Trim() + " - "
						+ nota.Filial.Endereco?.Linha2?.RemoveDiacritical().Trim() + (string.IsNullOrWhiteSpace(nota.Filial.Endereco?.Linha3) ? "" : " - " + nota.Filial.Endereco?.Linha3?.RemoveDiacritical().Trim())
						+ "," + nota.Filial.Endereco?.Bairro?.RemoveDiacritical().Trim()).AdjustString() + "\n");

				string CEP = nota.Filial.Endereco?.CEP?.RemoveDiacritical().Trim();

				if (!CEP.Contains("-") && CEP.Length > 6)
				{
					CEP = CEP.Insert(5, "-");
				}
				sb.Append(CEP?.RemoveDiacritical().Trim() + ", " + nota.Filial.Endereco?.Cidade?.Nome?.RemoveDiacritical().Trim() + "-" + "" + nota.Filial.Endereco?.Estado?.Sigla.Trim() + "\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");

				sb.Append(Encoding.UTF8.GetString(fontA));

				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) sb.Append("Nota emitida em ambiente de homologacao\n");

				// The extract number is nota.Numero.
				sb.Append("EXTRATO " + nota.Numero + "\n");
				sb.Append("Cupom Fiscal Eletronico SAT\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));

				sb.Append(" Cod.   Descricao " + "".PadLeft(38) + "\n");
				sb.Append("Qtde      Un        VlrUnit        VlrTot\n");
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) sb.Append("Nota emitida em ambiente de homologacao\n");

				foreach (var item in nota.Itens)
				{
					sb.Append(Encoding.UTF8.GetString(fontB));
					sb.Append("".PadRight(42, '-') + "\n");
					sb.Append(Encoding.UTF8.GetString(fontA));

					sb.Append(Encoding.UTF8.GetString(fontx0));
					sb.Append(item.Referencia.RemoveDiacritical() + " " + item.Nome.RemoveDiacritical() + "\n");
					sb.Append(Encoding.UTF8.GetString(fontx3));
					// Item lines use the net price and total. The gross total and the discount are
					// only accumulated for the summary.
					sb.Append(item.Quantidade.ToString()
								+ item.Unidade.PadLeft(13 - item.Quantidade.ToString().Length)
								+ (item.PrecoUnitario.ToString("N2")).PadLeft(18 - item.Quantidade.ToString().Length - item.Unidade.Length)
								+ (item.PrecoUnitario * item.Quantidade).ToString("N2").PadLeft(26 - item.Quantidade.ToString().Length - item.Unidade.Length - (item.PrecoUnitario).ToString("N2").Length)
								+ "\n");

					if (item.Desconto > 0)
						sb.Append("DESCONTO SOBRE ITEM: " + ("-" + item.Desconto.ToString("N2")).PadLeft(49 - ("DESCONTO SOBRE ITEM: ".Length + (item.Desconto.ToString("N2")).Length)) + "\n");

					desconto += (item.Desconto * item.Quantidade);
					precobruto += (item.Quantidade * (item.PrecoUnitario + item.Desconto));
				}

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append("Qtd. TOTAL DE ITENS" + nota.Quantidade.ToString().PadLeft(37) + "\n");
				// Gross total padded to 30, one more than in the DANFE.
				sb.Append("VALOR TOTAL BRUTO DE ITENS" + precobruto.ToString("C").PadLeft(30));

				// The item-discount total line is added only when some item discount was
				// accumulated.
				if (desconto > 0)
					sb.Append("\nTOTAL DE DESCONTOS SOBRE ITEM: " + ("-" + desconto.ToString("C")).PadLeft(25) + "\n");

				sb.Append("\nVALOR TOTAL" + nota.Valor.ToString("C").PadLeft(45) + "\n\n");
				sb.Append("FORMA DE PAGAMENTO " + "Valor Pago".PadLeft(37) + "\n");

				// Same payment grouping by Tipo.Codigo as in PrintDANFE, controlled by the shared
				// Config.
				if (!ImpressaoNFCe.Config.AgrupaTipoPagamento)
				{
					foreach (var item in nota.Pagamentos)
					{
						sb.Append(item.Tipo.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Tipo.Nome.RemoveDiacritical().Trim().Length) + Environment.NewLine);
					}
				}
				else
				{
					List<Pagamento> pags = new List<Pagamento>();
					var t = nota.Pagamentos.Select(a => a.Tipo);

					foreach (var tipo in t.Select(a => a.Codigo).Distinct())
					{
						pags.Add(new Pagamento { Tipo = new jalriren.entities.TipoPagamento { Codigo = tipo }, Nome = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Select(a => a.Tipo.Nome).FirstOrDefault(), Valor = nota.Pagamentos.Where(a => a.Tipo.Codigo == tipo).Sum(a => a.Valor) });
					}
					foreach (var item in pags)
					{
						sb.Append(item.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Nome.RemoveDiacritical().Trim().Length) + Environment.NewLine);
					}
				}

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));

				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) sb.Append("Nota emitida em ambiente de homologacao\n");

				decimal totalTributoFederal = 0;
				foreach (var item in nota.Itens)
				{
					if (item.Impostos != null)
						totalTributoFederal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
				}

				// Same approximate tax calculation as in PrintDANFE: gross value times the
				// percentage divided by 100 for each level.
				decimal totalTributoIBPTMunicipal = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoMunicipal / 100));
				decimal totalTributoIBPTEstadual = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoEstadual / 100));
				decimal totalTributoIBPTFederal = nota.Itens.Sum(a => (a.Quantidade * (a.PrecoUnitario + a.Desconto)) * (a.ImpostoFederal / 100));

				sb.Append("Trib. Aprox R$ " + totalTributoIBPTFederal.ToString("N2") + " Federal, R$ " + totalTributoIBPTEstadual.ToString("N2") + " Estadual " + Environment.NewLine + "e R$ " + totalTributoIBPTMunicipal.ToString("N2") + " Municipal" + Environment.NewLine);
				sb.Append("Fonte: IBPT/Empresometro.com.br" + Environment.NewLine);
				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append("Obrigado por comprar com a gente!\n");
				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");

				// The thank-you line above is printed regardless. MontarInformacoesAdicionais
				// prints another one when InfoAdicional is empty.
				MontarInformacoesAdicionais(nota, fontA, fontB, sb);

				sb.Append(Encoding.UTF8.GetString(fontA));

				// The SAT number is again the 9 characters from index 22 of the key.
				var sat = chave.Substring(22, 9).RemoveDiacritical();

				sb.Append("SAT NO. " + sat + "\n");
				// The emission time falls back to nota.Emission when there is no authorization
				// time.
				sb.Append("Emissao:" + (nota.DataAutorizacao ?? nota.Emissao).ToString("dd/MM/yyyy HH:mm:ss") + "\n");
				sb.Append("CHAVE DE ACESSO\n");
				sb.Append(chave.RemoveDiacritical() + "\n");

				sb.Append(Encoding.UTF8.GetString(fontA));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append("  Consulta via leitor Qr Code");

				RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());
			}
			else
			{
				// Serial CF-e layout: the same simplified body as PrintDANFE's serial path, with
				// the extract header and its own consumer block.
				var tipoambiente = Config.Migrate.TipoAmbiente;

				var fontx3 = new byte[] { 0x1B, 0x61, 49 };
				var fontx0 = new byte[] { 0x1B, 0x61, 48 };

				port.Write(fontx3, 0, 3);

				var fontA = new byte[] { 0x1B, 0x21, 0x1 };
				var fontB = new byte[] { 0x1B, 0x21, 0x00 };

				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
				port.Write("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
				port.Write((nota.Filial.Endereco?.Linha1.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco?.Bairro.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco?.Cidade.Nome.RemoveDiacritical().Trim() + "-" + nota.Filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));

				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emitida em ambiente de homologacao\n");
				port.Write("EXTRATO " + nota.Numero + "\n");
				port.Write("Cupom Fiscal Eletronico SAT\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));

				port.Write(" Cod.   Descricao " + "".PadLeft(38) + "\n");
				port.Write("Qtde      Un        VlrUnit        VlrTot\n");
				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emitida em ambiente de homologacao\n");

				foreach (var item in nota.Itens)
				{
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(42, '-') + "\n");
					port.Write(Encoding.UTF8.GetString((fontA)));

					port.Write(Encoding.UTF8.GetString(fontx0));
					port.Write(item.Referencia.RemoveDiacritical() + " " + item.Nome.RemoveDiacritical() + "\n");
					port.Write(Encoding.UTF8.GetString((fontx3)));
					port.Write(item.Quantidade.ToString()
								+ item.Unidade.PadLeft(13 - item.Quantidade.ToString().Length)
								+ (item.PrecoUnitario.ToString("N2")).PadLeft(18 - item.Quantidade.ToString().Length - item.Unidade.Length)
								+ (item.PrecoUnitario * item.Quantidade).ToString("N2").PadLeft(26 - item.Quantidade.ToString().Length - item.Unidade.Length - (item.PrecoUnitario).ToString("N2").Length)
								+ "\n");
				}

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write("Qtd. TOTAL DE ITENS" + nota.Quantidade.ToString().PadLeft(37) + "\n");

				if (nota.Desconto > 0)
					port.Write("DESCONTO" + nota.Desconto.ToString("C").PadLeft(48) + "\n");

				port.Write("\nVALOR TOTAL" + nota.Valor.ToString("C").PadLeft(45) + "\n");
				port.Write("FORMA DE PAGAMENTO " + "Valor Pago".PadLeft(37) + "\n");

				foreach (var item in nota.Pagamentos)
				{
					port.Write(item.Tipo.Nome.RemoveDiacritical().Trim() + item.Valor.ToString("C").PadLeft(56 - item.Tipo.Nome.RemoveDiacritical().Trim().Length) + "\n");
				}

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));

				if (tipoambiente == jalriren.entities.MigrateTipoAmbiente.Homologacao) port.Write("Nota emtidida em ambiente de homologacao\n");

				decimal totalTributoFederal = 0;
				foreach (var item in nota.Itens)
				{
					if (item.Impostos != null)
						totalTributoFederal += item.Impostos.Where(a => a.Imposto.Nome.ToLower().Contains("icms") || a.Imposto.Nome.ToLower().Contains("pis") || a.Imposto.Nome.ToLower().Contains("cofins")).Sum(a => a.Valor);
				}

				port.Write("Valor aproximado dos tributos deste cupom " + (totalTributoFederal > 0 ? totalTributoFederal.ToString("c") : "") + " \n");
				port.Write("(Lei Federal 12.741/2012)\n");

				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(Encoding.UTF8.GetString((fontA)));
				port.Write("Obrigado por comprar com a gente!\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");

				// The first branch applies when a client exists but both CPF fields are empty, and
				// prints the label with an empty value. The second applies whenever nota.Cpf is
				// set. The last covers everything else, such as no client and no nota.Cpf, or a
				// client CPF with an empty nota.Cpf.
				if (nota.Cliente != null && string.IsNullOrEmpty(nota.Cliente.CPF) && string.IsNullOrEmpty(nota.Cpf))
				{
					port.Write(Encoding.UTF8.GetString((fontA)));
					port.Write("CPF/CNPJ do Consumidor: " + nota.Cliente.CPF + "\n");
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(44, '-') + "\n");
				}
				else if (!string.IsNullOrEmpty(nota.Cpf))
				{
					port.Write(Encoding.UTF8.GetString((fontA)));
					// The cleaned Cpf is parsed as a number and formatted with a mask. Example:
					// 12345678901 becomes 123.456.789-01. Non-digit content throws here, and the
					// exception is caught and rethrown by ImprimirCFE.
					port.Write("CPF/CNPJ do Consumidor: " + Convert.ToUInt64(nota.Cpf.RemoveCaracteresCPFCNPJ()).ToString(@"000\.000\.000\-00") + "\n");
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(44, '-') + "\n");
				}
				else
				{
					port.Write(Encoding.UTF8.GetString((fontA)));
					port.Write("CPF/CNPJ do Consumidor: Consumidor nao identificado\n");
					port.Write(Encoding.UTF8.GetString((fontB)));
					port.Write("".PadRight(44, '-') + "\n");
				}
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");

				port.Write(Encoding.UTF8.GetString((fontA)));
				var sat = chave.Substring(22, 9).RemoveDiacritical();

				port.Write("SAT NO. " + sat + "\n");
				// The serial path stamps the current time as the emission time, not the note's
				// dates.
				port.Write("Emissao:" + (DateTime.Now).ToString("dd/MM/yyyy HH:mm:ss") + "\n");
				port.Write("CHAVE DE ACESSO\n");
				port.Write(chave.RemoveDiacritical() + "\n");
				port.Write(Encoding.UTF8.GetString((fontB)));
				port.Write("".PadRight(42, '-') + "\n");

				port.Write("  Consulta via leitor Qr Code");
			}
			return "";
		}

		/// <summary>
		/// Appends the additional-info text and then one of three consumer blocks to the caller's
		/// builder. InfoAdicional is read fresh through the biz config. When it is blank, a
		/// thank-you line is printed. Otherwise each "|" becomes a line break.
		/// </summary>
		private static void MontarInformacoesAdicionais(NotaFiscal nota, byte[] fontB, byte[] fontA, StringBuilder sb)
		{
			var infoadicional = jalriren.biz.Config.Get().Migrate.InfoAdicional;
			if (string.IsNullOrWhiteSpace(infoadicional))
				sb.Append("Obrigado por comprar com a gente!" + Environment.NewLine);
			else
			{
				sb.Append(Encoding.UTF8.GetString(fontB));
                sb.Append(infoadicional.Replace("|", "\n"));
            }

			// Branch choice matches the serial block in PrintCFE. A client with both CPF fields
			// empty prints the label with an empty value. A set nota.Cpf prints its cleaned form.
			// Any other case prints the unidentified-consumer text.
			if (nota.Cliente != null && string.IsNullOrEmpty(nota.Cliente.CPF) && string.IsNullOrEmpty(nota.Cpf))
			{
				sb.Append(Encoding.UTF8.GetString((fontA)));
				sb.Append("".PadRight(44, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString((fontB)));

				sb.Append("CPF/CNPJ do Consumidor: " + nota.Cliente.CPF + "\n");
				sb.Append(Encoding.UTF8.GetString((fontB)));
			}
			else if (!string.IsNullOrEmpty(nota.Cpf))
			{
				sb.Append(Encoding.UTF8.GetString((fontA)));
				sb.Append("".PadRight(44, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString((fontB)));

				// Both lengths print the same cleaned Cpf text.
				if (nota.Cpf.Length > 11)
					sb.Append("CPF/CNPJ do Consumidor: " + nota.Cpf.RemoveCaracteresCPFCNPJ() + "\n");
				else
					sb.Append("CPF/CNPJ do Consumidor: " + nota.Cpf.RemoveCaracteresCPFCNPJ() + "\n");

				sb.Append(Encoding.UTF8.GetString((fontB)));
			}
			else
			{
				sb.Append(Encoding.UTF8.GetString((fontA)));
				sb.Append("".PadRight(44, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString((fontB)));

				sb.Append("CPF/CNPJ do Consumidor: Consumidor nao identificado\n");
				sb.Append(Encoding.UTF8.GetString((fontA)));
			}
		}

		/// <summary>
		/// Writes a cancellation slip body and always returns "". With a printer name the body is
		/// sent as one job. Otherwise it is written to the open port passed in. The title depends
		/// on the model: 59 is SAT, 65 is NFC-e, and any other code, 55 included, is NF-e.
		/// </summary>
		public static string PrintNFeCancelamento(NotaFiscal nota, String chave, String protocolo, SerialPort port)
		{
			if (!string.IsNullOrWhiteSpace(nota.Terminal.Impressora))
			{
				var fontx3 = new byte[] { 0x1B, 0x61, 49 };
				var fontx0 = new byte[] { 0x1B, 0x61, 48 };

				var fontB = new byte[] { 0x1B, 0x21, 0x00 };
				var fontA = new byte[] { 0x1B, 0x21, 0x1 };

				StringBuilder sb = new StringBuilder();

				sb.Append(Encoding.UTF8.GetString(fontx3));
				sb.Append(Encoding.UTF8.GetString(fontA));
				if (!string.IsNullOrWhiteSpace(Config.Migrate.NomeFantasia))
				{
					sb.Append(Config.Migrate.NomeFantasia.RemoveDiacritical() + "\n");
				}
				sb.Append(nota.Filial.NomeCompleto.RemoveDiacritical() + "\n");
				sb.Append("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
				sb.Append((nota.Filial.Endereco.Linha1.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Bairro.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + nota.Filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));

				if (nota.NumeroModeloFiscal == "59")
					sb.Append("CANCELAMENTO SAT\n");
				else if (nota.NumeroModeloFiscal == "65")
					sb.Append("CANCELAMENTO NFC-e\n");
				else
					sb.Append("CANCELAMENTO NF-e\n");

				sb.Append("Numero NF Cancelada:" + nota.Numero + " Serie:" + nota.Serie.Nome.RemoveDiacritical() + "\nEmissao:" + (nota.DataAutorizacao)?.ToString("dd/MM/yyyy HH:mm:ss") + "\n");
				sb.Append("CHAVE DE ACESSO\n");
				sb.Append(chave.RemoveDiacritical() + "\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));

				// The cancellation protocol block is printed only when the protocol is non-empty,
				// so CF-e cancellations, which are passed null, skip it.
				if (!String.IsNullOrEmpty(protocolo))
				{
					sb.Append("Protocolo de Autorizacao Cancelamento\n");
					sb.Append(protocolo.RemoveDiacritical() + "\n");
				}

				// NFE.Status "3" adds a contingency line followed by the protocol text.
				if (nota.NFE.Status == "3")
				{
					sb.Append("Nota Emitida em contingencia\n");
					sb.Append(protocolo.RemoveDiacritical() + "\n");
				}

				if (nota.NumeroModeloFiscal == "59")
					sb.Append("Cancelamento SAT\n");

				sb.Append(Encoding.UTF8.GetString(fontB));
				sb.Append("".PadRight(42, '-') + "\n");
				sb.Append(Encoding.UTF8.GetString(fontA));

				RawPrinterHelper.SendStringToPrinter(nota.Terminal.Impressora, sb.ToString());
			}
			else
			{
				// In the serial branch, mensagem and normal hold the same two byte sequences that
				// the printer branch calls fontB and fontA. The name fontA is reused here for the
				// alignment bytes.
				var fontA = new byte[] { 0x1B, 0x61, 49 };
				var fontB = new byte[] { 0x1B, 0x61, 48 };

				var mensagem = new byte[] { 0x1B, 0x21, 0x00 };
				var normal = new byte[] { 0x1B, 0x21, 0x1 };

				port.Write(fontA, 0, 3);
				port.Write(normal, 0, 3);
				port.Write(nota.Filial.NomeCompleto.RemoveDiacritical().PadRight(42).AdjustString() + "\n");
				port.Write("CNPJ-" + nota.Filial.CNPJ.Trim() + " I.E-" + nota.Filial.InscricaoEstadual.PadLeft(26).Trim() + "\n");
				port.Write((nota.Filial.Endereco.Linha1.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Bairro.RemoveDiacritical().Trim() + "," + nota.Filial.Endereco.Cidade.Nome.RemoveDiacritical().Trim() + "-" + nota.Filial.Endereco?.Estado.Sigla.Trim()).AdjustString() + "\n");
				port.Write(mensagem, 0, 3);
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(normal, 0, 3);

				if (nota.NumeroModeloFiscal == "59")
					port.Write("CANCELAMENTO SAT\n");
				else if (nota.NumeroModeloFiscal == "65")
					port.Write("CANCELAMENTO NFC-e\n");
				else
					port.Write("CANCELAMENTO NF-e\n");

				// The serial label reads the same for every model, and no trade-name line is
				// printed on this path.
				port.Write("Numero NfCe Cancelada:" + nota.Numero + " Serie:" + nota.Serie.Nome.RemoveDiacritical() + "\nEmissao:" + (nota.DataAutorizacao)?.ToString("dd/MM/yyyy HH:mm:ss") + "\n");
				port.Write("CHAVE DE ACESSO\n");
				port.Write(chave.RemoveDiacritical() + "\n");
				port.Write(mensagem, 0, 3);
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(normal, 0, 3);

				if (!String.IsNullOrEmpty(protocolo))
				{
					port.Write("Protocolo de Autorizacao Cancelamento\n");
					port.Write(protocolo.RemoveDiacritical() + "\n");
				}

				if (nota.NumeroModeloFiscal == "59")
					port.Write("Cancelamento SAT\n");

				port.Write(mensagem, 0, 3);
				port.Write("".PadRight(42, '-') + "\n");
				port.Write(normal, 0, 3);

			}
			return "";
		}


	}
}
