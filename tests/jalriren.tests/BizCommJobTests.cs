using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using jalriren.biz;
using jalriren.comm;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of comm (the SAT fiscal device, through the stand-in stubs/SAT) and of the biz pieces
    /// the services and the web API call: licence checks, the terminal lists of the settings, TEF, the NFC-e XML and InvoiCy.
    /// </summary>
    public class BizCommJobTests
    {
        private const string CodigoAtivacao = "123456789";

        /// <summary>The SAT model, saved as the configuration screen saves it (DB parameter ModeloSAT).</summary>
        private static void ConfigurarModeloSAT(string modelo)
        {
            var config = jalriren.biz.Config.Get();
            config.ModeloSAT = modelo;
            jalriren.biz.Config.Save(config);
        }

        private static string[] Resposta(IntPtr retorno)
        {
            return Marshal.PtrToStringAnsi(retorno).Split('|');
        }

        /// <summary>
        /// comm.SAT reaches the vendor library of the model configured in the DB (each model its own
        /// DllImport class) and hands back the device's reply: status, sale and its session, cancellation.
        /// </summary>
        [Theory]
        [InlineData(true, "SWEDA")]
        [InlineData(false, "dp-1000")]
        [InlineData(false, "bematech")]
        [InlineData(true, "emulador")]
        [InlineData(false, "SAT Care")]
        public void SAT_AtendeOsComandosPeloFabricanteConfigurado(bool nativo, string modelo)
        {
            StoreContext.Open(nativo);
            ConfigurarModeloSAT(modelo);
            var cod = SAT.ConverterToUTF8(CodigoAtivacao);

            // EmissaoSAT.CheckAtividadeSAT: status with more than 16 fields.
            var status = Resposta(SAT.ConsultarStatusOperacional(101, cod));
            Assert.Equal(new[] { "101", "10000" }, status.Take(2));
            Assert.True(status.Length > 16);

            // EmissaoSAT.VenderSATNativo: the sale, then the session number query of its recovery path.
            var venda = "<CFe><infCFe versaoDadosEnt=\"0.08\"><ide><CNPJ>16716114000172</CNPJ><signAC>SGR-SAT SISTEMA DE GESTAO E RETAGUARDA DO SAT</signAC><numeroCaixa>001</numeroCaixa></ide>" +
                        "<emit><CNPJ>61099008000141</CNPJ><IE>111111111111</IE></emit><dest/><det nItem=\"1\"><prod><cProd>1</cProd><xProd>Camisa</xProd><qCom>1.0000</qCom><vUnCom>59.90</vUnCom><indRegra>A</indRegra></prod></det>" +
                        "<total/><pgto><MP><cMP>01</cMP><vMP>59.90</vMP></MP></pgto></infCFe></CFe>";
            var emitido = Resposta(SAT.EnviarDadosVenda(202, cod, venda));
            Assert.Equal(new[] { "202", "06000" }, emitido.Take(2));
            var chave = emitido[8].Replace("CFe", "");
            Assert.Equal(44, chave.Length);
            Assert.Equal(emitido, Resposta(SAT.ConsultarNumeroSessao(303, cod, 202)));

            // CancelNFCe: the cancellation of that CF-e.
            var cancelamento = "<CFeCanc><infCFe chCanc=\"CFe" + chave + "\"><ide><CNPJ>16716114000172</CNPJ><signAC>x</signAC><numeroCaixa>001</numeroCaixa></ide><emit /><dest /><total /></infCFe></CFeCanc>";
            var cancelado = Resposta(SAT.CancelarUltimaVenda(404, cod, "CFe" + chave, cancelamento));
            Assert.Equal(new[] { "404", "07000" }, cancelado.Take(2));
        }

        /// <summary>With no SAT model configured no vendor library is called.</summary>
        [Fact]
        public void SAT_SemModeloConfigurado_NaoChamaNenhumFabricante()
        {
            StoreContext.Open(false);
            ConfigurarModeloSAT("");
            Assert.Throws<InvalidOperationException>(() => SAT.ConsultarStatusOperacional(1, CodigoAtivacao));
        }

        /// <summary>
        /// The licence checks the services run before their work (L1/L2/L3 of the 009 controllers):
        /// the validator stand-in refuses, so every check throws and the automatic update fails.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void Security_LicencaRecusada_BarraOsServicos(bool nativo)
        {
            StoreContext.Open(nativo);
            Assert.Throws<LicenseException>(() => Security.CheckLicenca());
            Assert.Throws<LicenseException>(() => Security.CheckLicencaTrayService());
            Assert.Throws<LicenseException>(() => Security.CheckLicencaTrayServiceSAT());
            Assert.False(Security.AutomaticLicenseUpdate(true));
            Assert.False(Security.AutomaticLicenseUpdate(false));
        }

        /// <summary>
        /// ImpressaoTEF: the receipts of the terminals that AppSettings Terminal.Impressao names
        /// (Settings.Terminal.Impressao.GetInList builds the IN list) and of no other.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TEF_GetTEFByTerminais_SoOsTerminaisDeImpressao(bool nativo)
        {
            var context = StoreContext.Open(nativo);
            var manager = Interface.CreateManager(context);
            foreach (var terminal in new[] { "001", "002", "003" })
            {
                if (nativo)
                    manager.SqlExecute("insert into [CFilaTef] ([ID], [PROCESSADO], [IndicaImpresso], [Filial.CodigoLoja], [Terminal.Codigo], [CupomCliente], [InicioEm], [Parcelas], [Valor]) " +
                                       $"values (newid(), 1, 0, '{manager.Config.CodLoja}', '{terminal}', 'VIA CLIENTE', getdate(), 1, 10)");
                else
                {
                    manager.SqlExecute($"insert into LOJA_PEDIDO (PEDIDO, TERMINAL, SUSPENSO, CANCELADO, DIGITACAO_ENCERRADA) values ({terminal}, '{terminal}', 0, 0, 1)");
                    manager.SqlExecute("insert into TEF_QUEUE (ID, PEDIDO, TERMINAL, PROCESSADO, REIMPRIMIR, RESULTADO, CUPOM_CLIENTE, PARCELAS, VALOR, DATA) " +
                                       $"values (newid(), {terminal}, '{terminal}', 1, 1, 'Aprovado', 'VIA CLIENTE', 1, 10, getdate())");
                }
            }
            StoreContext.SetAppSetting("Terminal.Impressao", "001; 002");

            var cupons = jalriren.biz.TEF.GetTEFByTerminais(Settings.Terminal.Impressao.GetInList());

            Assert.Equal(new[] { "001", "002" }, cupons.Select(c => c.Terminal).OrderBy(t => t));
        }

        /// <summary>
        /// TEFCancel (SiTef) and Tef/GetTransacao: the card payment cancellations pending on a terminal
        /// (TEFCancel.GetTEFPendenteCancelSitef over ITEFCancel.GetTEFCancelPendenteSitef), none of another.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TEFCancel_PendentesDoTerminal(bool nativo)
        {
            var context = StoreContext.Open(nativo);
            var manager = Interface.CreateManager(context);
            var canceladas = new Dictionary<string, Guid>();
            foreach (var terminal in new[] { "001", "002" })
            {
                Guid tef = Guid.NewGuid(), cancel = Guid.NewGuid();
                canceladas[terminal] = cancel;
                if (nativo)
                {
                    Guid pedido = Guid.NewGuid(), loja = Guid.NewGuid(), caixa = Guid.NewGuid();
                    manager.SqlExecute($"insert into [Object] (ID, Code) values ('{pedido}', '{terminal}'), ('{loja}', 'LOJA1')");
                    manager.SqlExecute($"insert into RetailOrder (ID) values ('{pedido}')");
                    manager.SqlExecute($"insert into BusinessUnit (ID) values ('{loja}')");
                    manager.SqlExecute($"insert into CashRegister (ID, Code) values ('{caixa}', '{terminal}')");
                    manager.SqlExecute("insert into TEFQueue (ID, RetailOrderID, BusinessUnitID, CashRegisterID, TypeCode, Amount, NSUSITEF, StartOn, Processed) " +
                                       $"values ('{tef}', '{pedido}', '{loja}', '{caixa}', '3', 10, '123', getdate(), 1)");
                    manager.SqlExecute($"insert into TEFCancel (ID, RelatedTEFID, Processed, StartOn) values ('{cancel}', '{tef}', 0, getdate())");
                }
                else
                {
                    manager.SqlExecute($"insert into LOJA_TERMINAIS (TERMINAL, CODIGO_FILIAL) values ('{terminal}', '000001')");
                    manager.SqlExecute("insert into TEF_QUEUE (ID, PEDIDO, TERMINAL, CODIGO_FILIAL_ORIGEM, PROCESSADO, TIPO_PAGAMENTO, VALOR, NSU_SITEF, DATA) " +
                                       $"values ('{tef}', {terminal}, '{terminal}', '000001', 1, '3', 10, '123', getdate())");
                    manager.SqlExecute($"insert into TEF_CANCEL (ID, TEF_RELATED, TERMINAL, PROCESSADO, DATA) values ('{cancel}', '{tef}', '{terminal}', 0, getdate())");
                }
            }

            var pendentes = jalriren.biz.TEFCancel.GetTEFPendenteCancelSitef("001");

            Assert.Equal(new[] { canceladas["001"] }, pendentes.Select(p => p.ID));
        }

        private static jalriren.entities.NotaFiscal NotaNFCe(decimal desconto, params decimal[] precos)
        {
            var sp = new jalriren.entities.Estado { Sigla = "SP", CodigoIBGE = "35" };
            return new jalriren.entities.NotaFiscal
            {
                Numero = "1", NumeroModeloFiscal = "65", Serie = new jalriren.entities.SerieNF { Codigo = "1" },
                Emissao = DateTime.Now, IndicaConsumidor = true,
                NaturezaOperacao = new jalriren.entities.NaturezaOperacao { Nome = "VENDA" },
                Filial = new jalriren.entities.Filial
                {
                    Nome = "LOJA1", CNPJ = "61.099.008/0001-41", InscricaoEstadual = "111111111111",
                    Endereco = new jalriren.entities.Endereco
                    {
                        Linha1 = "RUA A", Linha2 = "10", Bairro = "CENTRO", CEP = "01001-000", Estado = sp,
                        Cidade = new jalriren.entities.Cidade { CodigoIBGE = "3550308", Nome = "SAO PAULO", Estado = sp }
                    }
                },
                Cliente = new jalriren.entities.Cliente { CPF = "" },
                Valor = precos.Sum() - desconto, Desconto = desconto,
                Itens = precos.Select((p, i) => new jalriren.entities.ItemNotaFiscal
                {
                    Item = (i + 1).ToString(), Codigo = "P" + i, Nome = "CAMISA", ClassificacaoFiscal = "61091000", CFOP = "5102",
                    Unidade = "UN", Quantidade = 1, PrecoUnitario = p, CST = "00",
                    Impostos = new List<jalriren.entities.ImpostoItemNotaFiscal>()
                }).ToList(),
                Pagamentos = new List<jalriren.entities.Pagamento>()
            };
        }

        /// <summary>
        /// EmissaoSAT (LayoutXmlNFCe=1): the NFC-e XML spreads the note's discount over the items; the
        /// last item takes the rounding, so the items' discounts add up to the note's.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void NotaFiscal_GerarXMLEnvioNFCeLayout4_RateiaODesconto(bool nativo)
        {
            StoreContext.Open(nativo);
            var xml = new System.Xml.XmlDocument();
            xml.LoadXml(jalriren.biz.NotaFiscal.GerarXMLEnvioNFCeLayout4(NotaNFCe(10m, 10m, 10m, 10m)));

            var descontos = xml.SelectNodes("//detItem/prod/vDesc").Cast<System.Xml.XmlNode>()
                .Select(n => decimal.Parse(n.InnerText, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.Equal(new[] { 3.33m, 3.33m, 3.34m }, descontos);
        }

        [Fact]
        public void NotaFiscal_GerarXMLEnvio_FilialSemCEP_Recusa()
        {
            StoreContext.Open(false);
            var nota = NotaNFCe(0m, 10m);
            nota.Filial.Endereco.CEP = "0100";
            var erro = Assert.Throws<ApplicationException>(() => jalriren.biz.NotaFiscal.GerarXMLEnvio(nota, true));
            Assert.Contains("CEP", erro.Message);
        }

        /// <summary>
        /// Tef/GetTransacao (web API for the POS card app): the card payments pending on the terminal
        /// it names (quoted, "'001'"), none of another terminal.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TEF_GetTEFPendente_SoDoTerminal(bool nativo)
        {
            var context = StoreContext.Open(nativo);
            var manager = Interface.CreateManager(context);
            var pagamentos = new Dictionary<string, Guid>();
            foreach (var terminal in new[] { "001", "002" })
            {
                var tef = pagamentos[terminal] = Guid.NewGuid();
                if (nativo)
                    manager.SqlExecute("insert into [CFilaTef] ([ID], [PROCESSADO], [Filial.CodigoLoja], [Terminal.Codigo], [InicioEm], [Parcelas], [Valor], [Tipo]) " +
                                       $"values ('{tef}', 0, '{manager.Config.CodLoja}', '{terminal}', getdate(), 1, 10, 3)");
                else
                {
                    manager.SqlExecute($"insert into LOJA_TERMINAIS (TERMINAL, CODIGO_FILIAL) values ('{terminal}', '000001')");
                    manager.SqlExecute("insert into TEF_QUEUE (ID, PEDIDO, TERMINAL, CODIGO_FILIAL_ORIGEM, PROCESSADO, TIPO_PAGAMENTO, PARCELAS, VALOR, DATA) " +
                                       $"values ('{tef}', {terminal}, '{terminal}', '000001', 0, 'C', 1, 10, getdate())");
                }
            }

            Assert.Equal(new[] { pagamentos["001"] }, jalriren.biz.TEF.GetTEFPendente("'001'").Select(t => t.ID));
        }

        /// <summary>
        /// EmissaoSAT.Vender: the NFC-e goes to InvoiCy (the stand-in stubs/InvoiCy); an authorised reply
        /// (SitCodigo 100) gives the access key of the note sent, the protocol and the QR code of the signed XML.
        /// </summary>
        [Fact]
        public void NFeMigrate_SendNFCe_LeAAutorizacao()
        {
            InvoiCyStandIn.Start();
            var xml = "<Envio><ModeloDocumento>NFCe</ModeloDocumento><Versao>3.10</Versao><ide><cUF>35</cUF><mod>65</mod><serie>1</serie><nNF>1</nNF>" +
                      "<dhEmi>2026-12-18T10:00:00</dhEmi><tpEmis>1</tpEmis><tpAmb>2</tpAmb></ide><emit><CNPJ_emit>11222333000181</CNPJ_emit></emit></Envio>";

            var retorno = NFeMigrate.SendNFCe(35, xml, "CHAVE-CLIENTE", "001", jalriren.entities.MigrateTipoAmbiente.Homologacao);
            var repetida = NFeMigrate.SendNFCe(35, xml, "CHAVE-CLIENTE", "001", jalriren.entities.MigrateTipoAmbiente.Homologacao);

            Assert.Equal("100", retorno.CodigoSituacao);
            Assert.Equal("3526121122233300018165001000000001100000001", retorno.ChaveAcesso.Substring(0, 43));
            Assert.Matches("^13526[0-9]{10}$", retorno.Protocolo);
            Assert.Equal("https://www.homologacao.nfce.fazenda.sp.gov.br/qrcode?p=" + retorno.ChaveAcesso, retorno.QRCode);
            Assert.Equal("204", repetida.CodigoSituacao);
        }

        /// <summary>SendXmlSat: a CF-e handed to InvoiCy counts as sent when the reply starts with "100".</summary>
        [Fact]
        public void NFeMigrate_SendXMLCFE_DevolveCodigoEDescricao()
        {
            var pasta = InvoiCyStandIn.Start();
            var retorno = NFeMigrate.SendXMLCFE("<CFe><infCFe Id=\"CFe1\"/></CFe>", "CHAVE-CLIENTE", "", jalriren.entities.MigrateTipoAmbiente.Homologacao, "61099008000141");

            Assert.Equal("100 - Documento recebido", retorno);
            Assert.True(System.IO.File.Exists(System.IO.Path.Combine(pasta, "CFe1.xml")));
        }
    }
}
