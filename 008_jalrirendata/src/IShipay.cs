/*
 * Declares storage and status calls for jalriren.entities.Shipay records, named with the full
 * namespace in every signature. Records are addressed by strings such as idShipay, idOrderShipay,
 * pedido and codigofilial, and AddLogShipay stores a request and response pair with a
 * StatusLogShipay.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.data
{
    public interface IShipay
    {
        jalriren.entities.Shipay Add(jalriren.entities.Shipay shipay);
        void CancelarShipay(string idShipay, string idOrderShipay, string idPedido);
        void AddLogShipay(string request, string response, string codigofilial, string pedido, StatusLogShipay statusProcesso, string idShipay);
        /// <summary>
        /// Returns a single Shipay, while GetShipayByTicket returns a list.
        /// </summary>
        jalriren.entities.Shipay GetPaysPendente(string pedido, string codigofilial);
        void CancelIgnoredOrder(string idOrderShipay, string pedido);
        void CloseTransection(jalriren.entities.Shipay shipay);

        bool ChecksShiPayPayment(string pedido, string filialOrigem);
        List<jalriren.entities.Shipay> GetShipayByTicket(string ticket);
    }
}
