/*
 * Business-layer access to products, built as static methods. Each method asks the Interface
 * factory for a data object (IProduto, IGrade or IEntidadeAuxiliar) on every call and forwards its
 * arguments to it. Several methods then fill in the returned product with colors, stock, transit
 * items and grade sizes. The stock searches first turn a barcode into a product code and color
 * name, and the list search then removes duplicate rows and loads stock for each row. No state is
 * kept between calls.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

using jalriren.data;
using jalriren.entities;
using jalriren.libvloja;
using Entities = jalriren.entities;

#endregion 

namespace jalriren.biz
{
	public static class Produto
	{
		/// <summary>
		/// Returns null when the data layer finds nothing. Otherwise it fills in the photo, colors,
		/// all stock rows and the grade sizes, so the loaded product must have a non-null Grade.
		/// </summary>
		public static Entities.Produto Get(string codigo)
		{
			IProduto produto = Interface.CreateProduto();
			Entities.Produto entities = produto.Get(codigo);

			if (entities != null)
			{
				// Falls back to the separate image lookup only when the stored URL is null, empty
				// or whitespace.
				if (string.IsNullOrWhiteSpace(entities.UrlFoto))
					entities.UrlFoto = GetUrlImagem(entities.ID);

				// Always an empty list, so callers such as GetByCodigoProdutoOrCodigoBarra can add
				// the barcode they matched.
				entities.CodigosBarras = new List<Entities.CodigoBarra>();
				entities.CoresProdutos = GetCores(entities.Codigo);
				entities.Estoques = Estoque.GetAll(entities.Codigo);
				entities.Grade.Tamanhos = GetTamanhos(entities.Grade.Codigo);
			}
			return entities;
		}

		public static List<Entities.Produto> GetByReferencia(string codigo)
		{
			IProduto produto = Interface.CreateProduto();
			List<Entities.Produto> lstProduto = produto.GetByReferencia(codigo);
			return lstProduto;
		}

		public static List<Entities.Produto> GetByReferenciaFabricante(string codigo)
		{
			IProduto produto = Interface.CreateProduto();
			List<Entities.Produto> lstProduto = produto.GetByReferenciaFabricante(codigo);

			return lstProduto;
		}

		/// <summary>
		/// Resolves the three codes to a SKU Guid through the data layer.
		/// </summary>
		public static Guid GetSkubyId(string produto, string variante, string posicao)
		{
			IProduto pproduto = Interface.CreateProduto();
			return pproduto.GetSku(produto, variante, posicao);
		}

		public static List<Entities.TipoProduto> GetAllTipoProduto()
		{
			IProduto produto = Interface.CreateProduto();
			return produto.GetAllTipoProduto();
		}		

		public static List<Entities.Variacao> GetAllVariacao()
		{
			IProduto produto = Interface.CreateProduto();
			return produto.GetAllVariacao();
		}

		/// <summary>
		/// Makes the same data call as GetAllTipoProduto.
		/// </summary>
		public static List<Entities.TipoProduto> GetTipoProduto()
		{
			IProduto produto = Interface.CreateProduto();
			return produto.GetAllTipoProduto();
		}

		public static List<Entities.EtiquetaProduto> GetProdutoImpressaoEtiqueta(string romaneio,
																				 bool estoque,
																				 string tabelapreco,
																				 string nomeproduto,
																				 string codigobarra,
																				 string quantidade,
																				 DateTime? periodoiniciotroca,
																				 DateTime? periodofimtroca,
																				 string filial,
																				 string referencia,
																				 string tipoproduto,
																				 string variacao)
		{
			IProduto produto = Interface.CreateProduto();
			return produto.GetProdutoImpressaoEtiqueta(romaneio,
													   estoque,
													   tabelapreco,
													   nomeproduto,
													   codigobarra,
													   quantidade,
													   periodoiniciotroca,
													   periodofimtroca,
													   filial,
													   referencia,
													   tipoproduto, variacao);
		}

		/// <summary>
		/// With false it delegates to Get(codigo). With true it loads only available stock, and it
		/// keeps UrlFoto and CodigosBarras exactly as the data layer returned them.
		/// </summary>
		public static Entities.Produto Get(string codigo, bool estoqueDisponivel)
		{
			if (!estoqueDisponivel)
				return Get(codigo);
			else
			{
				IProduto produto = Interface.CreateProduto();
				Entities.Produto entities = produto.Get(codigo);

				if (entities != null)
				{
					entities.CoresProdutos = GetCores(entities.Codigo);
					entities.Estoques = Estoque.GetAllDisponivel(entities.Codigo);					
					entities.Grade.Tamanhos = GetTamanhos(entities.Grade.Codigo);
				}
				return entities;
			}
		}

		/// <summary>
		/// Loads the product with colors, all stock, transit items and sizes. If nothing is found
		/// and transito is 3, it retries once with 2. For example, GetEstoque("X", "01", 3) with no
		/// row becomes GetEstoque("X", "01", 2), and a miss there returns null.
		/// </summary>
		public static Entities.Produto GetEstoque(string codigo, string filial, int transito)
		{
			IProduto produto = Interface.CreateProduto();
			Entities.Produto entities = produto.GetEstoque(codigo, filial, transito);

			if (entities != null)
			{
				entities.CoresProdutos = GetCores(entities.Codigo);				
				entities.Estoques = Estoque.GetAll(entities.Codigo);
				entities.Transitos = Transito.GetItensTransito(entities.Codigo);				
				entities.Grade.Tamanhos = GetTamanhos(entities.Grade.Codigo);    
			}
			else if (transito == 3)
				return GetEstoque(codigo, filial, 2);
			return entities;
		}

		/// <summary>
		/// Passes every filter plus sort, skip and take to the data layer unchanged.
		/// </summary>
		public static List<Entities.Produto> GetAll(string chaves,
												   string codigo,
												   string nome,
												   string tipo,
												   string grupo,
												   string subgrupo,
												   string colecao,
												   string linha,
												   string grife,
												   string fabricante,
												   bool? revenda,
												   string codigoBarra,
												   string cor,
												   string filial,
												   string sortexpression,
												   int skip,
												   int take)
		{
			IProduto produto = Interface.CreateProduto();
			List<Entities.Produto> produtos = produto.GetAll(chaves,
														   codigo,
														   nome,
														   tipo,
														   grupo,
														   subgrupo,
														   colecao,
														   linha,
														   grife,
														   fabricante,
														   revenda,
														   codigoBarra,
														   cor,
														   filial,
														   sortexpression,
														   skip,
														   take);
			return produtos;
		}

		/// <summary>
		/// Paged stock search. It normalizes the branch, resolves a barcode, queries, removes
		/// duplicate product and branch rows, then loads stock and transit data for each row that
		/// remains.
		/// </summary>
		public static List<Entities.Produto> GetAllEstoque(string chaves,
														   string codigo,
														   string nome,
														   string tipo,
														   string grupo,
														   string subgrupo,
														   string colecao,
														   string linha,
														   string grife,
														   string fabricante,
														   bool? revenda,
														   string codigoBarra,
														   string cor,
														   string filial,
														   int transito,
														   string sortexpression,
														   int skip,
														   int take)
		{
			IProduto produto = Interface.CreateProduto();
			// Whatever the caller passed is replaced with 3. CountEstoque and CountQtdPecasEstoque
			// do the same.
			transito = 3;
			// May replace the requested branch with the store's own code; see CheckFilial.
			filial = CheckFilial(filial);
			// An unknown barcode returns an empty list without running the search.
			if (!string.IsNullOrEmpty(codigoBarra))
			{
				Entities.CodigoBarra campos = GetCodigoBarra(codigoBarra);

				if (campos != null)
				{
					// The product code and color name taken from the barcode override chaves and
					// cor. The raw codigoBarra is still passed on as well.
					chaves = campos.Produto.Codigo;
					cor = campos.CorProduto.Nome;
				}
				else
					return new List<Entities.Produto>();
			}

			List<Entities.Produto> produtos = produto.GetAllEstoque(chaves,
													   codigo,
													   nome,
													   tipo,
													   grupo,
													   subgrupo,
													   colecao,
													   linha,
													   grife,
													   fabricante,
													   revenda,
													   codigoBarra,
													   cor,
													   filial,
													   transito,
													   sortexpression,
													   skip,
													   take);

			// Keeps the first row for each product code and branch code, then sorts by code
			// descending. For example, rows (A,01), (A,01), (A,02), (B,01) become (B,01), (A,01),
			// (A,02).
			produtos = produtos.GroupBy(x => new { x.Codigo, Filial = x.Filial.Codigo })
						.Select(x => x.First())
						.OrderByDescending(x => x.Codigo)
						.ToList();

			foreach (Entities.Produto item in produtos)
			{
				// Makes three more lookups per row, filtered by the color (which a barcode may
				// have supplied) and by that row's branch.
				item.Estoques = Estoque.GetAllByCorAndFilial(item.Codigo, cor, item.Filial.Codigo);
				item.Transitos = Transito.GetItensTransitoByCorAndFilial(item.Codigo, cor, item.Filial.Codigo);
				item.EstoquesTransito = Estoque.GetTransitoEstoqueByCorAndFilial(item.Codigo, cor, item.Filial.Codigo);
			}

			return produtos;
		}

		private static List<Entities.EstoqueProduto> SumTransitoProduto(Entities.Produto produto)
		{
			if (produto.Estoques.Count > 0)
			{
			}
			return null;
		}

		/// <summary>
		/// Forwards to the data layer's consumable-data query.
		/// </summary>
		public static Entities.ConsumivelSefaz GetConsumivelDados(string produto)
		{
			IProduto pproduto = Interface.CreateProduto();
			return pproduto.GetQueryConsumivelDados(produto);
		}

		/// <summary>
		/// Uses the same filters as GetAll without sort or paging, so the count is not limited by
		/// skip and take.
		/// </summary>
		public static int Count(string chaves,
												   string codigo,
												   string nome,
												   string tipo,
												   string grupo,
												   string subgrupo,
												   string colecao,
												   string linha,
												   string grife,
												   string fabricante,
												   bool? revenda,
												   string codigoBarra,
												   string cor,
												   string filial)
		{
			IProduto produto = Interface.CreateProduto();
			int count = produto.Count(chaves,
												   codigo,
												   nome,
												   tipo,
												   grupo,
												   subgrupo,
												   colecao,
												   linha,
												   grife,
												   fabricante,
												   revenda,
												   codigoBarra,
												   cor,
												   filial);
			return count;
		}

		/// <summary>
		/// Forces transito to 3 and resolves the barcode the same way GetAllEstoque does, and
		/// returns 0 for an unknown barcode. Unlike GetAllEstoque, filial is passed as received.
		/// </summary>
		public static int CountEstoque(string chaves,
												   string codigo,
												   string nome,
												   string tipo,
												   string grupo,
												   string subgrupo,
												   string colecao,
												   string linha,
												   string grife,
												   string fabricante,
												   bool? revenda,
												   string codigoBarra,
												   string cor,
												   string filial,
												   int transito)
		{
			transito = 3;
			IProduto produto = Interface.CreateProduto();
			if (!String.IsNullOrEmpty(codigoBarra))
			{
				Entities.CodigoBarra campos = GetCodigoBarra(codigoBarra);

				if (campos != null)
				{
					chaves = campos.Produto.Codigo;
					cor = campos.CorProduto.Nome;
				}
				else
					return 0;
			}

			int count = produto.CountEstoque(chaves,
												   codigo,
												   nome,
												   tipo,
												   grupo,
												   subgrupo,
												   colecao,
												   linha,
												   grife,
												   fabricante,
												   revenda,
												   codigoBarra,
												   cor,
												   filial,
												   transito);
			return count;
		}
		/// <summary>
		/// An unknown barcode does not stop the query here. It runs with the original chaves and
		/// cor, and the data layer's dictionary is returned as is.
		/// </summary>
		public static Dictionary<object, object> CountQtdPecasEstoque(string chaves,
																	  string codigo,
																	  string nome,
																	  string tipo,
																	  string grupo,
																	  string subgrupo,
																	  string colecao,
																	  string linha,
																	  string grife,
																	  string fabricante,
																	  bool? revenda,
																	  string codigoBarra,
																	  string cor,
																	  string filial,
																	  int transito)
		{
			transito = 3;
			IProduto produto = Interface.CreateProduto();
			if (!String.IsNullOrEmpty(codigoBarra))
			{
				Entities.CodigoBarra campos = GetCodigoBarra(codigoBarra);
				if (campos != null)
				{
					chaves = campos.Produto.Codigo;
					cor = campos.CorProduto.Nome;
				}
			}
			Dictionary<object, object> dic = produto.CountQtdPecasEstoque(chaves,
												   codigo,
												   nome,
												   tipo,
												   grupo,
												   subgrupo,
												   colecao,
												   linha,
												   grife,
												   fabricante,
												   revenda,
												   codigoBarra,
												   cor,
												   filial,
												   transito);
			return dic;
		}

		/// <summary>
		/// Forwards directly to the data layer, as do the barcode and image lookups below.
		/// </summary>
		public static List<Entities.CorProduto> GetCores(string codigoProduto)
		{
			IProduto produto = Interface.CreateProduto();
			List<Entities.CorProduto> cores = produto.GetCores(codigoProduto);
			return cores;
		}

		public static string GetUrlImagem(Guid idProduto)
		{
			IProduto produto = Interface.CreateProduto();
			return produto.GetUrlImagem(idProduto);
		}

		public static List<Entities.CodigoBarra> GetCodigosBarras(string codigoProduto)
		{
			IProduto produto = Interface.CreateProduto();
			List<Entities.CodigoBarra> barras = produto.GetCodigosBarras(codigoProduto);
			return barras;
		}

		/// <summary>
		/// Finds one barcode record from a size, a color and a product code.
		/// </summary>
		public static Entities.CodigoBarra GetCodigosBarras(string tamanho, string cor, string produto)
		{
			IProduto pproduto = Interface.CreateProduto();
			return pproduto.GetCodigosBarras(tamanho, cor, produto);
		}

		public static List<Entities.Tamanho> GetTamanhos(string codigoGrade)
		{
			IGrade grade = Interface.CreateGrade();
			List<Entities.Tamanho> tamanhos = grade.Get(codigoGrade);
			return tamanhos;
		}

		public static Entities.CodigoBarra GetCodigoBarra(string codigoBarra)
		{
			IProduto produto = Interface.CreateProduto();
			Entities.CodigoBarra barra = produto.GetCodigoBarra(codigoBarra);
			return barra;
		}

		/// <summary>
		/// Uses a separate data-layer query from GetCodigoBarra; GetAllItemsConsulta relies on this
		/// one.
		/// </summary>
		public static Entities.CodigoBarra GetCodigoBarraConsulta(string codigoBarra)
		{
			IProduto produto = Interface.CreateProduto();
			Entities.CodigoBarra barra = produto.GetCodigoBarraConsulta(codigoBarra);
			return barra;
		}

		/// <summary>
		/// Tries, in order, the product code, then the manufacturer reference, then a barcode. It
		/// throws "Produto não encontrado" when the barcode is unknown or its product cannot be
		/// loaded.
		/// </summary>
		public static Entities.Produto GetByCodigoProdutoOrCodigoBarra(string codigo)
		{
			Entities.Produto item = Get(codigo);

			if (item != null)
				return item;
            else
            {
                // Takes the first match when several products share the reference. Products from
                // this branch are returned without the extra loading that Get does.
                Entities.Produto prodFabricante = GetByReferenciaFabricante(codigo).FirstOrDefault();

                if (prodFabricante != null)
                    return prodFabricante;
                else
                {
                    Entities.CodigoBarra objCodigoBarra = GetCodigoBarra(codigo);

                    if (objCodigoBarra == null)
                        throw new Exception("Produto não encontrado");

                    // A barcode without a product passes a null code to Get.
                    Entities.Produto itemByCodigoBarra = Get(objCodigoBarra.Produto?.Codigo);

                    if (item == null && itemByCodigoBarra == null)
                        throw new Exception("Produto não encontrado");

                    // Works because Get always starts with an empty barcode list, so the returned
                    // product lists only the barcode that was scanned.
                    itemByCodigoBarra.CodigosBarras.Add(objCodigoBarra);

                    return itemByCodigoBarra;
                }

            }
		}
		public static Dictionary<object, object> GetVendasChart(string produto, int ano)
		{
			IProduto prod = Interface.CreateProduto();
			Dictionary<object, object> dicVendas = prod.GetVendasChart(produto, ano);
			return dicVendas;
		}

		/// <summary>
		/// Changes each item in place and returns the same list. Every item needs Barra with
		/// Tamanho, CorProduto and Produto set.
		/// </summary>
		public static List<Entities.ItemConsulta> GetAllItemsConsulta(string operacao, List<Entities.ItemConsulta> itensConsulta)
		{
			IProduto prod = Interface.CreateProduto();

			foreach (Entities.ItemConsulta item in itensConsulta)
			{
				// Finds the barcode from the size position, color code and product code, then
				// keeps only its code.
				item.Barra.Codigo = prod.GetCodigosBarras(item.Barra.Tamanho.Posicao.ToString(),
																 item.Barra.CorProduto.Codigo,
																 item.Barra.Produto.Codigo).Codigo;

				// Replaces Barra with the consultation record, and the steps below read from this
				// new object.
				item.Barra = GetCodigoBarraConsulta(item.Barra.Codigo);
				item.Disponivel = Estoque.GetDisponivel(item.Barra.Codigo);

				// Any failure while looking up the price is ignored, and Preco keeps whatever
				// value it already had.
				try
				{
					item.Preco = Preco.GetPreco(operacao,
								item.Barra.Codigo);
				}
				catch { }

				// Reloads the full product, including colors, stock and sizes, through Get.
				item.Barra.Produto = Get(item.Barra.Produto.Codigo);
			}
			return itensConsulta;
		}

		/// <summary>
		/// Reads the size setting from the auxiliary entity configuration.
		/// </summary>
		public static int GetTamanhoMaximo()
		{
			IEntidadeAuxiliar entidade = Interface.CreateEntidadeAuxiliar();
			return entidade.GetConfiguraçãoTamanho();
		}

		public static List<Entities.ProdutoVendido> GetProdutosVendido(DateTime? inicio, DateTime? fim, string filial,
		string grife, string colecao, string grupo, string produto, string terminal)
		{
			IProduto prod = Interface.CreateProduto();

			Entities.Config config = Config.Get();

			// A missing or MinValue start date becomes today. A missing end date is passed on as
			// DateTime.MinValue.
			if (inicio == null || inicio == DateTime.MinValue)
				inicio = DateTime.Today;

			if (fim == null)
				fim = DateTime.MinValue;

			Entities.Vendedor vendedor = Vendedor.Get();

			// A manager with GerenteVendaTerminal set, or a non-manager with TerminalVenda set, is
			// limited to the configured terminal, and the caller's terminal is ignored.
			if ((vendedor.IndicaGerente && config.GerenteVendaTerminal) || (!vendedor.IndicaGerente && config.TerminalVenda))
				terminal = config.Terminal.Codigo;

			List<Entities.ProdutoVendido> listVendidos = prod.GetProdutosVendido(inicio.Value, fim.Value, filial, grife, colecao, grupo, produto, terminal);

			// For a non-manager under ControleCego, each total becomes its percentage of the sum.
			// For example, totals 20 and 60 become 25 and 75.
			if ((!vendedor.IndicaGerente && config.ControleCego))
			{
				Double somaTotal = listVendidos.Sum(s => s.Total);

				foreach (Entities.ProdutoVendido prodVendido in listVendidos)
				{
					prodVendido.Total = (prodVendido.Total / somaTotal) * 100;
				}
			}

			return listVendidos;
		}

		/// <summary>
		/// When EstoqueFiliais is off, the store code from the current HTTP context's manager
		/// config replaces the requested branch. When it is on, the argument is returned unchanged.
		/// </summary>
		private static string CheckFilial(string filial)
		{
			IManager manager = Interface.CreateManager(HttpContext.Current);
			Entities.Config conf = Config.Get();

			filial = (!(conf.EstoqueFiliais)) ? manager.Config.CodLoja : filial;

			return filial;
		}
	}
}
