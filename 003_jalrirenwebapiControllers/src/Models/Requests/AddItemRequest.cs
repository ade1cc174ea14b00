using System;

namespace jalriren.webapi.Models.Requests
{
    /// <summary>
    /// Corpo das chamadas Pedido/AddItem, DeleteItem e SetQtty do coletor.
    /// </summary>
    public class AddItemRequest
    {
        public string Codigo { get; set; }
        public Guid? idPedido { get; set; }
        public Guid? itemID { get; set; }
        public string Filial { get; set; }
        public string Terminal { get; set; }
        public bool Inclusao { get; set; }
        public int Qtty { get; set; }
    }
}
