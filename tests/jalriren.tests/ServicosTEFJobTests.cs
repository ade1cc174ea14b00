using System;
using System.IO;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using Servico = jalriren.services.core.Controllers;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The card payment services (009) run as the services host runs them (Start, then Run) on a fresh
    /// store database, over the device stand-ins stubs/SiTef (CliSiTef32I.dll) and stubs/PayGo
    /// (PGWebLib.dll), which keep the NSUs they approved in a file next to the library. TEF and TEFPayGo
    /// stand behind the licence check: the test sets the state a passed check leaves (dateValidate).
    /// </summary>
    public class ServicosTEFJobTests
    {
        const string Loja = "000001";

        static IManager AbrirLoja()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            StoreContext.SetAppSetting("Aplicacao.Nome", "jalriren.services.host");
            StoreContext.SetAppSetting("Terminal.Codigo", "001");
            StoreContext.SetAppSetting("SiTef.IPServidor", "127.0.0.1");
            StoreContext.SetAppSetting("SiTef.IDLoja", "00000001");
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            manager.SqlExecute($"insert into LOJA_TERMINAIS (CODIGO_FILIAL, TERMINAL) values ('{Loja}', '001')");
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>A card payment of order <paramref name="pedido"/> queued by the terminal 001 (biz.TEF queue).</summary>
        static string PagamentoNaFila(IManager manager, int pedido, string nsu = null)
        {
            var id = Guid.NewGuid().ToString();
            manager.SqlExecute($"insert into LOJA_PEDIDO (PEDIDO, CODIGO_FILIAL_ORIGEM, TERMINAL, DATA, CANCELADO, DIGITACAO_ENCERRADA) values ({pedido}, '{Loja}', '001', getdate(), 0, 1)");
            manager.SqlExecute("insert into TEF_QUEUE (ID, CODIGO_FILIAL_ORIGEM, PEDIDO, TIPO_PAGAMENTO, PARCELAS, VALOR, CUPOMFISCAL, TERMINAL, DATA, PROCESSADO, NSU_AUTORIZADOR) " +
                               $"values ('{id}', '{Loja}', {pedido}, 'C', 1, 123.45, '{pedido}', '001', getdate(), {(nsu == null ? "0" : "1")}, {(nsu == null ? "null" : "'" + nsu + "'")})");
            return id;
        }

        /// <summary>The cancellation of the card payment <paramref name="tef"/> queued by the terminal (biz.TEFCancel queue).</summary>
        static string CancelamentoNaFila(string tef)
        {
            var id = Guid.NewGuid().ToString();
            Interface.CreateTEFCancel().InsertTEFCancel(id, tef);
            return id;
        }

        static string ImpressoraDoTerminal()
        {
            var impressora = "TEF-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Interface.CreateManager().SqlExecute("insert into Loja_Terminais_Impressoras (APLICACAO, CODIGO_FILIAL, CODIGO_IMPRESSORA, Impressora, TERMINAL) " +
                                                 $"values ('jalriren.services.host', '{Loja}', '1', '{impressora}', '001')");
            return impressora;
        }

        static string[] Impressos(string impressora)
        {
            var pasta = Path.Combine(Path.GetDirectoryName(typeof(Servico.RawPrinterHelper).Assembly.Location), "impressoras", impressora);
            return Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.prn").Select(File.ReadAllText).ToArray() : new string[0];
        }

        /// <summary>The last line the stand-in kept in its NSU file ("NSU V value" or "NSU C original").</summary>
        static string[] UltimaTransacao(string arquivo) =>
            File.ReadAllLines(Path.Combine(Path.GetDirectoryName(typeof(Servico.TEF).Assembly.Location), arquivo)).Last().Split(' ');

        static string Coluna(string tabela, string coluna, string id) =>
            Interface.CreateManager().SqlQueryUniq($"select {coluna} from {tabela} where ID = '{id}'")?.Trim();

        /// <summary>TEF then TEFCancel (SiTef): the payment is approved with the stand-in's NSU and authorisation and recorded
        /// on the order; its cancellation is approved, recorded cancelled and its receipts reach the printer.</summary>
        [Fact]
        public void TEF_PagaEoTEFCancelCancela()
        {
            var manager = AbrirLoja();
            var tef = PagamentoNaFila(manager, 501);
            Servico.TEF.dateValidate = DateTime.Now.AddDays(1);
            Servico.TEF.Start();
            Servico.TEF.Run();

            var venda = UltimaTransacao("sitef-nsus.txt");
            Assert.Equal(new[] { "V", 123.45m.ToString("N2") }, venda.Skip(1));
            Assert.Equal("1", Coluna("TEF_QUEUE", "PROCESSADO", tef));
            Assert.Equal(venda[0], Coluna("TEF_QUEUE", "NSU_AUTORIZADOR", tef));
            var autorizacao = Coluna("TEF_QUEUE", "COD_AUTORIZACAO", tef);
            Assert.False(string.IsNullOrEmpty(autorizacao));
            Assert.Equal(autorizacao, manager.SqlQueryUniq("select NUMERO_APROVACAO_CARTAO from LOJA_PEDIDO_PGTO where PEDIDO = 501")?.Trim());

            var impressora = ImpressoraDoTerminal();
            var cancelamento = CancelamentoNaFila(tef);
            Servico.TEFCancel.Start();
            Servico.TEFCancel.Run();

            Assert.Equal(new[] { "C", venda[0] }, UltimaTransacao("sitef-nsus.txt").Skip(1));
            Assert.Equal("1", Coluna("TEF_CANCEL", "PROCESSADO", cancelamento));
            Assert.Equal(UltimaTransacao("sitef-nsus.txt")[0], Coluna("TEF_CANCEL", "NSU_CANCEL", cancelamento));
            Assert.Contains(Impressos(impressora), r => r.Contains("CANCELAMENTO") && r.Contains("NSU ORIGINAL: " + venda[0]));
        }

        /// <summary>TEFPayGo then TEFPayGoCancel (PayGo Web): the same through the PayGo library.</summary>
        [Fact]
        public void TEFPayGo_PagaEoTEFPayGoCancelCancela()
        {
            var manager = AbrirLoja();
            var tef = PagamentoNaFila(manager, 502);
            Servico.TEFPayGo.dateValidate = DateTime.Now.AddDays(1);
            Servico.TEFPayGo.Start();
            Servico.TEFPayGo.Run();

            var venda = UltimaTransacao("paygo-nsus.txt");
            Assert.Equal(new[] { "V", "12345" }, venda.Skip(1));
            Assert.Equal("1", Coluna("TEF_QUEUE", "PROCESSADO", tef));
            Assert.Equal(venda[0], Coluna("TEF_QUEUE", "NSU_AUTORIZADOR", tef));
            var autorizacao = Coluna("TEF_QUEUE", "COD_AUTORIZACAO", tef);
            Assert.False(string.IsNullOrEmpty(autorizacao));
            Assert.Equal(autorizacao, manager.SqlQueryUniq("select NUMERO_APROVACAO_CARTAO from LOJA_PEDIDO_PGTO where PEDIDO = 502")?.Trim());

            var impressora = ImpressoraDoTerminal();
            var cancelamento = CancelamentoNaFila(tef);
            Servico.TEFPayGoCancel.Start();
            Servico.TEFPayGoCancel.Run();

            Assert.Equal(new[] { "C", venda[0] }, UltimaTransacao("paygo-nsus.txt").Skip(1));
            Assert.Equal("1", Coluna("TEF_CANCEL", "PROCESSADO", cancelamento));
            Assert.Contains(Impressos(impressora), r => r.Contains("CANCELAMENTO") && r.Contains("NSU ORIGINAL: " + venda[0]));
        }

        /// <summary>A cancellation of an NSU the terminal never approved is refused: recorded in error, nothing printed.</summary>
        [Fact]
        public void Cancelamento_DeNSUDesconhecido_ERecusado()
        {
            var manager = AbrirLoja();
            var impressora = ImpressoraDoTerminal();
            var sitef = CancelamentoNaFila(PagamentoNaFila(manager, 503, "999999999"));
            Servico.TEFCancel.Start();
            Servico.TEFCancel.Run();
            Assert.Equal("-1", Coluna("TEF_CANCEL", "PROCESSADO", sitef));

            var paygo = CancelamentoNaFila(PagamentoNaFila(manager, 504, "999999998"));
            Servico.TEFPayGoCancel.Start();
            Servico.TEFPayGoCancel.Run();
            Assert.Equal("-1", Coluna("TEF_CANCEL", "PROCESSADO", paygo));
            Assert.Equal("TRANSACAO NAO ENCONTRADA", Coluna("TEF_CANCEL", "RESULTADO", paygo));
            Assert.Empty(Impressos(impressora));
        }
    }
}
