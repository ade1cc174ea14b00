/*
 * A static business-layer facade over stock queries. Each method asks Interface.CreateEstoque for
 * a new stock data object and returns its result unchanged, with three exceptions. The two
 * color-and-branch methods filter the branch list in memory by color prefix. The GetDisponivel
 * overload that takes a CodigoBarra reads quantities from the objects attached to the barcode and
 * never calls the data layer. No state is kept between calls, so the methods can be called in any
 * order.
 */
using System;
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;
using System.Linq;

namespace jalriren.biz
{
	public static class Estoque
	{
		public static List<EstoqueProduto> GetAll()
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAll();

			return entity;
		}

		public static List<EstoqueProduto> GetAll(string produto)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAll(produto);

			return entity;
		}

		/// <summary>
		/// Returns the stock rows for one product restricted to the given branch code, as the data
		/// layer filters them.
		/// </summary>
		public static List<EstoqueProduto> GetAllByFilial(string produto, string filial)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAllByFilial(produto, filial);

			return entity;
		}

        /// <summary>
        /// Narrows the branch stock list by color prefix, ignoring case and outer spaces on both
        /// sides. For example, cor " Az" becomes "az" and keeps rows whose Cor is "AZUL " because
        /// "azul" starts with "az". A null or blank cor returns the whole branch list unfiltered.
        /// </summary>
        public static List<EstoqueProduto> GetAllByCorAndFilial(string produto, string cor, string filial)
        {
            var data = Interface.CreateEstoque();
            var lista = data.GetAllByFilial(produto, filial);

            if (!string.IsNullOrWhiteSpace(cor))
            {
                cor = cor.ToLower().Trim();
                lista = lista.Where(x => x.Cor.ToLower().Trim().StartsWith(cor)).ToList();
            }

            return lista;
        }

		public static List<EstoqueProduto> GetAll(string produto, string cor)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAll(produto, cor);

			return entity;
		}

		/// <summary>
		/// Returns the available stock rows for a product, as the data layer determines
		/// availability.
		/// </summary>
		public static List<EstoqueProduto> GetAllDisponivel(string produto)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAllDisponivel(produto);

			return entity;
		}

		public static List<EstoqueProduto> GetAll(string produto, System.DateTime? dataMovimentacao)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAll(produto, dataMovimentacao);

			return entity;
		}

		public static List<EstoqueProduto> GetTransitoEstoque(string produto)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetTransitoEstoque(produto);

			return entity;
		}

		public static List<EstoqueProduto> GetTransitoEstoqueByFilial(string produto, string filial)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetTransitoEstoqueByFilial(produto, filial);

			return entity;
		}

        /// <summary>
        /// Applies the same prefix rule as GetAllByCorAndFilial, but to in-transit stock for the
        /// branch instead of on-hand stock.
        /// </summary>
        public static List<EstoqueProduto> GetTransitoEstoqueByCorAndFilial(string produto, string cor, string filial)
        {
            var data = Interface.CreateEstoque();
            var lista = data.GetTransitoEstoqueByFilial(produto, filial);

            if (!string.IsNullOrWhiteSpace(cor))
            {
                cor = cor.ToLower().Trim();
                lista = lista.Where(x => x.Cor.ToLower().Trim().StartsWith(cor)).ToList();
            }

            return lista;
        }

		/// <summary>
		/// Returns a single entity taken from the two-argument GetAllDisponivel of the data layer,
		/// not a list.
		/// </summary>
		public static EstoqueProduto GetDisponivel(string produto, string cor)
		{
			var data = Interface.CreateEstoque();
			var entity = data.GetAllDisponivel(produto, cor);

			return entity;
		}

		/// <summary>
		/// Returns the available quantity for one product, color and size position, as computed by
		/// the data layer.
		/// </summary>
		public static int GetDisponivel(string produto, string cor, int posicao)
		{
			var data = Interface.CreateEstoque();
			var retorno = data.GetDisponivel(produto, cor, posicao);

			return retorno;
		}

		public static int GetDisponivel(string codigoBarra)
		{
			var data = Interface.CreateEstoque();
			var retorno = data.GetDisponivel(codigoBarra);

			return retorno;
		}

		/// <summary>
		/// Uses the first stock entry whose CorProduto equals cor exactly, then the first size
		/// entry whose Tamanho.Posicao equals tamanho converted by ToInt32. Either lookup finding
		/// nothing returns 0. For example, cor "01" and tamanho "3" return the Quantidade of the
		/// size entry with Posicao 3 under color "01".
		/// </summary>
		public static int GetDisponivel(CodigoBarra barra, string cor, string tamanho)
		{
			var filtroCor = barra.Produto.Estoques.Where(a => a.CorProduto == cor).ToList();
			var estoqueCor = filtroCor.FirstOrDefault();
			if (estoqueCor == null) return 0;
            
			var filtroTamanho = estoqueCor.EstoqueTamanhos.Where(a => a.Tamanho.Posicao == tamanho.ToInt32()).ToList();
            var estoqueTamanho = filtroTamanho.FirstOrDefault();
            if (estoqueTamanho == null) return 0;

            return estoqueTamanho.Quantidade;
		}
	}
}
