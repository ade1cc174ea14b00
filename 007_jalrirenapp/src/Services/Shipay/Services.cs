/*
 * Digital wallet / PIX payments of an order through the Shipay API (endpoint in the DB config,
 * Config.Shipay), over the existing calls of biz.Shipay: Execute authenticates for the order and
 * keeps what the later calls need (charge, status, cancel, pending payments, e-mailed link).
 */
using System;
using System.Threading.Tasks;
using jalriren.entities;

namespace jalriren.services.core.Shipay
{
    /// <summary>The order, its Shipay authentication and the payment asked for.</summary>
    public class ShipayExecucao
    {
        public ShipayApi Shipay { get; set; }
        public jalriren.entities.Pedido Pedido { get; set; }
        public decimal Valor { get; set; }
        public string Wallet { get; set; }
        public string Cpf { get; set; }
    }

    /// <summary>A status query of the Shipay payment "ShipayId" of an execution.</summary>
    public class ShipayConsulta
    {
        public string ShipayId { get; set; }
        public ShipayExecucao Execucao { get; set; }
    }

    public class Services
    {
        public async Task<ShipayExecucao> Execute(string codPedido, decimal valor, string wallet, string cpf = null)
        {
            var pedido = jalriren.biz.Pedido.Get(codPedido);
            var codFilial = pedido?.Filial?.Codigo ?? jalriren.biz.Config.Get().Filial?.Codigo;
            var shipay = await jalriren.biz.Shipay.GetAuthShipay(codPedido, codFilial);

            return new ShipayExecucao
            {
                Shipay = shipay,
                Pedido = pedido,
                Valor = valor,
                Wallet = wallet,
                Cpf = cpf
            };
        }

        public Task<ShipayResult> GerarPagamento(ShipayExecucao execucao)
        {
            return jalriren.biz.Shipay.ExecuteOrder(execucao.Shipay, execucao.Pedido, execucao.Valor, execucao.Wallet, execucao.Cpf);
        }

        public bool EnviarEmail(string email, string linkPagamento)
        {
            return jalriren.biz.Shipay.SendEmail("Link de Pagamento", email, linkPagamento);
        }

        public Task<ShipayConsulta> ConsultaStatus(string shipayId, ShipayExecucao execucao)
        {
            return Task.FromResult(new ShipayConsulta { ShipayId = shipayId, Execucao = execucao });
        }

        public Task<ShipayStatusResult> GetStatus(string order_id, string codPedido, decimal valor, string wallet, ShipayConsulta consulta)
        {
            return jalriren.biz.Shipay.GetStatus(order_id, consulta.ShipayId, consulta.Execucao.Shipay, consulta.Execucao.Pedido, valor, wallet);
        }

        /// <summary>Cancels the order's pending Shipay charge (its order id is the pending one's).</summary>
        public Task CancelarIgnorarPagamento(string codPedido, ShipayExecucao execucao)
        {
            var pedido = execucao.Pedido;
            var pendente = jalriren.biz.Interface.CreateShipay().GetPaysPendente(pedido?.Numero ?? codPedido, pedido?.Filial?.Codigo);
            return jalriren.biz.Shipay.CancelIgnoredOrder(execucao.Shipay, pendente?.OrderID, codPedido);
        }

        public async Task<object> GetPendentesPay(string codPedido, ShipayExecucao execucao)
        {
            var resolvido = await jalriren.biz.Shipay.ResolvePayPendente(execucao.Pedido);
            return new { shipay = resolvido.Item1, status = resolvido.Item2 };
        }
    }
}
