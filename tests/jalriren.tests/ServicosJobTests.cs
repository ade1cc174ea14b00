using System;
using System.IO;
using System.Linq;
using jalriren.biz;
using jalriren.data;
using jalriren.services.core.Controllers;
using Xunit;
using NFeDevolucao = jalriren.services.core.Controllers.NFeDevolucao;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the background services (009), each run as the services host runs it (Start, then Run) on a
    /// fresh store database with a queued item of its own; printers are the spooler stand-in stubs/Printer
    /// (a folder per printer name), InvoiCy the stand-in stubs/InvoiCy. The licence stand-ins refuse, so a
    /// test of work behind a licence check sets the state a passed check leaves (dateValidate).
    /// </summary>
    public class ServicosJobTests
    {
        const string Loja = "000001";

        static IManager AbrirLoja(params string[] sql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            StoreContext.SetAppSetting("Terminal.Impressao", "001");
            manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = 'PKT_LOJA_VENDA'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            foreach (var comando in sql)
                manager.SqlExecute(comando);
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>A printer name of this test alone, and the documents the spooler stand-in got for it.</summary>
        static string NovaImpressora(string nome) => nome + "-" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static string[] Impressos(string impressora)
        {
            var pasta = Path.Combine(Path.GetDirectoryName(typeof(RawPrinterHelper).Assembly.Location), "impressoras", impressora);
            return Directory.Exists(pasta) ? Directory.GetFiles(pasta, "*.prn").OrderBy(a => a).Select(File.ReadAllText).ToArray() : new string[0];
        }

        /// <summary>A refused licence stays refused on every cycle: the work behind it never runs.</summary>
        [Fact]
        public void LicencaRecusada_ContinuaRecusadaACadaCiclo()
        {
            AbrirLoja();
            MotorDesconto.dateValidate = null;
            MotorDesconto.Start();
            for (var ciclo = 0; ciclo < 2; ciclo++)
            {
                MotorDesconto.Run();
                Assert.Null(MotorDesconto.dateValidate);
            }

            NFeDevolucao.dateValidate = NFeDevolucao.dateReValidate = null;
            NFeDevolucaoProcessoEmissaoSAT.dateValidate = NFeDevolucaoProcessoEmissaoSAT.dateReValidate = null;
            NFeDevolucao.Start(false);
            NFeDevolucaoProcessoEmissaoSAT.Start();
            Assert.Null(NFeDevolucao.dateValidate);
            Assert.Null(NFeDevolucaoProcessoEmissaoSAT.dateValidate);
            Assert.False(NFeDevolucao.ValidateLicense());
            Assert.False(NFeDevolucaoProcessoEmissaoSAT.ValidateLicense());
        }

        /// <summary>ImpressaoEtiqueta: the labels queued for the terminal reach the label printer, marked printed.</summary>
        [Fact]
        public void ImpressaoEtiqueta_ImprimeAsEtiquetasDaFila()
        {
            var impressora = NovaImpressora("Etiquetas");
            var manager = AbrirLoja("insert into PrintTag (ID, CodigoBarra, CodigoProduto, Cor, CriadoEm, Grade, DescontoProduto, Preco, Quantidade, Dimensao, Tecido, NomeProduto, Terminal, StatusImpressao) " +
                                    "values (newid(), '7890000000017', 'P100', 'AZUL', getdate(), 'M', 0, 59.9, 2, 0, '', 'CAMISETA BASICA', '001', 0)");
            StoreContext.SetAppSetting("Impressora.Etiquetas", impressora);

            ImpressaoEtiqueta.Start();
            ImpressaoEtiqueta.Run();

            var etiqueta = Assert.Single(Impressos(impressora));
            Assert.Contains("REF: P100", etiqueta);
            Assert.Equal(2, etiqueta.Split(new[] { "^FD>:7890000000017" }, StringSplitOptions.None).Length - 1);
            Assert.Equal(1, manager.SqlQuery("select StatusImpressao from PrintTag").DataTable.Rows[0][0].ToInt32());
        }
    }
}
