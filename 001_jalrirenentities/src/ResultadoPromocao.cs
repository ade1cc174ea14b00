using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Item do pedido que satisfez um atributo (1 a 5) de uma regra de promoção, com as regras já aplicadas a ele.
    /// </summary>
    public class ResultadoPromocao
    {
        public MvLojaPedidoProduto pedprod { get; set; }
        public string descricao { get; set; }
        public string valorAtributo { get; set; }
        public string IDRegra { get; set; }
        public List<RegrasUtilizadas> Regras { get; set; }
    }
}
