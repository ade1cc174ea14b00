/*
 * Holds one barcode with its product, colour, size, price table, prices and stock lists by size
 * and by branch. Its one method copies the product's manufacturer reference into Referencia,
 * giving null when Produto is null.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class CodigoBarra
    {
        public string Codigo { get; set; }
        public Produto Produto { get; set; }
        public CorProduto CorProduto { get; set; }
        public Tamanho Tamanho { get; set; }
        public Boolean Ativo { get; set; }
        public TabelaPreco TabelaPreco { get; set; }
        public List<CorProduto> Cores { get; set; }
        public List<Tamanho> Tamanhos { get; set; }
        public string Referencia { get; set; }
        public decimal Preco { get; set; }
        public decimal PrecoPromocional { get; set; }
        public decimal PrecoVenda { get; set; }
        public int Sequencia { get; set; }
        public int Qtd { get; set; }
        public List<EstoqueTamanho> Estoques { get; set; }
        public List<extended.EstoqueFilial> EstoqueFilial { get; set; }

        /// <summary>
        /// Fills Referencia with the manufacturer's reference of the barcode's product.
        /// </summary>
        public void BuscarReferencia()
        {
            // Referencia is a plain copy, so after Produto changes it stays stale until this
            // method runs again.
            Referencia = Produto?.ReferenciaFabricante;
        }
    }
}
