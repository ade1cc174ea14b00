/*
 * Cancellation of an order whose card (TEF) payment was cancelled: confirms the TEF cancellation
 * (zeroes the card payment) and cancels the order.
 */
using System;

namespace jalriren.app.Extensions
{
    public static class Cancelar
    {
        public static ServiceResult CancelarPedido(string id, string pedido, string emissao)
        {
            try
            {
                jalriren.biz.TEFCancel.ConfirmaCancelamentoTEF(id);
                jalriren.biz.Pedido.Cancel(pedido);
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }
    }
}
