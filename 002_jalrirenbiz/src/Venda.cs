/*
 * Wraps the sale data layer with sale lookup, listing, counting, payment and cancellation calls,
 * and applies the store configuration and the logged user's role to the filters first. Each call
 * gets a fresh data object from Interface.CreateVenda or CreatePagamento and keeps no state
 * between calls. Before querying, most list methods pass the terminal through
 * CheckParamentroTerminal and the date range through CheckParamentroVendasDiaInicio and
 * CheckParamentroVendasDiaFim. Those helpers can replace the caller's values, so a filter sent in
 * may not be the one used. Cancelling by invoice also reaches the loyalty pincode and promotion
 * engine services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using bo=jalriren.data;

namespace jalriren.biz
{
    public static class Venda
    {
        /// <summary>
        /// Loads one sale with its items and payments, or returns null when no sale matches. Items
        /// and payments are read with the Emissao stored on the loaded sale, not with the emissao
        /// argument. Exchange items are appended after the regular items only when the installation
        /// is not native.
        /// </summary>
        public static entities.Venda Get(string ticket, DateTime emissao)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            var entity = dal.Get(ticket, emissao);
            if (entity != null)
            {
                entity.Itens = Venda.GetItens(ticket, entity.Emissao);
                if (!Config.IsNativo)
                    entity.Itens.AddRange(Venda.GetItensTroca(entity.Ticket.ToString(), entity.Emissao));
                entity.Pagamentos = Venda.GetPagamentos(ticket, entity.Emissao);
            }
            return entity;
        }

        /// <summary>
        /// Finds a sale by order number and loads its items and payments through the sale's own
        /// ticket and emission. Unlike the ticket lookup, it never appends exchange items.
        /// </summary>
        public static entities.Venda Get(string pedido)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            var entity = dal.Get(pedido);
            if (entity != null)
            {
                entity.Itens = Venda.GetItens(entity.Ticket, entity.Emissao);
                entity.Pagamentos = Venda.GetPagamentos(entity.Ticket, entity.Emissao);
            }
            return entity;
        }
        public static entities.Venda GetByChaveNFE(string chaveNFE)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            return dal.GetByChaveNF(chaveNFE);
        }
        public static string GetNumeroPedidoOrigemByChaveNFE(string chave)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            return dal.GetNumeroPedidoOrigemByChaveNFE(chave);
        }

        /// <summary>
        /// Passes every filter to the data layer unchanged: the status is already an int, and no
        /// terminal, date or vendor adjustment is applied.
        /// </summary>
        public static List<entities.Venda> GetAllRelatorioCaixa(string chaves, string cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodo, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            return dal.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodo, codigoVendedor);
        }   

        /// <summary>
        /// Returns the unpaged sale list. The terminal can be forced by configuration, the start
        /// can become today, and the end can become null or 23:59:59 of its own day.
        /// </summary>
        public static List<entities.Venda> GetAll(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            var listaVenda = new List<jalriren.entities.Venda>();
            listaVenda = dal.GetByVendor(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            return listaVenda;
        }
        /// <summary>
        /// Same filtering as the unpaged GetAll, but the data call also brings sales that have
        /// exchanges.
        /// </summary>
        public static List<entities.Venda> GetAllComTrocas(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            var listaVenda = new List<jalriren.entities.Venda>();
            listaVenda = dal.GetByVendorComTrocas(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            return listaVenda;
        }

        /// <summary>
        /// Only the terminal is adjusted here, so the emission range reaches the data layer exactly
        /// as given.
        /// </summary>
        public static List<entities.Venda> GetAllVendedores(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            return dal.GetAllVendedores(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
        }

        /// <summary>
        /// Paged version of GetAll; skip and take are passed straight to the data layer along with
        /// the sort expression.
        /// </summary>
        public static List<entities.Venda> GetAll(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor, string sortexpression, int skip, int take)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            var listaVenda = dal.GetAll(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor, sortexpression, skip, take);
            if (listaVenda.Count > 0)
                listaVenda.ForEach(obj =>
                {
                    // Moves each returned emission to the last second of its day, so a sale stored
                    // at 00:00:00 is shown as 23:59:59 of that same day.
                    obj.Emissao = obj.Emissao.AddDays(1).AddSeconds(-1);
                });
            return listaVenda;
        }

        /// <summary>
        /// This signature lists periodoFechamento before codigoTerminal, unlike the GetAll
        /// overloads, so positional callers must follow this order. It applies the same terminal
        /// and date adjustments as GetAll, so the count matches the list filter.
        /// </summary>
        public static int Count(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string periodoFechamento, string codigoTerminal, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            return dal.Count(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
        }

        /// <summary>
        /// Returns the unpaged GetAll result as it is, with the same terminal and date adjustments.
        /// </summary>
        public static List<entities.Venda> GetVendaComItens(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
           string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {
            var vendas = Venda.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            return vendas;
        }
        public static List<entities.ItemVenda> GetItens(string ticket, DateTime emissao)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            var itensVenda = dal.GetItens(ticket, emissao);
            return itensVenda;
        }
        /// <summary>
        /// The ticket is a string here; Get passes entity.Ticket.ToString() to it.
        /// </summary>
        public static List<entities.ItemVenda> GetItensTroca(string ticket, DateTime emissao)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            var itensVenda = dal.GetItensTroca(ticket, emissao);
            return itensVenda;
        }
        /// <summary>
        /// Only the dates are adjusted; codigoTerminal is passed as received, with no configuration
        /// override.
        /// </summary>
        public static List<entities.ItemVenda> GetItens(string chaves, string cpf, entities.StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte,
            string ticket, string codigoTerminal, string periodoFechamento, string codigoVendedor, string linha)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            var itensVenda = dal.GetItens(chaves, cpf, (int?)status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, codigoTerminal, periodoFechamento, codigoVendedor);
            return itensVenda;
        }

        /// <summary>
        /// Groups items by line for the given seller. The troca flag is passed to the data layer,
        /// and the dates go through the same day rules.
        /// </summary>
        public static List<entities.VendaLinha> GetItensLinha(DateTime? emissaoDe, DateTime? emissaoAte, string linha, string vendedor, bool troca)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);
            var itensLinha = dal.GetItensLinha(emissaoDe, emissaoAte, linha, vendedor, troca);
            return itensLinha;
        }

        public static List<entities.Consolidado> GetConsolidado(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            jalriren.entities.Config config = Config.Get();
            // The end date is moved to 23:59:59 of its day first, so a range ending on a given day
            // includes that whole day.
            if (emissaoAte != null) emissaoAte = emissaoAte.Value.Date.AddDays(1).AddSeconds(-1);
            // When only the day's sales may be shown, the caller's range is dropped: the start
            // becomes today at midnight and the end becomes null. The terminal is not adjusted in
            // this method.
            if (config.VisualizaVendasDia)
            {
                emissaoDe = DateTime.Today;
                emissaoAte = null;
            }
            return dal.GetConsolidado(emissaoDe, emissaoAte, codigoTerminal, codigoVendedor);
        }
        public static List<entities.Pagamento> GetPagamentos(string ticket, DateTime emissao)
        {
            var dal = jalriren.biz.Interface.CreatePagamento();
            var listaPagamento = dal.GetAllByVenda(ticket, emissao);
            return listaPagamento;
        }
        /// <summary>
        /// Besides the terminal and dates, the seller code can be replaced by the logged user
        /// through CheckVendors, so a seller who is not a manager only sees their own payments.
        /// </summary>
        public static List<entities.Pagamento> GetPagamentos(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {

            var dal = jalriren.biz.Interface.CreatePagamento();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            codigoVendedor = CheckVendors(codigoVendedor);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);

            return dal.GetAllByVenda(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor);
        }

        /// <summary>
        /// Only the terminal is adjusted; the dates and seller are passed unchanged, unlike
        /// GetPagamentos.
        /// </summary>
        public static List<entities.Pagamento> GetPagamentosGerente(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodoFechamento, string codigoVendedor)
        {

            var dal = jalriren.biz.Interface.CreatePagamento();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            return dal.GetAllByVendaGerente(emissaoDe, emissaoAte, codigoTerminal, periodoFechamento, codigoVendedor);
        }

        /// <summary>
        /// Returns only the result of the data-layer cancellation. The loyalty and promotion steps
        /// that follow do not change the returned value.
        /// </summary>
        public static bool CancelarVendaByNF(string nfnumero, string nfserie, string codigoFilial, string idEquipamento = null)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            bool cancelado = false;
            // The overload with the equipment id is used only when one is given; a null id calls
            // the three-argument overload.
            if (idEquipamento != null)
                cancelado = dal.CancelarVendaByNF(nfnumero, nfserie, codigoFilial, idEquipamento);
            else
                cancelado = dal.CancelarVendaByNF(nfnumero, nfserie, codigoFilial);

            // fidelidade
            if (Config.Get().UsaPincode)
                try
                {
                    // Item1 is cancelled with Cancelado false and Item2 with Cancelado true. Both
                    // use Item3 as the CPF, and an empty or whitespace code is skipped.
                    Tuple<string, string, string> ret = dal.GetPinCodeVendaByNF(nfnumero, nfserie, codigoFilial);
                    if (!string.IsNullOrWhiteSpace(ret.Item1))
                        PinCode.CancelarPinCode(new jalriren.entities.ConsultaPinCode()
                        {
                            Marca = Config.Get().Fidelidade.ChaveCliente,
                            PinCode = ret.Item1,
                            Cancelado = false,
                            CPF = ret.Item3
                        });
                    if (!string.IsNullOrWhiteSpace(ret.Item2))
                        PinCode.CancelarPinCode(new jalriren.entities.ConsultaPinCode()
                        {
                            Marca = Config.Get().Fidelidade.ChaveCliente,
                            PinCode = ret.Item2,
                            Cancelado = true,
                            CPF = ret.Item3
                        });
                }
                catch { }

            // The promotion engine is updated only for the first record found for this invoice,
            // and only when at least one exists.
            if (!Config.IsNativo) // somente funciona se tiver disponível em rede
            {
                var config = Config.Get();
                var lstPedidoMotorPromocao = MotorPromocao.GetMotorPromocaoNotaFiscal(codigoFilial, nfnumero, nfserie);
                if (lstPedidoMotorPromocao.Count != 0)
                    MotorPromocao.UpdateMotorPromocaoPedidoCancelado(lstPedidoMotorPromocao.FirstOrDefault(), config.Fidelidade.ChaveCliente);

            }
            return cancelado;
        }

        public static void CancelarVendaByTicket(string ticket, DateTime emissao, string motivo)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            dal.CancelarVendaByTicket(ticket, emissao, motivo);
        }

        /// <summary>
        /// Clears the vendor assignments first, then writes them back from venda.Itens.
        /// ChangeVendor runs once per item, so the header receives each item's vendor in turn. If
        /// the list is empty, only the removal happens.
        /// </summary>
        public static void ChangeVendorItem(jalriren.entities.Venda venda)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            // removemos + de uma vez para forçar a troca dos sequencias
            RemoveVendorItem(venda);

            foreach (var item in venda.Itens)
            {
                dal.ChangeVendor(venda, item.Vendedor);
                dal.ChangeVendorItem(venda, item, item.Vendedor);
            }
        }
        public static void RemoveVendorItem(jalriren.entities.Venda venda)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            dal.RemoveVendorItem(venda);
        }
        /// <summary>
        /// Reads the manager state through Interface.CreateManager with the current HTTP context. A
        /// non-manager is held to the configured terminal when TerminalVenda is set, and a manager
        /// is held to it when GerenteVendaTerminal is set. Otherwise the caller's code is kept.
        /// </summary>
        static string CheckParamentroTerminal(string codigoTerminal)
        {
            var dalm = jalriren.biz.Interface.CreateManager(HttpContext.Current);
            var config = Config.Get();
            // se não é gerente verifica se é para mostrar o terminal de venda
            if (!dalm.IsGerente)
                codigoTerminal = (config.TerminalVenda) ? config.Terminal.Codigo : codigoTerminal;
            else
                codigoTerminal = (config.GerenteVendaTerminal) ? config.Terminal.Codigo : codigoTerminal;
            return codigoTerminal;
        }

        /// <summary>
        /// When VisualizaVendasDia is set, the caller's start date is replaced by today at
        /// midnight, even when it was null.
        /// </summary>
        static DateTime? CheckParamentroVendasDiaInicio(DateTime? date)
        {
            var config = Config.Get();
            return (config.VisualizaVendasDia) ? DateTime.Now.Date : date;
        }

        /// <summary>
        /// When VisualizaVendasDia is set, the end becomes null and the range has no upper bound.
        /// Otherwise a non-null end such as 14:30 on a given day becomes 23:59:59 of that day, and
        /// null stays null.
        /// </summary>
        static DateTime? CheckParamentroVendasDiaFim(DateTime? date)
        {
            var config = Config.Get();
            date = (!config.VisualizaVendasDia) ? date : null;
            if (date != null) date = date.Value.Date.AddDays(1).AddSeconds(-1);
            return date;
        }

        /// <summary>
        /// With VendedorVenda set and a user who is not a manager, the filter becomes the logged
        /// user's id and replaces any code passed in.
        /// </summary>
        static string CheckVendors(string codigoVendedor)
        {
            var dal = jalriren.biz.Interface.CreateManager(HttpContext.Current);
            var config = Config.Get();
            codigoVendedor = (config.VendedorVenda && !dal.IsGerente) ? dal.UsuarioLogadoId : codigoVendedor;

            return codigoVendedor;
        }

        public static jalriren.entities.ResumoCaixa GetResumoCaixa(DateTime? resumoDe, DateTime? resumoAte)
        {

            jalriren.entities.ResumoCaixa rcaixa = new jalriren.entities.ResumoCaixa();

            return rcaixa;
        }

        public static jalriren.entities.Venda CancelarVenda(string ticket, DateTime emissao)
        {
            var dal = jalriren.biz.Interface.CreateVenda();
            var entity = dal.Get(ticket, emissao);
            return entity;
        }

    }
}
