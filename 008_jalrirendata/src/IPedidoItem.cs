/*
 * Declares item operations for an order. Cancel, CancelItemGrippon and UpdateItem address items by
 * int position, while GetNextItem returns a string. The parameterless InsertItem and RemoveItem
 * take no item, so they depend on the settable Item property or other held state.
 */
using jalriren.entities;

namespace jalriren.data
{
    public interface IPedidoItem
    {
        IPedidoProduto Item { get; set; }       
        void Cancel(int pItem);
        void CancelItemGrippon(int pItem);
        string GetNextItem();                
        bool InsertItem();
        bool InsertItem(bool pTroca);
        bool InsertItem(bool pTroca, bool brinde);        
        void RemoveItem();
        void UpdateItem(int item, string produto, int quantidade, double percentualDesconto, decimal precoUnitario, decimal descontoUnitario);
        Pedido UpdateItem(Pedido pedido, ItemPedido itemPedido);
    }
}
