/*
 * Records a discount applied to one order, with its origin branch code, order number, date and
 * customer CPF, linked to a promotion only through the IdPromocao Guid.
 */
using System;
using jalriren.entities;

namespace jalriren.entities
{
    public class SyncMotorPromocaoPedido
    {
        public Guid Id { get; set; }
        public  String Codigo_Filial_Origem { get; set; }
        public  String Pedido { get; set; }
        public Decimal Desconto { get; set; }
        public Guid IdPromocao { get; set; }
        public  DateTime DataPedido { get; set; }
        public  String ClienteCPF { get; set; }
    }
}
