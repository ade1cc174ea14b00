/*
 * Feeds the OMNI dashboard with order statistics. Each action calls dashboardBe.GetTotaisOMNI and
 * works on Item1 of the returned tuple, a list of orders carrying tipoVenda, status, localPedido,
 * valorFinal, statusEntrega and their items. GetTotais counts orders and sums valorFinal across
 * sale type, status and location buckets. GetDataChartPercentualVendasOMNI turns counts per sale
 * type into integer percentages for two charts. GetChartRetiradosLocalXOutrasLojas builds pickup
 * chart slices from delivery statuses. Nothing is cached, so each action fetches the data again,
 * and each reply goes through this.Direct wrapped in DirectResponseHelper.Response with isValid
 * true.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using jalriren.entities;
using jalriren.app.Models;
using jalriren.biz;
using jalriren.comm;
using jalriren.services.core;

using System.Net.Mail;
using System.Xml.Serialization;
using System.Web;
using System.Web.Mvc;
using System.Web.Optimization;
using System.Web.Security;

namespace jalriren.app.Controllers {
    /// <summary>
    /// Class-level attribute: all three actions require an authenticated user. None carries
    /// HttpPost, so they also answer GET requests.
    /// </summary>
    [Authorize]
    public class OMNIDashboardController : Controller {

        #region PEDIDO ACTIONS

        /// <summary>
        /// Every total starts at zero and is recomputed in its own LINQ pass over result.Item1. An
        /// empty order list therefore returns all zeros with isValid true.
        /// </summary>
        public ActionResult GetTotais() {
            var be = new dashboardBe();
            var result = be.GetTotaisOMNI();
            
            // Order counts, overall and per sale type (PREVENDA, ECOMMERCE, ECOMMERCEX3).
            var totalPedido = 0;
            var totalPedidoPrevenda= 0;
            var totalPedidoEcommerce= 0;
            var totalPedidoEcommercex3= 0;
            //-------------------------------
            var totalValorPedido = 0.00M;
            // Summed valorFinal, overall and per sale type; the M suffix types these locals as
            // decimal, so cents are kept.
            var totalValorPedidoPrevenda = 0.00M;
            var totalValorPedidoEcommerce = 0.00M;
            var totalValorPedidoEcommercex3 = 0.00M;
            //-------------------------------
            var totalPedidoCancelado = 0;
            // Counts of CANCELADO orders, overall and per sale type.
            var totalPedidoCanceladoPrevenda = 0;
            var totalPedidoCanceladoEcommerce = 0;
            var totalPedidoCanceladoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoPendente= 0;
            // Counts of PENDENTE orders, overall and per sale type.
            var totalPedidoPendentePrevenda= 0;
            var totalPedidoPendenteEcommerce= 0;
            var totalPedidoPendenteEcommercex3= 0;
            //-------------------------------
            var totalPedidoFinalizado = 0;
            // Counts of FINALIZADO orders, overall and per sale type.
            var totalPedidoFinalizadoPrevenda = 0;
            var totalPedidoFinalizadoEcommerce = 0;
            var totalPedidoFinalizadoEcommercex3 = 0;
            //-------------------------------
            var totalValorPedidoPendente = 0.00M;
            // Summed value of PENDENTE orders.
            var totalValorPedidoPendentePrevenda = 0.00M;
            var totalValorPedidoPendenteEcommerce = 0.00M;
            var totalValorPedidoPendenteEcommercex3 = 0.00M;
            //-------------------------------
            var totalValorPedidoFinalizado = 0.00M;
            // Summed value of FINALIZADO orders; no value total is kept for cancelled orders.
            var totalValorPedidoFinalizadoPrevenda = 0.00M;
            var totalValorPedidoFinalizadoEcommerce = 0.00M;
            var totalValorPedidoFinalizadoEcommercex3 = 0.00M;
            //-------------------------------
            var totalPedidoLocalAcerto = 0;
            // Counts per localPedido, with one group each for ACERTO, ASSISTENCIA, CONSERTO,
            // EMPRESTIMO, TROCA and VENDA_FUTURA, each split again by sale type.
            var totalPedidoLocalAcertoPrevenda = 0;
            var totalPedidoLocalAcertoEcommerce = 0;
            var totalPedidoLocalAcertoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoLocalAssistencia = 0;
            var totalPedidoLocalAssistenciaPrevenda = 0;
            var totalPedidoLocalAssistenciaEcommerce = 0;
            var totalPedidoLocalAssistenciaEcommercex3 = 0;
            //-------------------------------
            var totalPedidoLocalConserto = 0;
            var totalPedidoLocalConsertoPrevenda = 0;
            var totalPedidoLocalConsertoEcommerce = 0;
            var totalPedidoLocalConsertoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoLocalEmprestimo = 0;
            var totalPedidoLocalEmprestimoPrevenda = 0;
            var totalPedidoLocalEmprestimoEcommerce = 0;
            var totalPedidoLocalEmprestimoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoLocalTroca = 0;
            var totalPedidoLocalTrocaPrevenda = 0;
            var totalPedidoLocalTrocaEcommerce = 0;
            var totalPedidoLocalTrocaEcommercex3 = 0;
            //-------------------------------
            var totalPedidoLocalVendaFutura = 0;
            var totalPedidoLocalVendaFuturaPrevenda = 0;
            var totalPedidoLocalVendaFuturaEcommerce = 0;
            var totalPedidoLocalVendaFuturaEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalAcerto = 0;
            // The same six location groups, restricted to CANCELADO orders.
            var totalPedidoCanceladoLocalAcertoPrevenda = 0;
            var totalPedidoCanceladoLocalAcertoEcommerce = 0;
            var totalPedidoCanceladoLocalAcertoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalAssistencia = 0;
            var totalPedidoCanceladoLocalAssistenciaPrevenda = 0;
            var totalPedidoCanceladoLocalAssistenciaEcommerce = 0;
            var totalPedidoCanceladoLocalAssistenciaEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalConserto = 0;
            var totalPedidoCanceladoLocalConsertoPrevenda = 0;
            var totalPedidoCanceladoLocalConsertoEcommerce = 0;
            var totalPedidoCanceladoLocalConsertoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalEmprestimo = 0;
            var totalPedidoCanceladoLocalEmprestimoPrevenda = 0;
            var totalPedidoCanceladoLocalEmprestimoEcommerce = 0;
            var totalPedidoCanceladoLocalEmprestimoEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalTroca = 0;
            var totalPedidoCanceladoLocalTrocaPrevenda = 0;
            var totalPedidoCanceladoLocalTrocaEcommerce = 0;
            var totalPedidoCanceladoLocalTrocaEcommercex3 = 0;
            //-------------------------------
            var totalPedidoCanceladoLocalVendaFutura = 0;
            var totalPedidoCanceladoLocalVendaFuturaPrevenda = 0;
            var totalPedidoCanceladoLocalVendaFuturaEcommerce = 0;
            var totalPedidoCanceladoLocalVendaFuturaEcommercex3 = 0;
      
            // Reads the list's Count property, so result.Item1 must not be null. With no orders
            // every total keeps its zero.
            if (result.Item1.Count > 0)
            {
                // Count() here equals the Count property checked above. An order whose tipoVenda
                // is none of the three handled types counts only in the overall totals, so the
                // per-type counts can sum to less than totalPedido.
                totalPedido = result.Item1.Count();
                // Example: orders PREVENDA 100 (FINALIZADO), PREVENDA 50 (CANCELADO) and ECOMMERCE
                // 30 (PENDENTE) give totalPedido 3, totalPedidoPrevenda 2, totalPedidoEcommerce 1
                // and totalPedidoEcommercex3 0.
                totalPedidoPrevenda = result.Item1.Where(p => p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoEcommerce = result.Item1.Where(p => p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoEcommercex3 = result.Item1.Where(p => p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalValorPedido = result.Item1.Select(p => p.valorFinal).Sum();
                // Value sums ignore status. With the example above, totalValorPedido is 180 and
                // totalValorPedidoPrevenda is 150, the cancelled 50 included.
                totalValorPedidoPrevenda = result.Item1.Where(p => p.tipoVenda == TipoVenda.PREVENDA).Select(p => p.valorFinal).Sum();
                totalValorPedidoEcommerce = result.Item1.Where(p => p.tipoVenda == TipoVenda.ECOMMERCE).Select(p => p.valorFinal).Sum();
                totalValorPedidoEcommercex3 = result.Item1.Where(p => p.tipoVenda == TipoVenda.ECOMMERCEX3).Select(p => p.valorFinal).Sum();
                //-------------------------------
                totalPedidoCancelado = result.Item1.Where(p => p.status == StatusPedido.CANCELADO).Count();
                // Status and sale type combined: the example gives totalPedidoCancelado 1 and
                // totalPedidoCanceladoPrevenda 1.
                totalPedidoCanceladoPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoPendente = result.Item1.Where(p => p.status == StatusPedido.PENDENTE).Count();
                // Pending counts: the example gives totalPedidoPendente 1, all of it in
                // totalPedidoPendenteEcommerce.
                totalPedidoPendentePrevenda = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoPendenteEcommerce = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoPendenteEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoFinalizado = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO).Count();
                // Finalised counts: the example gives 1, in the PREVENDA bucket. Orders in any
                // other status fall into none of the cancelled, pending or finalised groups.
                totalPedidoFinalizadoPrevenda = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoFinalizadoEcommerce = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoFinalizadoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalValorPedidoPendente = result.Item1.Where(p => p.status == StatusPedido.PENDENTE).Select(p => p.valorFinal).Sum();
                // Value of pending orders: the example gives 30, both overall and in ECOMMERCE.
                totalValorPedidoPendentePrevenda = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.PREVENDA).Select(p => p.valorFinal).Sum();
                totalValorPedidoPendenteEcommerce = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.ECOMMERCE).Select(p => p.valorFinal).Sum();
                totalValorPedidoPendenteEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.PENDENTE && p.tipoVenda == TipoVenda.ECOMMERCEX3).Select(p => p.valorFinal).Sum();
                //-------------------------------
                totalValorPedidoFinalizado = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO).Select(p => p.valorFinal).Sum();
                // Value of finalised orders: the example gives 100, both overall and in PREVENDA.
                totalValorPedidoFinalizadoPrevenda = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.PREVENDA).Select(p => p.valorFinal).Sum();
                totalValorPedidoFinalizadoEcommerce = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.ECOMMERCE).Select(p => p.valorFinal).Sum();
                totalValorPedidoFinalizadoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.FINALIZADO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Select(p => p.valorFinal).Sum();
                //-------------------------------
                totalPedidoLocalAcerto = result.Item1.Where(p => p.localPedido == LocalPedido.ACERTO).Count();
                // Location counts ignore status. Cancelled orders are included here and counted
                // again in the cancelled-location groups below.
                totalPedidoLocalAcertoPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalAcertoEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalAcertoEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoLocalAssistencia = result.Item1.Where(p => p.localPedido == LocalPedido.ASSISTENCIA).Count();
                totalPedidoLocalAssistenciaPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalAssistenciaEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalAssistenciaEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoLocalConserto = result.Item1.Where(p => p.localPedido == LocalPedido.CONSERTO).Count();
                // Each location group uses the same pattern: one filter on localPedido, then the
                // same filter combined with each sale type.
                totalPedidoLocalConsertoPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalConsertoEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalConsertoEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoLocalEmprestimo = result.Item1.Where(p => p.localPedido == LocalPedido.EMPRESTIMO).Count();
                totalPedidoLocalEmprestimoPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalEmprestimoEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalEmprestimoEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoLocalTroca = result.Item1.Where(p => p.localPedido == LocalPedido.TROCA).Count();
                totalPedidoLocalTrocaPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalTrocaEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalTrocaEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoLocalVendaFutura = result.Item1.Where(p => p.localPedido == LocalPedido.VENDA_FUTURA).Count();
                totalPedidoLocalVendaFuturaPrevenda = result.Item1.Where(p => p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoLocalVendaFuturaEcommerce = result.Item1.Where(p => p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoLocalVendaFuturaEcommercex3 = result.Item1.Where(p => p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalAcerto = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ACERTO).Count();
                // Each cancelled-location count is a subset of the matching location count. For
                // example, totalPedidoCanceladoLocalAcerto never exceeds totalPedidoLocalAcerto.
                totalPedidoCanceladoLocalAcertoPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalAcertoEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalAcertoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ACERTO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalAssistencia = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ASSISTENCIA).Count();
                totalPedidoCanceladoLocalAssistenciaPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalAssistenciaEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalAssistenciaEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.ASSISTENCIA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalConserto = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.CONSERTO).Count();
                totalPedidoCanceladoLocalConsertoPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalConsertoEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalConsertoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.CONSERTO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalEmprestimo = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.EMPRESTIMO).Count();
                totalPedidoCanceladoLocalEmprestimoPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalEmprestimoEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalEmprestimoEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.EMPRESTIMO && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalTroca = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.TROCA).Count();
                totalPedidoCanceladoLocalTrocaPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalTrocaEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalTrocaEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.TROCA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
                //-------------------------------
                totalPedidoCanceladoLocalVendaFutura = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.VENDA_FUTURA).Count();
                totalPedidoCanceladoLocalVendaFuturaPrevenda = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.PREVENDA).Count();
                totalPedidoCanceladoLocalVendaFuturaEcommerce = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.ECOMMERCE).Count();
                totalPedidoCanceladoLocalVendaFuturaEcommercex3 = result.Item1.Where(p => p.status == StatusPedido.CANCELADO && p.localPedido == LocalPedido.VENDA_FUTURA && p.tipoVenda == TipoVenda.ECOMMERCEX3).Count();
            }

            // The response carries the property names of this anonymous object, not the local
            // names. Renaming a local changes nothing, but renaming a property changes what
            // readers of the response receive. isValid is true even when there are no orders.
            return this.Direct(DirectResponseHelper.Response(new {
                isValid = true,
                totalPedido = totalPedido,
                totalPedidoPrevenda = totalPedidoPrevenda,
                totalPedidoEcommerce = totalPedidoEcommerce,
                totalPedidoEcommercex3 = totalPedidoEcommercex3,
                //-------------------------------
                totalValorPedido = totalValorPedido,
                totalValorPedidoPrevenda = totalValorPedidoPrevenda,
                totalValorPedidoEcommerce = totalValorPedidoEcommerce,
                totalValorPedidoEcommercex3 = totalValorPedidoEcommercex3,
                //-------------------------------
                totalPedidoCancelado = totalPedidoCancelado,
                totalPedidoCanceladoPrevenda = totalPedidoCanceladoPrevenda,
                totalPedidoCanceladoEcommerce = totalPedidoCanceladoEcommerce,
                totalPedidoCanceladoEcommercex3 = totalPedidoCanceladoEcommercex3,
                //-------------------------------
                totalPedidoPendente = totalPedidoPendente,
                totalPedidoPendentePrevenda = totalPedidoPendentePrevenda,
                totalPedidoPendenteEcommerce = totalPedidoPendenteEcommerce,
                totalPedidoPendenteEcommercex3 = totalPedidoPendenteEcommercex3,
                //-------------------------------
                totalPedidoFinalizado = totalPedidoFinalizado,
                totalPedidoFinalizadoPrevenda = totalPedidoFinalizadoPrevenda,
                totalPedidoFinalizadoEcommerce = totalPedidoFinalizadoEcommerce,
                totalPedidoFinalizadoEcommercex3 = totalPedidoFinalizadoEcommercex3,
                //-------------------------------
                totalValorPedidoPendente = totalValorPedidoPendente,
                totalValorPedidoPendentePrevenda = totalValorPedidoPendentePrevenda,
                totalValorPedidoPendenteEcommerce = totalValorPedidoPendenteEcommerce,
                totalValorPedidoPendenteEcommercex3 = totalValorPedidoPendenteEcommercex3,
                //-------------------------------
                totalValorPedidoFinalizado = totalValorPedidoFinalizado,
                totalValorPedidoFinalizadoPrevenda = totalValorPedidoFinalizadoPrevenda,
                totalValorPedidoFinalizadoEcommerce = totalValorPedidoFinalizadoEcommerce,
                totalValorPedidoFinalizadoEcommercex3 = totalValorPedidoFinalizadoEcommercex3,
                //-------------------------------
                totalPedidoLocalAcerto = totalPedidoLocalAcerto,
                totalPedidoLocalAcertoPrevenda = totalPedidoLocalAcertoPrevenda,
                totalPedidoLocalAcertoEcommerce = totalPedidoLocalAcertoEcommerce,
                totalPedidoLocalAcertoEcommercex3 = totalPedidoLocalAcertoEcommercex3,
                //-------------------------------
                totalPedidoLocalAssistencia = totalPedidoLocalAssistencia,
                totalPedidoLocalAssistenciaPrevenda = totalPedidoLocalAssistenciaPrevenda,
                totalPedidoLocalAssistenciaEcommerce = totalPedidoLocalAssistenciaEcommerce,
                totalPedidoLocalAssistenciaEcommercex3 = totalPedidoLocalAssistenciaEcommercex3,
                //-------------------------------
                totalPedidoLocalConserto = totalPedidoLocalConserto,
                totalPedidoLocalConsertoPrevenda = totalPedidoLocalConsertoPrevenda,
                totalPedidoLocalConsertoEcommerce = totalPedidoLocalConsertoEcommerce,
                totalPedidoLocalConsertoEcommercex3 = totalPedidoLocalConsertoEcommercex3,
                //-------------------------------
                totalPedidoLocalEmprestimo = totalPedidoLocalEmprestimo,
                totalPedidoLocalEmprestimoPrevenda = totalPedidoLocalEmprestimoPrevenda,
                totalPedidoLocalEmprestimoEcommerce = totalPedidoLocalEmprestimoEcommerce,
                totalPedidoLocalEmprestimoEcommercex3 = totalPedidoLocalEmprestimoEcommercex3,
                //-------------------------------
                totalPedidoLocalTroca = totalPedidoLocalTroca,
                totalPedidoLocalTrocaPrevenda = totalPedidoLocalTrocaPrevenda,
                totalPedidoLocalTrocaEcommerce = totalPedidoLocalTrocaEcommerce,
                totalPedidoLocalTrocaEcommercex3 = totalPedidoLocalTrocaEcommercex3,
                //-------------------------------
                totalPedidoLocalVendaFutura = totalPedidoLocalVendaFutura,
                totalPedidoLocalVendaFuturaPrevenda = totalPedidoLocalVendaFuturaPrevenda,
                totalPedidoLocalVendaFuturaEcommerce = totalPedidoLocalVendaFuturaEcommerce,
                totalPedidoLocalVendaFuturaEcommercex3 = totalPedidoLocalVendaFuturaEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalAcerto = totalPedidoCanceladoLocalAcerto,
                totalPedidoCanceladoLocalAcertoPrevenda = totalPedidoCanceladoLocalAcertoPrevenda,
                totalPedidoCanceladoLocalAcertoEcommerce = totalPedidoCanceladoLocalAcertoEcommerce,
                totalPedidoCanceladoLocalAcertoEcommercex3 = totalPedidoCanceladoLocalAcertoEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalAssistencia = totalPedidoCanceladoLocalAssistencia,
                totalPedidoCanceladoLocalAssistenciaPrevenda = totalPedidoCanceladoLocalAssistenciaPrevenda,
                totalPedidoCanceladoLocalAssistenciaEcommerce = totalPedidoCanceladoLocalAssistenciaEcommerce,
                totalPedidoCanceladoLocalAssistenciaEcommercex3 = totalPedidoCanceladoLocalAssistenciaEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalConserto = totalPedidoCanceladoLocalConserto,
                totalPedidoCanceladoLocalConsertoPrevenda = totalPedidoCanceladoLocalConsertoPrevenda,
                totalPedidoCanceladoLocalConsertoEcommerce = totalPedidoCanceladoLocalConsertoEcommerce,
                totalPedidoCanceladoLocalConsertoEcommercex3 = totalPedidoCanceladoLocalConsertoEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalEmprestimo = totalPedidoCanceladoLocalEmprestimo,
                totalPedidoCanceladoLocalEmprestimoPrevenda = totalPedidoCanceladoLocalEmprestimoPrevenda,
                totalPedidoCanceladoLocalEmprestimoEcommerce = totalPedidoCanceladoLocalEmprestimoEcommerce,
                totalPedidoCanceladoLocalEmprestimoEcommercex3 = totalPedidoCanceladoLocalEmprestimoEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalTroca = totalPedidoCanceladoLocalTroca,
                totalPedidoCanceladoLocalTrocaPrevenda = totalPedidoCanceladoLocalTrocaPrevenda,
                totalPedidoCanceladoLocalTrocaEcommerce = totalPedidoCanceladoLocalTrocaEcommerce,
                totalPedidoCanceladoLocalTrocaEcommercex3 = totalPedidoCanceladoLocalTrocaEcommercex3,
                //-------------------------------
                totalPedidoCanceladoLocalVendaFutura = totalPedidoCanceladoLocalVendaFutura,
                totalPedidoCanceladoLocalVendaFuturaPrevenda = totalPedidoCanceladoLocalVendaFuturaPrevenda,
                totalPedidoCanceladoLocalVendaFuturaEcommerce = totalPedidoCanceladoLocalVendaFuturaEcommerce,
                totalPedidoCanceladoLocalVendaFuturaEcommercex3 = totalPedidoCanceladoLocalVendaFuturaEcommercex3
            }));
        }


        /// <summary>
        /// Computes, per sale type, the share of all orders (dataVendas) and the share of PENDENTE
        /// orders (dataPendentes). Each share is an integer percentage with a fixed label and
        /// colour per type.
        /// </summary>
        public ActionResult GetDataChartPercentualVendasOMNI() {
            var be = new dashboardBe();
            var result = be.GetTotaisOMNI();

            // Denominators for the two charts. They stay 0 when there are no matching orders. An
            // empty set yields no groups, so the select that divides by them never runs.
            var targetPedidosNovos = 0;
            //-------------------------------
            var targetPedidosNovosCancelados = 0;

            // Chart entries, one per sale type present among the orders.
            var dataNotaFiscal = new List<dynamic>();

            // A list of n orders gives n; with zero orders the denominator stays 0.
            if (result.Item1.Count > 0)         {        targetPedidosNovos = result.Item1.Count();        }
            // Percentages use integer arithmetic before the decimal cast, so they truncate.
            // Example: 3 orders, 1 PREVENDA and 2 ECOMMERCE, give PREVENDA 100 / 3 = 33 and
            // ECOMMERCE 200 / 3 = 66, summing to 99. Groups are ordered by ascending count, so
            // smaller shares come first. The query is deferred and runs in the foreach below.
            var resultNFeDs =
                from p in result.Item1
                group p by p.tipoVenda into g
                let count = g.Count()
                orderby count ascending
                select new { TipoVenda = g.Key, Count = (decimal)(count * 100 / targetPedidosNovos) };

            dynamic obj = null;
            // Each group becomes an entry with label Chave, percentage Valor and colour Cor; sale
            // types absent from the orders get no entry.
            foreach (var chave in resultNFeDs) {
                if (chave.TipoVenda == TipoVenda.PREVENDA)
                {     obj = new { Chave = "PRÉ-VENDA", Valor = chave.Count, Cor = "#faebcc" };}
                else if (chave.TipoVenda == TipoVenda.ECOMMERCE)
                { obj = new { Chave = "ECOMMERCE", Valor = chave.Count, Cor = "#3c763d" }; }
                else if (chave.TipoVenda == TipoVenda.ECOMMERCEX3)
                { obj = new { Chave = "ECOMMERCE X3", Valor = chave.Count, Cor = "#fff4d7" }; }

                dataNotaFiscal.Add(obj);
            }

            // The pending denominator counts only PENDENTE orders. Each pending percentage is
            // therefore a share of pending orders, not of all orders.
            if (result.Item1.Count(p => p.status == StatusPedido.PENDENTE) > 0) {
                targetPedidosNovosCancelados = result.Item1.Count(p => p.status == StatusPedido.PENDENTE);
            }
            // Example: 4 pending orders, 3 ECOMMERCE and 1 PREVENDA, give PREVENDA 25 first, then
            // ECOMMERCE 75. With no pending orders the where clause leaves no groups, so the zero
            // denominator is never used.
            var resultNFeDsCanceladas =
                from p in result.Item1
                where p.status == StatusPedido.PENDENTE
                group p by p.tipoVenda into g
                let count = g.Count()
                orderby count ascending
                select new { TipoVenda = g.Key, Count = (decimal)(count * 100 / targetPedidosNovosCancelados) };


            var dataNotaFiscalCancelada = new List<dynamic>();
            dynamic objPendente = null;

            // Labels and colours match the first chart, so a sale type has the same colour in
            // both.
            foreach (var chave in resultNFeDsCanceladas)
            {
                if (chave.TipoVenda == TipoVenda.PREVENDA)
                { objPendente = new { Chave = "PRÉ-VENDA", Valor = chave.Count, Cor = "#faebcc" };            }
                else if (chave.TipoVenda == TipoVenda.ECOMMERCE)
                { objPendente = new { Chave = "ECOMMERCE", Valor = chave.Count, Cor = "#3c763d" };         }
                else if (chave.TipoVenda == TipoVenda.ECOMMERCEX3)
                { objPendente = new { Chave = "ECOMMERCE X3", Valor = chave.Count, Cor = "#fff4d7" }; }

                dataNotaFiscalCancelada.Add(objPendente);
            }

            // dataVendas and dataPendentes are the two lists built above, in ascending order of
            // count.
            return this.Direct(DirectResponseHelper.Response(new {
                isValid = true,
                dataVendas = dataNotaFiscal,
                dataPendentes = dataNotaFiscalCancelada,
            }));
        }

        /// <summary>
        /// Builds the slices of a pickup chart. LOCAIS is picked-up orders as a percentage of
        /// orders being processed for pickup. OUTRAS is a percentage of items sent to another
        /// stock, or a ratio of two fixed counts when GlobalConstant.PROCESSAR_PROMOCOES is set. A
        /// third, unlabelled slice covers the gap up to the pickup total when that total is larger.
        /// </summary>
        public ActionResult GetChartRetiradosLocalXOutrasLojas() {
            var be = new dashboardBe();
            var result = be.GetTotaisOMNI();

            var dataEstoque = new List<dynamic>();
            // targetRetirados is int? but receives a number on every branch below.
            int targetLocal = 0, targetOutra = 0;
            int? targetRetirados = 0;

            // Orders already picked up at the store (RETIRADO_LOJA); this is the numerator of
            // targetLocal.
            var totalPedidoProcessadoRetiradoLoja = result.Item1.Where(p => p.statusEntrega == StatusEntrega.RETIRADO_LOJA).Count();

            // Orders still being processed for pickup (PROCESSANDO_RETIRADA); this is the
            // denominator of targetLocal.
            var totalPedidoProcessandoRetirados = result.Item1.Where(p => p.statusEntrega == StatusEntrega.PROCESSANDO_RETIRADA).Count();

            // Counts items, not orders. Over orders in PENDENTE_ENVIO, it sums the items whose
            // enviarEstoque is set and differs from the string forms of IndisponivelNaLoja,
            // FalhaComunicacaoEstoque and EnviarEstoqueAtacado. Example: an order with one item
            // marked for another stock, one IndisponivelNaLoja item and one null item contributes
            // 1. The comparison is on text, so the stored value must match the enum name exactly.
            var totalPedidoProcessadoEnviadoOutroEstoque = result.Item1.Where(p => p.statusEntrega == StatusEntrega.PENDENTE_ENVIO)
                .Sum(ped => ped.itensPedidos.Where(p => p.enviarEstoque != null
                                && (p.enviarEstoque != EnviarEstoque.IndisponivelNaLoja.ToString()
                                && p.enviarEstoque != EnviarEstoque.FalhaComunicacaoEstoque.ToString())
                                && p.enviarEstoque != EnviarEstoque.EnviarEstoqueAtacado.ToString()).Count());

            // With PROCESSAR_PROMOCOES set, the same count is recomputed and also drops every item
            // of an order whose marca text contains GlobalConstant.MARCA_GRAMADO. The condition
            // tests the order, so it removes all of that order's items at once.
            if (GlobalConstant.PROCESSAR_PROMOCOES)
                    totalPedidoProcessadoEnviadoOutroEstoque = result.Item1.Where(p => p.statusEntrega == StatusEntrega.PENDENTE_ENVIO)
                    .Sum(ped => ped.itensPedidos.Where(p => p.enviarEstoque != null
                                                                    && (p.enviarEstoque != EnviarEstoque.IndisponivelNaLoja.ToString()
                                                                    && p.enviarEstoque != EnviarEstoque.FalhaComunicacaoEstoque.ToString())
                                                                    && p.enviarEstoque != EnviarEstoque.EnviarEstoqueAtacado.ToString()
                                                                    && !ped.pedido.marca.ToString().Contains(GlobalConstant.MARCA_GRAMADO))
                                                                    .Count());

            // Percentage of pickups done, in integer division: 3 picked up against 4 processing
            // gives 300 / 4 = 75. With nothing processing, the picked-up count is only scaled by
            // 100, so 2 picked up gives 200.
            targetLocal = (int)(totalPedidoProcessandoRetirados == 0 ? totalPedidoProcessadoRetiradoLoja * 100 : totalPedidoProcessadoRetiradoLoja * 100 / totalPedidoProcessandoRetirados);
            // Special cases first. Equal counts, 0 and 0 included, give 100. None processing but
            // some picked up gives 100. Some processing but none picked up gives 0. Otherwise the
            // value is targetLocal, because adding 0.5 to an integer and casting back truncates to
            // the same value: (int)75.5M is 75.
            if (totalPedidoProcessandoRetirados == totalPedidoProcessadoRetiradoLoja) targetRetirados = 100;
            else if (totalPedidoProcessandoRetirados == 0 && totalPedidoProcessadoRetiradoLoja > 0) targetRetirados = 100;
            else if (totalPedidoProcessandoRetirados > 0 && totalPedidoProcessadoRetiradoLoja == 0) targetRetirados = 0;
            else targetRetirados = (int)(targetLocal + 0.5M);

            // Fixed counts, read only in the PROCESSAR_PROMOCOES branch below.
            var totalPedidoProcessadoEnviadoOutraLoja =8;
            var totalPedidoProcessandoOutraLoja = 11;

            // OUTRAS percentage. With the flag set it uses the two fixed counts: 8 * 100 / 11 = 72
            // in integer division. Otherwise it is items sent to another stock per order being
            // processed for pickup, so it can pass 100: 6 items against 4 orders gives 150. A zero
            // denominator yields 100 in either branch.
            if (GlobalConstant.PROCESSAR_PROMOCOES)
                targetOutra = entities.Extensions.ToSafeInt((totalPedidoProcessandoOutraLoja == 0 ? 100 : (totalPedidoProcessadoEnviadoOutraLoja * 100 / totalPedidoProcessandoOutraLoja)));
            else
                targetOutra = entities.Extensions.ToSafeInt((totalPedidoProcessandoRetirados == 0 ? 100 : (totalPedidoProcessadoEnviadoOutroEstoque * 100 / totalPedidoProcessandoRetirados)));
 
            // When the pickup total exceeds OUTRAS, the chart gets three slices, the last being
            // the difference. Otherwise it gets only OUTRAS and LOCAIS, OUTRAS first. Example:
            // targetLocal 75, targetRetirados 75 and targetOutra 72 give LOCAIS 75, OUTRAS 72 and
            // an unlabelled 3.
            if (targetRetirados - targetOutra > 0)
            {
                dataEstoque.Add(new { Chave = "LOCAIS", Valor = targetLocal == null ? 0 : targetLocal, Cor = "#faebcc" });
                dataEstoque.Add(new { Chave = "OUTRAS", Valor = targetOutra == null ? 0 : targetOutra, Cor =  "#3c763d" });
                dataEstoque.Add(new { Chave = string.Empty, Valor = targetRetirados == null ? 0 : targetRetirados - targetOutra, Cor = "#fff4d7" });
            }
            else
            {
                // No remainder slice in this branch, so a zero or negative difference is never
                // sent.
                dataEstoque.Add(new { Chave = "OUTRAS", Valor = targetOutra == null ? 0 : targetOutra, Cor = "#3c763d" });
                dataEstoque.Add(new { Chave = "LOCAIS", Valor = targetLocal == null ? 0 : targetLocal, Cor = "#faebcc" });
            }

            // dataDistribuicaoEstoque holds two or three entries, depending on the branch taken
            // above.
            return this.Direct(DirectResponseHelper.Response(new {
                isValid = true,
                dataDistribuicaoEstoque = dataEstoque
            }));
        }

        #endregion
    }
}
