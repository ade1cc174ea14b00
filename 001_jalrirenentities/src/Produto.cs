using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Plain entity with no logic of its own; the empty constructor leaves every list and reference
    /// null, so callers must create CoresProdutos, Estoques, Precos and the rest before adding to
    /// them.
    /// </summary>
    public class Produto
    {
        /// <summary>
        /// ID
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// Código do produto
        /// </summary>
        public string Codigo { get; set; }

        /// <summary>
        /// Unidade
        /// </summary>
        public string Unidade { get; set; }

        /// <summary>
        /// Nome
        /// </summary>
        public string Nome { get; set; }

        /// <summary>
        /// Tipo
        /// </summary>
        public string Tipo { get; set; }

        /// <summary>
        /// Grupo
        /// </summary>
        public string Grupo { get; set; }

        /// <summary>
        /// Subgrupo
        /// </summary>
        public string Subgrupo { get; set; }

        /// <summary>
        /// Coleção
        /// </summary>
        public Colecao Colecao { get; set; }

        /// <summary>
        /// Linha
        /// </summary>
        public string Linha { get; set; }

        /// <summary>
        /// Grife
        /// </summary>
        public string Grife { get; set; }

        /// <summary>
        /// Fabricante
        /// </summary>
        public string Fabricante { get; set; }

        /// <summary>
        /// Referência Fabricante
        /// </summary>
        public string ReferenciaFabricante { get; set; }

        /// <summary>
        /// Revenda
        /// </summary>
        public bool? Revenda { get; set; }

        /// <summary>
        /// Preco por cor
        /// </summary>
        public bool PrecoPorCor { get; set; } = true;

        /// <summary>
        /// Preco por tamanho
        /// </summary>
        public bool PrecoPorTamanho { get; set; } = true;

        /// <summary>
        /// Ponteiro
        /// </summary>
        public string Ponteiro { get; set; }

        /// <summary>
        /// Url da foto
        /// </summary>
        public string UrlFoto { get; set; }

        /// <summary>
        /// Cores
        /// </summary>
        public virtual List<CorProduto> CoresProdutos { get; set; }

        /// <summary>
        /// Estoques
        /// </summary>
        public virtual List<EstoqueProduto> Estoques { get; set; }

        /// <summary>
        /// Estoques em trânsito
        /// </summary>
        public virtual List<EstoqueProduto> EstoquesTransito { get; set; }

        /// <summary>
        /// Tamanhos
        /// </summary>
        public virtual List<EstoqueProduto> Tamanhos { get; set; }

        /// <summary>
        /// Transitos
        /// </summary>
        public virtual List<ItemTransito> Transitos { get; set; }

        /// <summary>
        /// Codigo de barra
        /// </summary>
        public virtual List<CodigoBarra> CodigosBarras { get; set; }

        /// <summary>
        /// Precos
        /// </summary>
        public virtual List<Preco> Precos { get; set; }

        /// <summary>
        /// Grade
        /// </summary>
        public virtual Grade Grade { get; set; }

        /// <summary>
        /// Filial
        /// </summary>
        public virtual Filial Filial { get; set; }

        /// <summary>
        /// Consumivel Sefaz
        /// </summary>
        public virtual ConsumivelSefaz ConsumivelSefaz { get; set; }

        /// <summary>
        /// Se o produto está ativo
        /// </summary>
        public bool Ativo { get; set; } = true;

        /// <summary>
        /// Total em estoque
        /// </summary>
        public double TotalEstoque { get; set; }


        /// <summary>
        /// Alíquota de ICMS
        /// </summary>
        public double Aliquota { get; set; }

        /// <summary>
        /// Construtor para Produto
        /// </summary>
        public Produto()
        {
        }

        /// <summary>
        /// The product's colours as lines of its size grid (goods in); filled by GetGradeMatrix.
        /// </summary>
        public virtual List<ItemCompra> Cores { get; set; }

        /// <summary>The product has a size grid.</summary>
        public bool PossuiTamanho { get { return Grade?.Tamanhos?.Count > 0; } }

        /// <summary>Its quantities are kept size by size (a grid of more than one size).</summary>
        public bool ControlaTamanho { get { return Grade?.Tamanhos?.Count > 1; } }

        /// <summary>Lot control of the product (0: none).</summary>
        public int IdControleLote { get; set; }

        /// <summary>
        /// Fills Cores: one line for each colour of the product, with a size of the grid for each size.
        /// </summary>
        public void GetGradeMatrix()
        {
            Cores = new List<ItemCompra>();
            foreach (CorProduto cor in CoresProdutos ?? new List<CorProduto>())
            {
                ItemCompra linha = New(nameof(Cores));
                linha.CorProduto = cor;
                Cores.Add(linha);
            }
        }

        /// <summary>
        /// A new, empty element of the named list of the product (Cores: a colour line with the grid's sizes
        /// and a quantity of each to count).
        /// </summary>
        public ItemCompra New(string lista)
        {
            if (lista != nameof(Cores))
                throw new ArgumentException("Lista desconhecida: " + lista, nameof(lista));
            var linha = new ItemCompra { Tamanhos = new List<TamanhoCompra>(), Quantidades = new List<Quantidade>() };
            foreach (Tamanho tamanho in Grade?.Tamanhos ?? new List<Tamanho>())
            {
                linha.Tamanhos.Add(new TamanhoCompra { Tamanho = tamanho, Quantidades = new List<Quantidade>() });
                linha.Quantidades.Add(new Quantidade { Tamanho = tamanho, EntradaSaida = EntradaSaida.Entrada, Ativo = true });
            }
            // Without a grid the count has one quantity with no size yet.
            if (linha.Quantidades.Count == 0)
                linha.Quantidades.Add(new Quantidade { EntradaSaida = EntradaSaida.Entrada, Ativo = true });
            return linha;
        }

        /// <summary>Data the goods-in screen keeps with the product and hands on to its colour lines.</summary>
        public string DAD { get; set; }
    }
}
