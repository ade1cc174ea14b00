/*
 * The orders of the dashboard (DashboardController), with their items (biz.Pedido.GetPedidoItens):
 * year to date, the last 30 days and a chosen period, whole days, of one terminal or all. Called
 * by the dashboard, not routed.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.app.Controllers
{
    public class PedidosController
    {
        public List<Pedido> GetPedidosYTD()
        {
            return GetPedidosPersonalizado(null, new DateTime(DateTime.Today.Year, 1, 1), DateTime.Today);
        }

        public List<Pedido> GetPedidos30Dias(string codigoTerminal)
        {
            return GetPedidosPersonalizado(codigoTerminal, DateTime.Today.AddDays(-30), DateTime.Today);
        }

        /// <summary>Orders emitted from the first day to the end of the last day.</summary>
        public List<Pedido> GetPedidosPersonalizado(string codigoTerminal, DateTime de, DateTime ate)
        {
            return biz.Pedido.GetPedidoItens(null, null, null, de.Date, ate.Date.AddDays(1).AddSeconds(-1), null, null, null,
                string.IsNullOrWhiteSpace(codigoTerminal) ? null : codigoTerminal);
        }
    }
}
