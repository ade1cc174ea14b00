using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Descontos do motor de promoção gravados para um pedido: o do pedido e os de cada produto.
    /// </summary>
    public class MotorPromocaoDados
    {
        public string Pedido { get; set; }
        public string CodigoFilial { get; set; }
        public decimal Desconto { get; set; }
        public string IDPromocao { get; set; }
        public List<MotorPromocaoDadosProduto> Produtos { get; set; }
    }
}
