/*
 * Business-layer entry point for fiscal notes (notas fiscais). Most methods get a data-layer
 * INotaFiscal from Interface.CreateNotaFiscal and forward their arguments to it. The Get overloads
 * load the note header, then its items, each item's three-level and detailed taxes, and its
 * payments. In native mode (Config.IsNativo) they also split the note's freight across its items.
 * EmitirNFEVenda builds the XML with EmitirNotaFiscal, sends it through NFeMigrate, copies the
 * returned files onto the note, and turns the returned situation code into a SEFAZ status update,
 * a local Cancel or an exception. GetRefs builds the NFRef fragment of referenced access keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;

namespace jalriren.biz
{
	public partial class NotaFiscal
	{
		/// <summary>
		/// Passes the series, model and number range through unchanged, so every selection rule
		/// lives in the data layer.
		/// </summary>
		public static List<jalriren.entities.NotaFiscal> GetAllInutilizaveis(string serie, string modelo, string numeroDe, string numeroAte)
		{
			jalriren.data.INotaFiscal notaFisca = Interface.CreateNotaFiscal();
			List<jalriren.entities.NotaFiscal> all = notaFisca.GetAllInutilizaveis(serie, modelo, numeroDe, numeroAte);
			return all;
		}
		public static bool ValidaGTIN(string EAN)
		{
			jalriren.data.INotaFiscal notaFisca = Interface.CreateNotaFiscal();
			return notaFisca.ValidaGTIN(EAN);
		}
		public static List<jalriren.entities.ItemLogSat> GetItensLog()
		{
			// Reads through a new jalriren.libvloja.NotaFiscal instance instead of the Interface
			// factory that the other methods use.
			return (new jalriren.libvloja.NotaFiscal()).GetItensLog();
		}
		public static jalriren.entities.NotaFiscal Get(string numero, string serie)
		{
			jalriren.data.INotaFiscal notaFisca = Interface.CreateNotaFiscal();
			jalriren.entities.NotaFiscal notaFiscal = notaFisca.Get(numero, serie);
			if (notaFiscal != null)
			{
				// Outside native mode, a series of "59" fetches items by IDCFSAT instead of the
				// note number. The series sent is forced to "59" whenever the species' fiscal
				// model is "59", even if the series code differs.
				if (!Config.IsNativo)
				{
					notaFiscal.Itens = NotaFiscal.GetItens((serie != "59" ? numero : notaFiscal.IDCFSAT), (notaFiscal.Serie.Especie.NumeroModeloFiscal == "59" ? "59" : serie), notaFiscal.IDCFSAT);
				}
				else
				{
					notaFiscal.Itens = NotaFiscal.GetItens(numero, serie, notaFiscal.IDCFSAT);
				}
				decimal valorFrete = new decimal();
				decimal valorFreteOriginal = new decimal();
				decimal diferencaArredondamento = new decimal();
				// Freight is only split in native mode with at least one item. Example: ValorFrete
				// 10.00 over 3 items gives 3.3333…; the difference is 10 - 3.33*3 = 0.01, so the
				// first item gets round(3.3433, 2) = 3.34. The loop below then gives 3.33 to each
				// remaining item, totalling 10.00.
				if (Config.IsNativo && notaFiscal.Itens != null && notaFiscal.Itens.Count > 0)
				{
					valorFreteOriginal = notaFiscal.ValorFrete;
					valorFrete = notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count;
					// Freight is compared with itself divided by the item count, so this holds for
					// any nonzero freight with more than one item. With one item, the full freight
					// is kept unchanged.
					if (valorFreteOriginal != notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count)
					{
						diferencaArredondamento = valorFreteOriginal - Math.Round(valorFrete, 2) * (decimal)Math.Round((double)notaFiscal.Itens.Count, 2);
						valorFrete = Math.Round(valorFrete + diferencaArredondamento, 2);
					}
				}
				// Outside native mode, valorFrete stays zero and item freight is left as loaded.
				// Only the three tax levels and the tax lines are filled.
				foreach (var item in notaFiscal.Itens)
				{
					// The three-level lookup is keyed by note number, series, branch and item.
					// Only its municipal, state and federal amounts are copied onto the item.
					jalriren.entities.ItemNotaFiscal impostos = notaFisca.GetImpostosTresNiveis(notaFiscal.Numero, notaFiscal.Serie?.Codigo, notaFiscal.Filial.Codigo, item.Item, item);
					item.ImpostoMunicipal = impostos.ImpostoMunicipal;
					item.ImpostoEstadual = impostos.ImpostoEstadual;
					item.ImpostoFederal = impostos.ImpostoFederal;
					if ((Config.IsNativo))
					{
						item.ValorFrete = valorFrete;
						// Only the first item keeps the rounding difference. After it, valorFrete
						// drops back to the plain rounded share and the difference is zeroed, so
						// this runs once.
						if (diferencaArredondamento != decimal.Zero)
						{
							valorFrete = valorFrete - diferencaArredondamento;
							diferencaArredondamento = new decimal();
						}
					}
					// Tax lines for SAT-style series ("59", or "CFE" in any letter case) are keyed
					// by IDCFSAT. All other series use the note number.
					item.Impostos = NotaFiscal.GetImpostos(((serie == "59" || serie.ToUpper() == "CFE") ? notaFiscal.IDCFSAT : numero), serie, item.Item, item.Subitem);
				}
				notaFiscal.Pagamentos = NotaFiscal.GetPagamentos(numero, serie);
			}
			return notaFiscal;
		}
		public static jalriren.entities.NotaFiscal Get(Guid id)
		{
			jalriren.data.INotaFiscal notaFisca = Interface.CreateNotaFiscal();
			jalriren.entities.NotaFiscal notaFiscal = notaFisca.Get(id);
			if (notaFiscal != null)
			{
				if (!Config.IsNativo)
				{
					// Same key rules as the number/series overload, but series and number come
					// from the loaded note, so the note must have a Serie.
					notaFiscal.Itens = NotaFiscal.GetItens((notaFiscal.Serie.Codigo != "59" ? notaFiscal.Numero : notaFiscal.IDCFSAT), (notaFiscal.Serie.Especie.NumeroModeloFiscal == "59" ? "59" : notaFiscal.Serie.Codigo), notaFiscal.IDCFSAT);
				}
				else
				{
					notaFiscal.Itens = NotaFiscal.GetItens(notaFiscal.Numero, notaFiscal.Serie.Codigo, notaFiscal.IDCFSAT);
				}
				decimal valorFrete = new decimal();
				decimal valorFreteOriginal = new decimal();
				decimal diferencaArredondamento = new decimal();
				if (Config.IsNativo && notaFiscal.Itens != null && notaFiscal.Itens.Count > 0)
				{
					valorFreteOriginal = notaFiscal.ValorFrete;
					valorFrete = notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count;
					if (valorFreteOriginal != notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count)
					{
						diferencaArredondamento = valorFreteOriginal - Math.Round(valorFrete, 2) * (decimal)Math.Round((double)notaFiscal.Itens.Count, 2);
						valorFrete = Math.Round(valorFrete + diferencaArredondamento, 2);
					}
				}
				foreach (var item in notaFiscal.Itens)
				{
					jalriren.entities.ItemNotaFiscal impostos = notaFisca.GetImpostosTresNiveis(notaFiscal.Numero, notaFiscal.Serie?.Codigo, notaFiscal.Filial.Codigo, item.Item, item);
					item.ImpostoMunicipal = impostos.ImpostoMunicipal;
					item.ImpostoEstadual = impostos.ImpostoEstadual;
					item.ImpostoFederal = impostos.ImpostoFederal;
					if ((Config.IsNativo))
					{
						item.ValorFrete = valorFrete;
						if (diferencaArredondamento != decimal.Zero)
						{
							valorFrete = valorFrete - diferencaArredondamento;
							diferencaArredondamento = new decimal();
						}
					}
					item.Impostos = NotaFiscal.GetImpostos(((notaFiscal.Serie.Codigo == "59" || notaFiscal.Serie.Codigo.ToUpper() == "CFE") ? notaFiscal.IDCFSAT : notaFiscal.Numero), notaFiscal.Serie.Codigo, item.Item, item.Subitem);
				}
				notaFiscal.Pagamentos = NotaFiscal.GetPagamentos(notaFiscal.Numero, notaFiscal.Serie.Codigo);
			}
			return notaFiscal;
		}
		public static jalriren.entities.NotaFiscal Get(string numero, string serie, string terminal, string chave)
		{
			jalriren.data.INotaFiscal notaFisca = Interface.CreateNotaFiscal();
			jalriren.entities.NotaFiscal notaFiscal = notaFisca.Get(numero, serie, terminal, chave);
			if (notaFiscal != null)
			{
				if (!Config.IsNativo)
				{
					// Here the item key switches to IDCFSAT by exact series text, "59" or "CFE".
					// The tax lookup below upper-cases the series, so "cfe" matches there but not
					// here.
					notaFiscal.Itens = NotaFiscal.GetItens(((serie == "59" || serie == "CFE") ? notaFiscal.IDCFSAT : numero), serie, notaFiscal.IDCFSAT);
				}
				else
				{
					notaFiscal.Itens = NotaFiscal.GetItens(numero, serie, notaFiscal.IDCFSAT);
				}
				decimal valorFrete = new decimal();
				decimal valorFreteOriginal = new decimal();
				decimal diferencaArredondamento = new decimal();
				if (Config.IsNativo && notaFiscal.Itens != null && notaFiscal.Itens.Count > 0)
				{
					valorFreteOriginal = notaFiscal.ValorFrete;
					valorFrete = notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count;
					if (valorFreteOriginal != notaFiscal.ValorFrete / (decimal)notaFiscal.Itens.Count)
					{
						diferencaArredondamento = valorFreteOriginal - Math.Round(valorFrete, 2) * (decimal)Math.Round((double)notaFiscal.Itens.Count, 2);
						valorFrete = Math.Round(valorFrete + diferencaArredondamento, 2);
					}
				}
				foreach (var item in notaFiscal.Itens)
				{
					jalriren.entities.ItemNotaFiscal impostos = notaFisca.GetImpostosTresNiveis(notaFiscal.Numero, notaFiscal.Serie?.Codigo, notaFiscal.Filial.Codigo, item.Item, item);
					item.ImpostoMunicipal = impostos.ImpostoMunicipal;
					item.ImpostoEstadual = impostos.ImpostoEstadual;
					item.ImpostoFederal = impostos.ImpostoFederal;
					if ((Config.IsNativo))
					{
						item.ValorFrete = valorFrete;
						if (diferencaArredondamento != decimal.Zero)
						{
							valorFrete = valorFrete - diferencaArredondamento;
							diferencaArredondamento = new decimal();
						}
					}
					item.Impostos = NotaFiscal.GetImpostos(((serie == "59" || serie.ToUpper() == "CFE") ? notaFiscal.IDCFSAT : numero), serie, item.Item, item.Subitem);
				}
				// Unlike the other Get overloads, a note with a non-blank IDCFSAT takes its
				// payments from GetPagamentosSAT. Only notes without one use number and series.
				if (string.IsNullOrWhiteSpace(notaFiscal.IDCFSAT))
				{
					notaFiscal.Pagamentos = NotaFiscal.GetPagamentos(numero, serie);
				}
				else
				{
					notaFiscal.Pagamentos = NotaFiscal.GetPagamentosSAT(notaFiscal.IDCFSAT);
				}
			}
			return notaFiscal;
		}
		public static string EmitirNotaReferencia(string Ticket, string DataVenda, string filial, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, string nforigem)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			return notaFiscal.EmitirNotaReferencia(Ticket, DataVenda, filial, transportadora, volumes, peso, tipoFrete, InformacaoAdicional, nforigem);
		}
		public static List<string> GetReferencias(Guid id)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			return notaFiscal.GetReferencias(id);
		}
		public static List<jalriren.entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int skip, int take, string order, string tipoNota, string statusNota)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			List<jalriren.entities.NotaFiscal> list;
			DateTime? nullable = emissaoAte;
			// Moves the end date to the last second of its day, so for a date at midnight the
			// whole day is included: midnight + 1 day - 1 second = 23:59:59 of the same day.
			nullable = nullable.ToDateTime().AddDays(1);
			emissaoAte = nullable.Value.AddSeconds(-1);
			list = notaFiscal.GetAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, sortexpression, skip, take, order, tipoNota, statusNota);
			return list;
		}
		public static List<jalriren.entities.NotaFiscal> GetAll(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, int? skip, int? take, string order, string tipoNota, List<string> statusNota)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			List<jalriren.entities.NotaFiscal> list;
			DateTime? nullable = emissaoAte;
            nullable = nullable.ToDateTime().AddDays(1);
			emissaoAte = nullable.Value.AddSeconds(-1);
			list = notaFiscal.GetAll(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, sortexpression, skip, take, order, tipoNota, statusNota);
			return list;
		}
		public static List<jalriren.entities.NotaFiscal> GetAllPendentes()
		{
			List<jalriren.entities.NotaFiscal> notas = new List<jalriren.entities.NotaFiscal>();
			// The status codes are passed as text to the list-taking GetAll overload. The window
			// runs from midnight two months ago through 23:59:59 today.
			List<string> currentStatus = new List<string>() { "1", "2", "3", "4" };
			DateTime sboUpDateStart;
			DateTime sboUpDateEnd;

			sboUpDateStart = DateTime.Now.AddMonths(-2).Date;
			sboUpDateEnd = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

			// Native mode reuses this class's GetAll, which applies its own end-of-day shift to
			// sboUpDateEnd. Otherwise the data layer's GetAllPendentes receives the window as
			// computed here.
			if (Config.IsNativo)
			{
				notas = NotaFiscal.GetAll("", "", sboUpDateStart, sboUpDateEnd, default(decimal?), default(decimal?), null, null, null, null, null, currentStatus);
			}
			else
			{
				jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
				notas = notaFiscal.GetAllPendentes(sboUpDateStart, sboUpDateEnd);
			}
			return notas;
		}
		public static List<jalriren.entities.NotaFiscal> GetAllXml(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string sortexpression, string order, string tipoNota, string statusNota)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			var retorno = notaFiscal.GetAllXml(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, sortexpression, order, tipoNota, statusNota);
			return retorno;
		}
		public static List<jalriren.entities.NotaFiscal> GetAllNotaContingencia(DateTime? emissaoDe, DateTime? emissaoAte, int? skip, int? take)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			// Both bounds go through the CheckParamentroVendasDia helpers before the query. The
			// export variant below passes its dates unchanged.
			emissaoDe = NotaFiscal.CheckParamentroVendasDiaInicio(emissaoDe);
			emissaoAte = NotaFiscal.CheckParamentroVendasDiaFim(emissaoAte);
			var retorno = notaFiscal.GetAllNotaContingencia(emissaoDe, emissaoAte, skip, take);
			return retorno;
		}
		public static List<jalriren.entities.NotaFiscalExportacao> GetAllNotaExportacaoContingencia(DateTime? emissaoDe, DateTime? emissaoAte, int skip, int take)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			var retorno = notaFiscal.GetAllNotaExportacaoContingencia(emissaoDe, emissaoAte, skip, take);
			return retorno;
		}
		public static int Count(string chaves, string cpf, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string tipoNota, string statusNota)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			int count;
			DateTime? nullable = emissaoAte;
			nullable = nullable.ToDateTime().AddDays(1);
			emissaoAte = nullable.Value.AddSeconds(-1);
			count = notaFiscal.Count(chaves, cpf, emissaoDe, emissaoAte, totalDe, totalAte, tipoNota, statusNota);
			return count;
		}
		public static List<jalriren.entities.ItemNotaFiscal> GetItens(string numero, string serie, string idLojaCfSat = null)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			var itens = notaFiscal.GetItens(numero, serie, idLojaCfSat);
			return itens;
		}
		public static List<jalriren.entities.ImpostoItemNotaFiscal> GetImpostos(string numero, string serie, string item, int subitem, string idCfSAT = null)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			var itens = notaFiscal.GetImpostos(numero, serie, item, subitem, idCfSAT);
			return itens;
		}
		public static string EmitirNotaFiscal(string nfnumero, string serie, string filial)
		{
			jalriren.data.INotaFiscal notaFiscal = Interface.CreateNotaFiscal();
			// In native mode the XML is built locally from the fully loaded note, and the filial
			// argument is not used. Otherwise the data layer emits the note.
			if (Config.IsNativo)
			{
				var nota = NotaFiscal.Get(nfnumero, serie);
				return NotaFiscal.GerarXMLEnvio(nota, true);
			}
			else
			{
				var sendedXmlNota = notaFiscal.EmitirNota(nfnumero, serie, filial);
				// The data layer returns the XML or an error text in Item1, with success in Item2.
				// On failure that text becomes the exception message.
				if (!sendedXmlNota.Item2)
					throw new Exception(sendedXmlNota.Item1);
				return sendedXmlNota.Item1;
			}
		}

		public static decimal CeilingAfterPoint(decimal number, int digitsAfterPoint)
		{
			// Rounds up at the given number of decimals. Example: 1.231 with 2 digits gives
			// ceiling(123.1) = 124, then 1.24. Negative values move toward zero: -1.239 becomes
			// -1.23.
			return Math.Ceiling(number * (decimal)Math.Pow(10, digitsAfterPoint)) / (decimal)Math.Pow(10, digitsAfterPoint);
		}

		public static void EmitirNFEVenda(jalriren.entities.NotaFiscal nota)
		{
			jalriren.entities.Config config = Config.Get();
			string NotaFiscalXML = string.Empty;
			// A non-blank Referencia is forwarded as an extra argument when the emission XML is
			// built.
			if (string.IsNullOrWhiteSpace(nota.Referencia))
				NotaFiscalXML = EmitirNotaFiscal(nota.Numero, nota.Serie.Codigo, nota.Filial.Nome);
			else
				NotaFiscalXML = EmitirNotaFiscal(nota.Numero, nota.Serie.Codigo, nota.Filial.Nome, nota.Referencia);
			// A terminal without a code is sent as "000". The same fallback is used for the status
			// query below.
			RetornoMigrate migrate = NFeMigrate.SendNFCe(NotaFiscalXML, config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", config.Migrate.TipoAmbiente);
			string chave = migrate.ChaveAcesso ?? "";
			string protocolo = migrate.Protocolo ?? "";
			string QRCode = migrate.QRCode ?? "";
			string migrateMessage = migrate.MensagemSituacao;
			string migrateSituacao = migrate.CodigoSituacao;

			// The returned PDF, XML, download link and protocol are stored on the note before any
			// code is checked. They are set even when the method later throws.
			nota.PDFFile = migrate.PDFBase64;
			nota.Xml = migrate.XMLEnviado;
			nota.URLNota = migrate.PDFDownload;
			nota.NFE.ProtocoloAutorizacao = protocolo;

			// The situation code is only examined when the send code is "100" or "109". Any other
			// send code throws MensagemSituacao, or a fixed communication-failure text when that
			// is blank.
			if ((migrate.CodigoEnvio == "100" || migrate.CodigoEnvio == "109"))
			{
				if (migrate.CodigoSituacao == "204")
				{
					// For situation "204" the note is queried by its own number as both range
					// ends. The query's key, protocol and QR code replace the send's values, but
					// NFE.ProtocoloAutorizacao keeps the protocol from the send.
					string xmlConsulta = string.Format("<Consulta><ModeloDocumento>NFCe</ModeloDocumento><Versao>3.10</Versao><tpAmb>{0}</tpAmb><CnpjEmissor>{1}</CnpjEmissor><NumeroInicial>{2}</NumeroInicial><NumeroFinal>{3}</NumeroFinal><Serie>{4}</Serie><ChaveAcesso></ChaveAcesso><DataEmissaoInicial></DataEmissaoInicial><DataEmissaoFinal></DataEmissaoFinal></Consulta>", (int)config.Migrate.TipoAmbiente, nota.Filial.CNPJ.Trim(), nota.Numero, nota.Numero, nota.Serie.CodigoSerieSintegra);
					RetornoMigrate consultaStatus = NFeMigrate.SendConsultaNota(xmlConsulta, config.Migrate.ChaveCliente, nota.Terminal.Codigo ?? "000", config.Migrate.TipoAmbiente, nota, config);
					chave = consultaStatus.ChaveAcesso ?? "";
					protocolo = consultaStatus.Protocolo ?? "";
					QRCode = consultaStatus.QRCode ?? "";
				}

				// Every non-"100" branch uses migrateSituacao, captured from the send, so a "204"
				// still reaches the first list after the query above.
				if (migrate.CodigoSituacao != "100")
				{

					string[] listaCodigoCancelar = { "539", "204", "201", "324", "326", "635", "661" };
					string[] listaCodigoFaltaInfo = { "205", "301", "303" };
					string[] listaCodigoInutilizar = { "206", "256", "563" };
					string[] listaCodigoCancelarLocal = { "218", "420" };

					// Codes in the first list save the files and mark the note AUTORIZADO without
					// throwing. Status messages are stored as "current time|message".
					if (listaCodigoCancelar.Contains(migrateSituacao))
					{
						UpdateArquivosNota(nota, nota.Filial.Codigo);
						jalriren.biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, jalriren.entities.TipoEmissaoNFENotaFiscal.NENHUM, jalriren.entities.StatusNFE.AUTORIZADO, chave, protocolo, string.Format("{0}|{1}", DateTime.Now, migrateMessage), QRCode.ToString());
					}
					//Falta Info
					else if (listaCodigoFaltaInfo.Contains(migrateSituacao))
					{
						jalriren.biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, jalriren.entities.TipoEmissaoNFENotaFiscal.NENHUM, jalriren.entities.StatusNFE.FALTA_COMPLEMENTACAO_INFO, chave, protocolo, string.Format("{0}|{1}", DateTime.Now, migrateMessage), QRCode.ToString());
						throw new Exception(migrateMessage);
					}
					else if (listaCodigoInutilizar.Contains(migrateSituacao))
					{
						jalriren.biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, jalriren.entities.TipoEmissaoNFENotaFiscal.NENHUM, jalriren.entities.StatusNFE.REJEITADO, chave, protocolo, string.Format("{0}|{1}", DateTime.Now, migrateMessage), QRCode.ToString());
						throw new Exception(migrateMessage);
					}
					//Cancelar Local
					else if (listaCodigoCancelarLocal.Contains(migrateSituacao))
					{
						// For these codes the note is cancelled locally with empty extra arguments
						// and the caller still gets an exception. Unlisted codes throw without any
						// status change.
						Cancel(nota.Numero, nota.Serie?.Codigo, "", "", "", "");
						throw new Exception(migrateMessage);
					}
					else
					{
						throw new Exception(migrateMessage);
					}
				}
				else
				{
					// Situation "100" saves the files and records AUTORIZADO with a fixed
					// authorization message instead of the returned text.
					UpdateArquivosNota(nota, nota.Filial.Codigo);
					jalriren.biz.NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, jalriren.entities.TipoEmissaoNFENotaFiscal.NENHUM, jalriren.entities.StatusNFE.AUTORIZADO, chave, protocolo, string.Format("{0}|{1}", DateTime.Now, "100-Autorizado o uso da NFC-e"), QRCode.ToString());
				}
			}
			else
			{
				if (string.IsNullOrWhiteSpace(migrate.MensagemSituacao))
				{
					throw new Exception("Falha na comunicação");
				}
				else
				{
					throw new Exception(migrate.MensagemSituacao);
				}
			}
		}

		public static string GetRefs(jalriren.entities.NotaFiscal nota)
		{
			string retorno;
			// Requires nota.Itens to be loaded. Only items with a non-blank ChaveReferencia
			// contribute keys.
			List<jalriren.entities.ItemNotaFiscal> itemComRef = nota.Itens.Where(a => !string.IsNullOrWhiteSpace(a.ChaveReferencia)).ToList();
			List<string> refNotasServico = jalriren.biz.NotaFiscal.GetReferencias(nota.ID);
			if (itemComRef.Any() || refNotasServico.Any())
			{
				string nfRefXml = "<NFRef>";
                // Distinct applies only to the item keys. Service references are appended
                // afterwards, so a key present in both sources appears twice. Example: items A, A,
                // B plus service C give refNFe entries A, B, C.
                var refs = itemComRef.Select(a => a.ChaveReferencia).Distinct().ToList();
                refs.AddRange(refNotasServico);
                foreach (var refNota in refs)
				{
					nfRefXml += "<NFRefItem>";
					nfRefXml += $"<refNFe>{refNota}</refNFe>";
					nfRefXml += "</NFRefItem>";
				}

				nfRefXml += "</NFRef>";
				retorno = nfRefXml;
			}
			else
			{
				// With no references from either source, an empty string is returned instead of an
				// empty NFRef element.
				retorno = "";
			}
			return retorno;
		}
    }
}
