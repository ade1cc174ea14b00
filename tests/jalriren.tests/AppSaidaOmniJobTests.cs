/*
 * Exercises the Saida and OMNI controllers against a store database opened with StoreContext.Open,
 * and reads their JSON results. Each test seeds rows with raw SQL through the manager, calls the
 * controller actions directly, then checks the payload or counts rows. The Saida tests open the
 * native layout (true). The OMNI test opens the other layout (false) and seeds parameters, store
 * and branch rows before RecreateConfig. Only then does it save a client whose code the address
 * actions use.
 */
using System;
using System.Collections;
using System.Linq;
using System.Web.Mvc;
using jalriren.app.Controllers;
using jalriren.app.Helper;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.data;
using Xunit;

namespace jalriren.tests
{
    /// <summary>
    /// Web app jobs of the Saida (outgoing movements: list and save) and OMNI (the client's delivery
    /// addresses) screens, called through the controller actions.
    /// </summary>
    public class AppSaidaOmniJobTests
    {
        /// <summary>
        /// Casts the result to JsonResult and reads one public property of its Data by reflection.
        /// A non-JSON result throws InvalidCastException, and an unknown name makes GetProperty
        /// return null, so GetValue throws.
        /// </summary>
        static object Prop(ActionResult result, string name)
        {
            var data = ((JsonResult)result).Data;
            return data.GetType().GetProperty(name).GetValue(data);
        }

        // ---- Saida: list / count (nativedata: libvloja has no Saida data layer) ----

