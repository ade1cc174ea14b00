using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Produto/cor de uma consignação com as quantidades por tamanho.
    /// </summary>
    public class ConsignacaoItem
    {
        public Produto Produto { get; set; }
        public CorProduto CorProduto { get; set; }
        public decimal Preco { get; set; }
        public int Quantidade { get; set; }
        public decimal Valor { get; set; }
        public List<TamanhoConsignacao> Tamanhos { get; set; }
    }
}
