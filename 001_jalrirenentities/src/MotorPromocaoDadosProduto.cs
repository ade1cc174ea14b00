namespace jalriren.entities
{
    /// <summary>
    /// Desconto do motor de promoção dado a um produto (código de barras) do pedido.
    /// </summary>
    public class MotorPromocaoDadosProduto
    {
        public string CodigoBarra { get; set; }
        public decimal Desconto { get; set; }
        public string IDPromocao { get; set; }
    }
}
