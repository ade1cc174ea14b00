/*
 * Price lookups and percentage-discount arithmetic. A price record holds four price levels, Preco1
 * to Preco4, and a Ponteiro string that maps each size position to a level. It also holds a
 * promotional discount percent and a discount limit. Each of GetPreco, GetPrecos and GetDescontos
 * reads the product's PrecoPorCor flag to decide whether to load the per-color record or the
 * product-wide record. GetPrecoInfo and GetPrecoCor combine these lookups to report prices per
 * color.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;

namespace jalriren.biz
{
	public static class Preco
	{
		public static jalriren.entities.Preco Get(string codigoTabelaPreco, string produto)
		{
			var data = Interface.CreatePreco();
			var entity = data.Get(codigoTabelaPreco, produto);

			return entity;
		}

		/// <summary>
		/// Loads the per-color price record for a table, product and color.
		/// </summary>
		public static jalriren.entities.Preco GetPrecoCodigoBarra(string codigoTabelaPreco, string produto, string cor)
		{
			var data = Interface.CreatePreco();
			var entity = data.Get(codigoTabelaPreco, produto, cor);

			return entity;
		}

		public static List<jalriren.entities.Preco> GetAll()
		{
			var data = Interface.CreatePreco();
			var entity = data.GetAll();

			return entity;
		}

		public static List<jalriren.entities.Preco> GetAllByProduto(string produto)
		{
			var data = Interface.CreatePreco();
			var entity = data.GetAllByProduto(produto);

			return entity;
		}

		public static List<jalriren.entities.Preco> GetAllByTabela(string codigoTabelaPreco)
		{
			var data = Interface.CreatePreco();
			var entity = data.GetAllByTabela(codigoTabelaPreco);

			return entity;
		}

		/// <summary>
		/// Resolves the barcode to its product, color and size position and delegates to the
		/// four-argument GetPreco. An unknown barcode yields 0, and no discount is applied here.
		/// </summary>
		public static decimal GetPreco(string codigoTabelaPreco, string codigoBarras)
		{
			jalriren.entities.CodigoBarra entityCodigoBarras = biz.Produto.GetCodigoBarra(codigoBarras);

			if (entityCodigoBarras == null)
				return 0;

			return Preco.GetPreco(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo, entityCodigoBarras.CorProduto.Codigo, entityCodigoBarras.Tamanho.Posicao);
		}

		/// <summary>
		/// Returns tuples of (color code, original price, discounted price, discount percent). When
		/// barra matches codigoBarras ignoring case and outer spaces, it returns at most one tuple,
		/// for the barcode's own color. Otherwise it returns one tuple per color listed by
		/// GetCoresComPreco for the barcode's product, each priced at the barcode's size position.
		/// An unknown barcode gives an empty list in both modes.
		/// </summary>
		public static List<Tuple<string, decimal, decimal, decimal>> GetPrecoInfo(string codigoTabelaPreco, string codigoBarras, string barra)
		{
			jalriren.entities.CodigoBarra entityCodigoBarras = biz.Produto.GetCodigoBarra(codigoBarras);
			var listaPrecos = new List<Tuple<string, decimal, decimal, decimal>>();

			if (barra.ToUpper().Trim() == codigoBarras.ToUpper().Trim())
			{
				if (entityCodigoBarras != null)
				{
					var listaDescontos = Preco.GetDescontos(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo, entityCodigoBarras.CorProduto.Codigo);
					var descontoPercentual = Convert.ToDecimal(listaDescontos[0]);
					var precoOriginal = Preco.GetPreco(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo, entityCodigoBarras.CorProduto.Codigo, entityCodigoBarras.Tamanho.Posicao);
					// For example, a price of 100 with a 10 percent discount gives 100 * (1 -
					// 0.10) = 90.
					var precoDescontado = precoOriginal * (1 - (descontoPercentual / 100));

					listaPrecos.Add(new Tuple<string, decimal, decimal, decimal>(entityCodigoBarras.CorProduto.Codigo, precoOriginal, precoDescontado, descontoPercentual));
				}

				return listaPrecos;
			}

			if (entityCodigoBarras != null)
			{
				var listaCores = Preco.GetCoresComPreco(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo);

				foreach (var cor in listaCores)
				{
					var descontoPercentual = 0.0m;
					var listaDescontos = Preco.GetDescontos(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo, cor);

					descontoPercentual = Convert.ToDecimal(listaDescontos[0]);

					var precoOriginal = Preco.GetPreco(codigoTabelaPreco, entityCodigoBarras.Produto.Codigo, cor, entityCodigoBarras.Tamanho.Posicao);
					var vlrDesconto = 0.0m;

					// A zero percent leaves vlrDesconto at 0, so the result equals the original
					// price. For example, 80 at 25 percent gives vlrDesconto 20 and a discounted
					// price of 60.
					if (descontoPercentual != 0)
						vlrDesconto = (precoOriginal * descontoPercentual) / 100;

					var precoDescontado = precoOriginal - vlrDesconto;

					listaPrecos.Add(new Tuple<string, decimal, decimal, decimal>(cor, precoOriginal, precoDescontado, descontoPercentual));
				}

				return listaPrecos;
			}

			return new List<Tuple<string, decimal, decimal, decimal>>();
		}

		public static List<string> GetCoresComPreco(string codigoTabelaPreco, string produto)
		{
			var data = Interface.CreatePreco();
			var entity = data.GetCoresComPreco(codigoTabelaPreco, produto);

			return entity;
		}

		/// <summary>
		/// Builds a map from each color code in the product's CoresProdutos to a level-1 price,
		/// using GetDescontos and GetPrecos for each color. A product that is not found gives an
		/// empty map.
		/// </summary>
		public static Dictionary<string, decimal> GetPrecoCor(string codigoTabelaPreco, string produto)
		{
			var lista = new Dictionary<string, decimal>();
			var entity = biz.Produto.Get(produto);

			if (entity != null)
				foreach (var x in entity.CoresProdutos)
				{
					var listaDescontos = Preco.GetDescontos(codigoTabelaPreco, entity.Codigo, x.Codigo);
					var desconto = Convert.ToDecimal(listaDescontos[0]);

					var listaPrecos = Preco.GetPrecos(codigoTabelaPreco, entity.Codigo, x.Codigo);
					var preco1 = listaPrecos[0];
					var preco1C = preco1 * (1 - (desconto / 100));

					lista.Add(x.Codigo, preco1C);
				}

			return lista;
		}

		/// <summary>
		/// Buscar o preco pelo tamanho
		/// </summary>
		/// <param name="codigoTabelaPreco">Tabela de preco</param>
		/// <param name="codigoProduto">Codigo do produto</param>
		/// <param name="codigoCorProduto">Codigo cor do produto</param>
		/// <param name="posicao">Posicao do tamanho do produto</param>
		/// <returns>Retorna o preco do produto conforme tamanho</returns>
		public static decimal GetPreco(string codigoTabelaPreco, string codigoProduto, string codigoCorProduto, int posicao)
		{
			var data = Interface.CreatePreco();
			var dataProduto = Interface.CreateProduto();
			var entity = new jalriren.entities.Preco();
			var entityProduto = dataProduto.Get(codigoProduto);

			// Because of PrecoPorCor, codigoCorProduto is ignored for products priced
			// product-wide.
			if (entityProduto.PrecoPorCor)
				entity = data.Get(codigoTabelaPreco, codigoProduto, codigoCorProduto);
			else
				entity = biz.Preco.Get(codigoTabelaPreco, codigoProduto);

			if (entity == null)
			{
				return 0;
			}

			// Ponteiro is read by 1-based size position. A blank Ponteiro, or a position beyond
			// its length, falls back to level "1". For example, Ponteiro "1123" with posicao 3
			// reads '2' and returns Preco2, while posicao 5 exceeds the length 4 and returns
			// Preco1. Any character other than 1, 2 or 3 selects Preco4.
			var valorAlvo = (string.IsNullOrWhiteSpace(entity.Ponteiro) || entity.Ponteiro.Length < posicao) ? "1" : entity.Ponteiro.Substring(posicao - 1, 1);

			if (valorAlvo == "1")
				return entity.Preco1;

			if (valorAlvo == "2")
				return entity.Preco2;

			if (valorAlvo == "3")
				return entity.Preco3;

			return entity.Preco4;
		}

		/// <summary>
		/// Buscar os preços 1, 2, 3, e 4 sem desconto e com
		/// </summary>
		public static List<decimal> GetPrecos(string codigoTabelaPreco, string codigoProduto, string codigoCorProduto)
		{
			// Returns the four price levels with the promotional percent already subtracted from
			// each.
			var data = Interface.CreatePreco();
			var dataProduto = Interface.CreateProduto();
			var listaDescontos = biz.Preco.GetDescontos(codigoTabelaPreco, codigoProduto, codigoCorProduto);
			var desconto = Convert.ToDecimal(listaDescontos[0]);
			var entity = new jalriren.entities.Preco();
			var entityProduto = dataProduto.Get(codigoProduto);

			if (entityProduto.PrecoPorCor)
				entity = data.Get(codigoTabelaPreco, codigoProduto, codigoCorProduto);
			else
				entity = data.Get(codigoTabelaPreco, codigoProduto);

			// Index 0 to 3 hold levels 1 to 4. All four stay at zero when no price record is
			// found.
			var precos = new List<decimal> { 0.0m, 0.0m, 0.0m, 0.0m };

			if (entity != null)
			{
				precos[0] = entity.Preco1;
				precos[1] = entity.Preco2;
				precos[2] = entity.Preco3;
				precos[3] = entity.Preco4;
			}

			if (desconto != 0)
			{
				// For example, 200 at 15 percent becomes 200 - (200 * 15 / 100) = 170.
				precos[0] = precos[0] - ((precos[0] * desconto) / 100);
				precos[1] = precos[1] - ((precos[1] * desconto) / 100);
				precos[2] = precos[2] - ((precos[2] * desconto) / 100);
				precos[3] = precos[3] - ((precos[3] * desconto) / 100);
			}

			return precos;
		}

		/// <summary>
		/// Buscar os descontos % e limite de desconto
		/// </summary>
		public static List<double> GetDescontos(string codigoTabelaPreco, string codigoProduto, string codigoCorProduto)
		{
			// Index 0 holds the promotional discount percent and index 1 the discount limit.
			var data = Interface.CreatePreco();
			var dataProduto = Interface.CreateProduto();
			var entity = new jalriren.entities.Preco();
			var entityProduto = dataProduto.Get(codigoProduto);

			if (entityProduto.PrecoPorCor)
				entity = data.Get(codigoTabelaPreco, codigoProduto, codigoCorProduto);
			else
				entity = data.Get(codigoTabelaPreco, codigoProduto);

			// The list always has two elements, defaulting to zero when no record is found, so
			// callers can read index 0 without a length check.
			var descontos = new List<double> { 0.0d, 0.0d };

			if (entity != null)
			{
				descontos[0] = entity.PromocaoDesconto;
				descontos[1] = entity.LimiteDesconto;
			}

			return descontos;
		}
	}
}
