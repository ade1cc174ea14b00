using System;
using System.IO;
using jalriren.biz;
using jalriren.data;
using Servico = jalriren.services.core.Controllers;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// The services of a return's note (NFeDevolucao, NFeDevolucaoProcessoEmissaoSAT), run as the services host runs
    /// them (Start, then Run) on a fresh store database with a queued return of their own: the return's note is made
    /// by the ERP database (GERAR_NFE_DEVOLUCAO, GERAR_NFE_SEFAZ) and sent to the InvoiCy stand-in. The licence
    /// stand-ins refuse, so the tests set the state a passed check leaves (dateValidate).
    /// </summary>
    public class ServicosDevolucaoJobTests
    {
        const string Loja = "000001";
        const string ChaveVenda = "35261212345678000199650010000001231000001230";

        /// <summary>A store with a sale's exchange waiting for its return note (LOJA_VENDA_TROCA, pendente_emissao_nf_dev 1).</summary>
        static IManager LojaComTroca(string serie)
        {
            InvoiCyStandIn.Start();
            var manager = Interface.CreateManager(StoreContext.Open(false));
            var pdf = Path.Combine(Path.GetTempPath(), "jalriren-tests", "pdf-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pdf);
            StoreContext.SetAppSetting("PDF_Folder", pdf);
            foreach (var sql in new[]
            {
                "delete from PARAMETROS where PARAMETRO in ('PKT_LOJA_VENDA', 'NFETrocaPorItem')",
                $"insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '{Loja}'), ('NFETrocaPorItem', '.T.'), ('SerieNFETroca', '{serie}'), ('NaturezaTrocaNFe', '1202')",
                $"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')",
                "insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')",
                "insert into CADASTRO_CLI_FOR (CLIFOR, COD_CLIFOR, NOME_CLIFOR, CGC_CPF, INATIVO, RAZAO_SOCIAL, RG_IE, ENDERECO, NUMERO, BAIRRO, CIDADE, UF, COD_MUNICIPIO_IBGE, CEP) " +
                "values ('000001', '000001', 'LOJA TESTE', '12345678000199', 0, 'LOJA TESTE LTDA', '111222333444', 'RUA A', '10', 'CENTRO', 'SAO PAULO', 'SP', '3550308', '01000000')",
                "insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFE', '55')",
                $"insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE) values ('{serie}', 'NFE')",
                "insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P100', 'CAMISETA BASICA', 'UN', '61091000')",
                "insert into CLIENTES_VAREJO (CODIGO_CLIENTE, CLIENTE_VAREJO, CPF_CGC) values ('C1', 'MARIA SILVA', '12345678909')",
                $"insert into LOJA_VENDA (CODIGO_FILIAL, TICKET, DATA_VENDA, TERMINAL, LANCAMENTO_CAIXA, CODIGO_CLIENTE) values ('{Loja}', 'T9', '2026-12-18', '001', '0000009', 'C1')",
                "insert into LOJA_VENDA_TROCA (CODIGO_FILIAL, TICKET, DATA_VENDA, Item, PRODUTO, COR_PRODUTO, QTDE, PRECO_LIQUIDO, pendente_emissao_nf_dev, CHAVE_NFE_REFERENCIADA) " +
                $"values ('{Loja}', 'T9', '2026-12-18', '0001', 'P100', '01', 1, 59.90, 1, '{ChaveVenda}')",
            })
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>The return's note once its service has sent it: authorised by InvoiCy, the return no longer waiting.</summary>
        static void NotaDaTrocaEnviada(IManager manager, string serie)
        {
            var troca = manager.SqlQuery("select NF_NUMERO_TROCA, SERIE_NF_TROCA, pendente_emissao_nf_dev, PDF_BASE64 from LOJA_VENDA_TROCA").DataTable.Rows[0];
            Assert.Equal(new object[] { "1", serie, false }, new[] { troca[0], troca[1], troca[2] });
            Assert.NotEqual("", troca[3].ToString());
            var nota = manager.SqlQuery($"select FIN_EMISSAO_NFE, VALOR_TOTAL, STATUS_NFE, PROTOCOLO_AUTORIZACAO_NFE from LOJA_NOTA_FISCAL where SERIE_NF = '{serie}' and NF_NUMERO = '1'").DataTable.Rows[0];
            Assert.Equal(new object[] { "4", 59.90m, "5" }, new[] { nota[0], nota[1], nota[2] });
            Assert.Matches(@"^135\d{12}$", nota[3].ToString());
            Assert.Equal(ChaveVenda, manager.SqlQueryUniq("select CHAVE_NFE_REF from LOJA_NOTA_FISCAL_REFERENCIADA_ITEM where NF_NUMERO = '1'"));
        }

        /// <summary>NFeDevolucao: the queued return gets its note (GERAR_NFE_DEVOLUCAO), sent to InvoiCy and kept with its key and PDF.</summary>
        [Fact]
        public void NFeDevolucao_EmiteANotaDaTrocaPendente()
        {
            var manager = LojaComTroca("2");
            Servico.NFeDevolucao.dateValidate = DateTime.Now.AddDays(1);
            Servico.NFeDevolucao.dateReValidate = null;

            Servico.NFeDevolucao.Start(false);
            Servico.NFeDevolucao.Run(false);

            NotaDaTrocaEnviada(manager, "2");
            Assert.Matches(@"^35\d{4}12345678000199550020000000011\d{9}$", manager.SqlQueryUniq("select CHAVE_NFE from LOJA_NOTA_FISCAL where SERIE_NF = '2'"));
        }

        /// <summary>NFeDevolucaoProcessoEmissaoSAT: the queued return whose note the ERP made is sent to InvoiCy and kept with its key and PDF.</summary>
        [Fact]
        public void NFeDevolucaoProcessoEmissaoSAT_EnviaANotaDaTrocaPendente()
        {
            var manager = LojaComTroca("3");
            Assert.True(NFeDevolucao.EmitirNota("T9", Loja, new DateTime(2026, 12, 18), "0001").Item2);   // the ERP makes the return's note
            Servico.NFeDevolucaoProcessoEmissaoSAT.dateValidate = DateTime.Now.AddDays(1);
            Servico.NFeDevolucaoProcessoEmissaoSAT.dateReValidate = null;

            Servico.NFeDevolucaoProcessoEmissaoSAT.Start();
            Servico.NFeDevolucaoProcessoEmissaoSAT.Run();

            NotaDaTrocaEnviada(manager, "3");
        }
    }
}