        [Fact]
        public void Saida_ListsOnePageOfTheStoresMovementsWithTheTotal()
        {
            var manager = Interface.CreateManager(StoreContext.Open(true));
            var loja = manager.Config.CodLoja;
            // The movement IDs are shared by the Object rows (code, name, ModifiedOn) and the
            // SaleInvoice rows. Three movements belong to the store whose Code is the configured
            // CodLoja and one to the other store, so every count below is 3.
            Guid lojaID = Guid.NewGuid(), outra = Guid.NewGuid(), s1 = Guid.NewGuid(), s2 = Guid.NewGuid(), s3 = Guid.NewGuid(), s4 = Guid.NewGuid();
            manager.SqlExecute($@"insert into [Object] (ID, Code, Name, ModifiedOn) values ('{lojaID}', '{loja}', 'LOJA', null), ('{outra}', 'OUTRA', 'OUTRA', null),
                    ('{s1}', '1', 'Saida 1', '2026-12-01'), ('{s2}', '2', 'Saida 2', '2026-12-02'), ('{s3}', '3', 'Saida 3', '2026-12-03'), ('{s4}', '4', 'Saida 4', '2026-12-04');
                insert into SaleInvoice (ID, BusinessUnitOriginID, IndicaDevolucao, [Date], StatusMovimentacao, TotalQtty, Total)
                values ('{s1}', '{lojaID}', 0, '2026-12-01', 0, 1, 10),
                       ('{s2}', '{lojaID}', 0, '2026-12-02', 0, 2, 20),
                       ('{s3}', '{lojaID}', 0, '2026-12-03', 0, 3, 30),
                       ('{s4}', '{outra}', 0, '2026-12-04', 0, 4, 40)");
            var controller = new SaidaController();

            // Second page of two, newest first: only the oldest movement of this store is left.
            var pagina = controller.GetAll(null, null, null, null, null, null, null, null, null, 2, 2);
            // The last two GetAll arguments are both 2. Sorted newest first, this store's
            // movements are 3 and 2 on the first page and 1 on the second. iFilteredRecords counts
            // all matching rows, not just the page.
            Assert.Equal(3, (int)Prop(pagina, "iFilteredRecords"));
            // Cast throws if the items are not entities.Saida, so this also checks the element
            // type.
            var itens = ((IEnumerable)Prop(pagina, "itens")).Cast<entities.Saida>().ToList();
            Assert.Equal("1", Assert.Single(itens).Codigo);

            // With every filter null, Count gives the same total as GetAll and leaves out the
            // other store's movement.
            Assert.Equal(3, (int)Prop(controller.Count(null, null, null, null, null, null, null, null), "iFilteredRecords"));
        }

        // ---- Saida: save refuses a linked card pre-authorisation (no acquirer in this system) ----

        [Fact]
        public void Saida_SaveWithALinkedPreAuthorisationIsRefusedAndNothingIsSaved()
        {
            var manager = Interface.CreateManager(StoreContext.Open(true));
            var controller = new SaidaController();

            // A SaidaBe with LINKED_TOKEN_DEV set and an empty item list is enough to make Save
            // throw BusinessException.
            var saida = new SaidaBe { LINKED_TOKEN_DEV = "TOKEN-DEV", Itens = new System.Collections.Generic.List<entities.ItemSaida>() };
            Assert.Throws<BusinessException>(() => controller.Save(saida));
            // A zero CSaida count shows the refusal comes before any movement row is written.
            Assert.Equal(0, Convert.ToInt32(manager.SqlQueryUniq("select count(0) from CSaida")));
        }

        // ---- OMNI: the client's delivery addresses (libvloja) ----

        [Fact]
        public void OMNI_SavesADeliveryAddressOfTheClientAndListsIt()
        {
            var manager = Interface.CreateManager(StoreContext.Open(false));
            // Deleting the three parameters first keeps the inserts from adding a second row for a
            // name already present.
            manager.SqlExecute("delete from PARAMETROS where PARAMETRO in ('PKT_LOJA_VENDA', 'PKT_LOJA_VENDEDOR', 'PKT_TIPO_COD_CLIENTE'); insert into PARAMETROS (PARAMETRO, VALOR_ATUAL) values ('PKT_LOJA_VENDA', '000001'), ('PKT_LOJA_VENDEDOR', 'V1'), ('PKT_TIPO_COD_CLIENTE', 'S')");
            manager.SqlExecute("insert into LOJAS_VAREJO (CODIGO_FILIAL, FILIAL) values ('000001', 'LOJA TESTE')");
            manager.SqlExecute("insert into FILIAIS (FILIAL, COD_FILIAL, MATRIZ, CGC_CPF) values ('LOJA TESTE', '000001', 'LOJA TESTE', '12345678000199')");
            // Runs after the parameter, store and branch rows exist and before biz.Cliente.Save.
            manager.RecreateConfig();
            // The saved client's Codigo links the delivery address below through CodigoContato.
            var maria = biz.Cliente.Save(new entities.Cliente
            {
                NomeCompleto = "Maria da Silva", Nome = "Maria", CPF = "529.982.247-25", PessoaFisica = true, Email = "maria@example.com",
                Telefone = new entities.Telefone { DDD = "11", Numero = "33334444", Tipo = entities.TipoTelefone.Residencial },
                Endereco = new entities.Endereco { Linha1 = "RUA A", Linha2 = "10", Bairro = "CENTRO", CEP = "01000000", Cidade = new entities.Cidade { Nome = "São Paulo" }, Estado = new entities.Estado { Sigla = "sp" } },
            });
            var controller = new OMNIController();

            var salvo = (JsonResponse)((JsonResult)controller.SaveEnderecoCliente(new entities.ContatoEndereco
            {
                CodigoContato = maria.Codigo, Descricao = "ENTREGA", Logradouro = "RUA B", Numero = "20", Bairro = "CENTRO",
                Cidade = "SAO PAULO", UF = "SP", CEP = "02000000", Pais = "BR",
            })).Data;
            // On failure, the joined Messages become the assertion text, so the reason for a
            // refused save shows up.
            Assert.True(salvo.Success, string.Join(";", salvo.Messages.Select(m => m.ToString())));

            var lista = (JsonResponse)((JsonResult)controller.GetEnderecosCliente(new entities.Cliente { Codigo = maria.Codigo })).Data;
            Assert.True(lista.Success);
            // The response Itens holds one element, which is itself the client's address list.
            var enderecos = (System.Collections.Generic.List<entities.ContatoEndereco>)Assert.Single(lista.Itens);
            // Other addresses may be in the list; exactly one must carry the description ENTREGA.
            var endereco = Assert.Single(enderecos, e => e.Descricao == "ENTREGA");
            Assert.Equal("RUA B", endereco.Logradouro);
            Assert.Equal("02000000", endereco.CEP);
        }
    }
}
