/*
 * Order operations for the app. Each method creates a new nativedata.DataApp.Pedido, hands its
 * arguments to the method of the same name and returns that result unchanged, so no state is kept
 * between calls.
 */
using System;

namespace jalriren.biz.AppData
{
    public class Pedido
    {
        public jalriren.entities.Pedido Get(Guid id)
        {
            return new nativedata.DataApp.Pedido().Get(id);
        }

        public Guid OpenOrder(string codLoja, string terminal)
        {
            return new nativedata.DataApp.Pedido().OpenOrder(codLoja, terminal);
        }

        /// <summary>
        /// The add flag is passed through untouched, and its effect is decided in the data layer's
        /// AddItem.
        /// </summary>
        public Guid AddItem(Guid idPedido, Guid idProduto, string codLoja, string terminal, bool add)
        {
            return new nativedata.DataApp.Pedido().AddItem(idPedido, idProduto, codLoja, terminal, add);
        }

        public void DeleteItem(Guid idPedido, Guid idItem)
        {
            new nativedata.DataApp.Pedido().DeleteItem(idPedido, idItem);
        }

        public void SetQtty(Guid idItem, Guid idPedido, int qtty)
        {
            new nativedata.DataApp.Pedido().SetQtty(idItem, idPedido, qtty);
        }
    }
}
