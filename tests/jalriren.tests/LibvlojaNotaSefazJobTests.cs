/*
 * Tests that notes built by the ERP database's procedures reach SEFAZ and carry the right content,
 * plus two of its functions, fx_cambio and fn_InvoiceTaxExpt. Each test opens a fresh store
 * through OpenStore, which writes the parameters, store, company, series, products and ICMS rate
 * that the procedures read, runs any extra SQL and then calls RecreateConfig. The sending tests
 * start the receiver first and make goods-out note 42 with NotaDeSaida. They then call
 * NotaFiscal.ConsultarEnviarSefazVenda, and Enviado reads back from the receiver's folder the XML
 * it was given, so the asserts can search it for fragments of the sent NF-e.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Jobs of the libvloja layer that send a note to SEFAZ through the ERP database's own procedures (the bodies shipped in
    /// its schema): GERAR_NFE_SEFAZ and REENVIAR_NOTA make the NF-e that goes to InvoiCy (the stand-in stubs/InvoiCy);
    /// and the rate of the currency that a payment keeps (fx_cambio).
    /// </summary>
    public class LibvlojaNotaSefazJobTests
    {
        const string Loja = "000001";
        const string Cnpj = "12345678000199";

        /// <summary>
        /// Builds the store every test here needs; extraSql runs after the fixed rows and before
        /// RecreateConfig, so a test's own rows can refer to the store, products and tax type
        /// written here.
        /// </summary>
        static IManager OpenStore(params string[] extraSql)
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Each pair is a parameter name and its value; deleting first leaves exactly one row
            // per parameter even when the row already exists.
            foreach (var p in new[] { new[] { "PKT_LOJA_VENDA", Loja }, new[] { "TerminalUnico", ".T." }, new[] { "TerminalCorrente", "001" } })
                manager.SqlExecute($"delete from PARAMETROS where PARAMETRO = '{p[0]}'; insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('{p[0]}', '{p[1]}')");
            manager.SqlExecute($"insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('{Loja}', 'LOJA TESTE')");
            manager.SqlExecute($"insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF, CLIFOR) values ('LOJA TESTE', '{Loja}', 'LOJA TESTE', '{Cnpj}', '{Loja}')");
            // The company name holds an ampersand so that its escaping to &amp; can be checked in
            // the sent XML.
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, RAZAO_SOCIAL, CGC_CPF, RG_IE, ENDERECO, Numero, BAIRRO, CIDADE, UF, CEP, COD_MUNICIPIO_IBGE, INATIVO) " +
                               $"values ('{Loja}', 'LOJA TESTE', 'LOJA TESTE & CIA LTDA', '12.345.678/0001-99', '111.222.333', 'RUA DAS FLORES', '10', 'CENTRO', 'SÃO PAULO', 'SP', '01001-000', '3550308', 0)");
            // Client 000002 is the destination of the goods-out note; its CNPJ is what the sent
            // note must show as CNPJ_dest.
            manager.SqlExecute("insert into CADASTRO_CLI_FOR (CLIFOR, NOME_CLIFOR, CGC_CPF, INATIVO) values ('000002', 'LOJA DOIS', '98765432000110', 0)");
            // Series 1 is of species NFE, model 55, which shows up as <mod>55</mod> and inside the
            // access key.
            manager.SqlExecute("insert into CTB_ESPECIE_SERIE (ESPECIE_SERIE, NUMERO_MODELO_FISCAL) values ('NFE', '55')");
            manager.SqlExecute("insert into SERIES_NF (SERIE_NF, ESPECIE_SERIE) values ('1', 'NFE')");
            manager.SqlExecute("insert into PRODUTOS (PRODUTO, DESC_PRODUTO, UNIDADE, CLASSIF_FISCAL) values ('P1', 'CAMISA', 'UN', '61091000'), ('P2', 'CALÇA', 'UN', '62034200')");
            // An 18 percent ICMS rate: a base of 10 gives 1.80 in the sent note.
            manager.SqlExecute("insert into CTB_LX_IMPOSTO_TIPO (ID_IMPOSTO, IMPOSTO, nome_tecnico, ALIQUOTA) values (1, 'ICMS', 'ICMS', 18)");
            foreach (var sql in extraSql)
                manager.SqlExecute(sql);
            manager.RecreateConfig();
            return manager;
        }

        /// <summary>The goods-out note (LX_GERAR_NFE_SAIDA) of movement R1 to store 000002: 42 of series 1.</summary>
        static void NotaDeSaida()
        {
            // Movement R1 holds 2 × 59.90 = 119.80 of P1 and 99.90 of P2, 219.70 in all; note 41
            // of series 1 already exists, so the note made here must be number 42.
            Interface.CreateManager().SqlExecute(
                "insert into LOJA_SAIDAS (ROMANEIO_PRODUTO, FILIAL, FILIAL_DESTINO, EMISSAO, QTDE_TOTAL, VALOR_TOTAL, SAIDA_ENCERRADA, SAIDA_CANCELADA) values ('R1', 'LOJA TESTE', 'LOJA DOIS', '2026-12-18', 3, 219.70, 1, 0);" +
                "insert into LOJA_SAIDAS_PRODUTO (ROMANEIO_PRODUTO, FILIAL, PRODUTO, COR_PRODUTO, QTDE_SAIDA, PRECO1, VALOR) values ('R1', 'LOJA TESTE', 'P1', '01', 2, 59.90, 119.80), ('R1', 'LOJA TESTE', 'P2', '02', 1, 99.90, 99.90);" +
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, STATUS_NFE) values ('{Loja}', '41', '1', 5)");
            Assert.Equal("42", Saida.GerarNotaSaida("LOJA TESTE", "R1", "1", "5152", DateTime.Today, "2", "", new entities.Transportadora { Codigo = "T1" }, 1.5m, "1", 0m).NotaFiscal.Numero);
        }

        /// <summary>What InvoiCy received and authorised for the note of that access key: its Envio, inside the signed XML.</summary>
        static string Enviado(string pasta, string chave)
        {
            // Loads the file named by the access key from the folder, decodes the root element's
            // text from Base64 and reads the bytes as UTF-8.
            var nota = new System.Xml.XmlDocument();
            nota.Load(Path.Combine(pasta, chave + ".xml"));
            return Encoding.UTF8.GetString(Convert.FromBase64String(nota.DocumentElement.InnerText));
        }

        [Fact]
        public void NotaComplementar_IsSentToSefaz_WithTheNFeThatGERAR_NFE_SEFAZMakes_ReferringToItsOrigin()
        {
            // Started before any note is sent; the folder it returns is where Enviado later finds
            // what was received.
            var pasta = InvoiCyStandIn.Start();
            var manager = OpenStore();
            NotaDeSaida();
            // This key is set on note 42 so that the complementary note has to carry it in NFRef.
            const string origem = "35261212345678000199550010000000421000000421";
            manager.SqlExecute($"update LOJA_NOTA_FISCAL set STATUS_NFE = '5', CHAVE_NFE = '{origem}' where NF_NUMERO = '42'");
            // ICMS of item 0001 of note 42: 18 percent of 119.80 is 21.56; the complementary note
            // starts from this tax and then changes it.
            manager.SqlExecute($"insert into LOJA_NOTA_FISCAL_IMPOSTO (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, SUB_ITEM_TAMANHO, ID_IMPOSTO, TAXA_IMPOSTO, BASE_IMPOSTO, VALOR_IMPOSTO) values ('{Loja}', '42', '1', '0001', 0, 1, 18, 119.80, 21.56)");
            var complementar = NotaFiscalComplementar.Create(NotaFiscal.Get("42", "1"));
            var imposto = complementar.Itens.Single(i => i.Codigo == "P1").Impostos.Single();
            // Only the base changes and the rate stays 18, so the complementary ICMS is 10 × 18% =
            // 1.80.
            imposto.BaseCalculo = 10m;
            NotaFiscalComplementar.SaveImposto(imposto, complementar.Itens.Single(i => i.Codigo == "P1").Id);
            // The complementary note takes the next number of series 1, which is 43.
            var nota = NotaFiscalComplementar.GenerateNFe(complementar);

            NotaFiscal.ConsultarEnviarSefazVenda(nota.Numero, "1", Loja);

            // Note 43 is read again after the send to get the status and key it ended with.
            var enviada = NotaFiscal.Get("43", "1");
            Assert.Equal("5", enviada.NFE.Status);
            // The key must start with 35, the current year and month, the store's CNPJ, model 55,
            // series 001 and number 000000043.
            Assert.StartsWith($"35{DateTime.Now:yyMM}{Cnpj}55001000000043", enviada.NFE.Chave);
            var envio = Enviado(pasta, enviada.NFE.Chave);
            // finNFe 2 marks the note as complementary, and its only reference is the origin key.
            Assert.Contains("<finNFe>2</finNFe><NFRef><NFRefItem><refNFe>" + origem + "</refNFe></NFRefItem></NFRef>", envio);
            Assert.Contains("<xNome>LOJA TESTE &amp; CIA LTDA</xNome>", envio);
            Assert.Contains("<CNPJ_dest>98765432000110</CNPJ_dest>", envio);
            // A base of 10.00 at 18.0000 percent gives 1.80.
            Assert.Contains("<vBC>10.00</vBC><pICMS>18.0000</pICMS><vICMS_icms>1.80</vICMS_icms>", envio);
        }

        [Fact]
        public void NotaRejeitada_IsSentAgain_WithTheNFeThatREENVIAR_NOTAMakes()
        {
            var pasta = InvoiCyStandIn.Start();
            var manager = OpenStore();
            NotaDeSaida();
            // Status 4, which the test's name treats as rejected, makes ConsultarEnviarSefazVenda
            // send note 42 again instead of making a new note.
            manager.SqlExecute("update LOJA_NOTA_FISCAL set STATUS_NFE = '4' where NF_NUMERO = '42'");

            NotaFiscal.ConsultarEnviarSefazVenda("42", "1", Loja);

            // Read again to get the status and key that the resend left on note 42.
            var nota = NotaFiscal.Get("42", "1");
            Assert.Equal("5", nota.NFE.Status);
            var envio = Enviado(pasta, nota.NFE.Chave);
            Assert.Contains("<ide><cUF>35</cUF><natOp>", envio);
            Assert.Contains("<mod>55</mod><serie>1</serie><nNF>42</nNF>", envio);
            Assert.Contains("<cProd>P1</cProd>", envio);
            // 2 × 59.90 = 119.80 for P1.
            Assert.Contains("<qCOM>2.0000</qCOM><vUnCom>59.90</vUnCom><vProd>119.80</vProd>", envio);
            // Both items together: 119.80 + 99.90 = 219.70.
            Assert.Contains("<vProd_ttlnfe>219.70</vProd_ttlnfe>", envio);
            Assert.Contains("<vNF>219.70</vNF>", envio);
        }

        /// <summary>fx_cambio as a payment asks for it (Pagamento.InsertParcela): the value in reais of 100 units, from the
        /// currency's last quote up to the day; the real is 100.</summary>
        [Fact]
        public void Cambio_IsTheLastQuoteUpToTheDay_PerHundredUnits()
        {
            // Three US$ quotes: one well before the day asked, one just before it and one after
            // it.
            var manager = OpenStore("insert into MOEDAS_COTACAO (MOEDA, DATA, COTACAO) values ('US$', '2026-12-01', 5.1), ('US$', '2026-12-17', 5.4), ('US$', '2026-12-19', 5.6)");
            // Passes the day as yyyyMMdd and reads the result with the invariant culture, so the
            // decimal point does not depend on the machine's locale.
            Func<string, decimal> cambio = moeda => Convert.ToDecimal(manager.SqlQueryUniq($"Select dbo.fx_cambio( 1, '{moeda}', '20261218', null)"), System.Globalization.CultureInfo.InvariantCulture);

            // The latest quote up to the day is 5.4, so 100 units give 540; the later 5.6 is not
            // used.
            Assert.Equal(540m, cambio("US$"));
            // R$ has no quote rows and still gives 100.
            Assert.Equal(100m, cambio("R$"));
        }

        /// <summary>fn_InvoiceTaxExpt as Consumivel.GetExcecaoImposto calls it (its last argument DEFAULT): the exception the
        /// store gave the product on its notes of that nature of operation; none for a product without one.</summary>
        [Fact]
        public void ExcecaoImposto_OfAnItem_IsTheOneTheStoreGaveTheProductUnderThatNature()
        {
            // Note 40, of nature 5102 and not cancelled, gives P1 exception 7 and P2 none.
            OpenStore("insert into CTB_EXCECAO_IMPOSTO (ID_EXCECAO_IMPOSTO, DESC_EXCECAO) values (7, 'ISENTO')",
                "insert into LOJAS_NATUREZA_OPERACAO (NATUREZA_OPERACAO_CODIGO, CTB_TIPO_OPERACAO, natureza_saida) values ('5102', '100', 'VENDA')",
                $"insert into LOJA_NOTA_FISCAL (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, NATUREZA_OPERACAO_CODIGO, EMISSAO, NOTA_CANCELADA) values ('{Loja}', '40', '1', '5102', '2026-12-10', 0)",
                $"insert into LOJA_NOTA_FISCAL_ITEM (CODIGO_FILIAL, NF_NUMERO, SERIE_NF, ITEM_IMPRESSAO, CODIGO_ITEM, ID_EXCECAO_IMPOSTO) values ('{Loja}', '40', '1', '0001', 'P1', 7), ('{Loja}', '40', '1', '0002', 'P2', null)");
            var consumivel = new jalriren.libvloja.Consumivel();

            // Same nature and store as note 40, so P1 gets exception 7.
            Assert.Equal(7, consumivel.GetExcecaoImposto("100", "C1", "1", "LOJA TESTE", "20261218", "0", "5102", "P1", "MARIA", "VENDA", Loja));
            // P2's item on that note has a null exception, so nothing is returned.
            Assert.Null(consumivel.GetExcecaoImposto("100", "C1", "1", "LOJA TESTE", "20261218", "0", "5102", "P2", "MARIA", "VENDA", Loja));
        }
    }
}
