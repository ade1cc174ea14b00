/*
 * Saves product-voucher queue items and lists those pending order printing for a terminal,
 * delegating to a new IFilaValeProduto data object on each call.
 */
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;
namespace jalriren.biz
{
    public class FilaValeProduto
    {
        public static void Save(jalriren.entities.FilaValeProduto Item)
        {
            IFilaValeProduto _interface = Interface.CreateFilaValeProduto();
            _interface.Save(Item);
        }

        public static System.Collections.Generic.List<jalriren.entities.FilaValeProduto> GetAllImpressaoPedido(string terminal)
        {
            IFilaValeProduto _interface = Interface.CreateFilaValeProduto();
            return _interface.GetAllImpressaoPedido(terminal);
        }
    }
}
