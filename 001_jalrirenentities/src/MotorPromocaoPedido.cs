using System;

namespace jalriren.entities
{
    /// <summary>
    /// Promoção aplicada a um pedido, com o desconto concedido.
    /// </summary>
    public class MotorPromocaoPedido
    {
        public Guid IdPromocao { get; set; }
        public string Filial { get; set; }
        public int Pedido { get; set; }
        public decimal Desconto { get; set; }
        public bool Cancelado { get; set; }
        public DateTime Data { get; set; }
        public string CPF { get; set; }
    }
}
