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
    }
}
