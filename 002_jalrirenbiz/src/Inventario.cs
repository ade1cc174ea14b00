/*
 * Builds and saves inventory counts for one branch, on top of the data layer returned by
 * Interface. Get loads the header and then takes its items from one of two sources, chosen by
 * Config.IsNativo. Save first calls Delete to remove stored items, then recomputes the total,
 * writes the header and each item, and reloads through Get. PrepareNewItem adds a product's
 * colors, with their sizes, to an inventory in memory. When those colors are already listed, it
 * increments a size quantity through AddQuantidade instead.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;
using System.Linq;
using System.Linq.Expressions;
using jalriren.nativedata;

namespace jalriren.biz
{
	/// <summary>
	/// Business object for Inventario
	/// </summary>
	public static class Inventario
	{
		/// <summary>
		/// Looks the header up by code and by branch name rather than by branch code. It returns
		/// null when no header is found, and in that case no items are loaded.
		/// </summary>
		public static jalriren.entities.Inventario Get(string codigo, string codigoFilial)
		{
            var biz = Interface.CreateInventario();
            var filial = jalriren.biz.Filial.Get(codigoFilial);

			var p = biz.Get(codigo, filial.Nome);
			if (p != null)
			{
				p.Filial = filial;
                // The native source finds items by the header Id; the other source finds them by
                // code and branch name.
                if (Config.IsNativo)
                {
                    p.IndicaNativo = true;
                    p.Itens = GetItensByInventario(p.Id);
                }
                else
                {
                    p.IndicaNativo = false;
                    p.Itens = GetItens(codigo, filial.Nome);
                }
			}

			return p;
		}

        /// <summary>
        /// Takes the same filters as Count, so a caller can page with skip and take and use Count
        /// for the total.
        /// </summary>
        public static List<jalriren.entities.Inventario> GetAll(string chaves, string codigo, string filial, string descricao, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take)
        {
            var biz = Interface.CreateInventario();
            var list = biz.GetAll(chaves, codigo, filial, descricao, emissaoDe, emissaoAte, sortExpression, skip, take);

            return list;
        }

        public static List<jalriren.entities.Movimentacao> GetMovimentacoes(jalriren.entities.Inventario inventario)
        {
            var biz = Interface.CreateInventario();
            return biz.GetMovimentacoes(inventario);
        }

        public static List<jalriren.entities.Setor> GetAllSetor()
        {
            var biz = Interface.CreateEntidadeAuxiliar();
            var list = biz.GetAllSetor();
            return list;
        }

        public static int Count(string chaves, string codigo, string filial, string descricao, DateTime? emissaoDe, DateTime? emissaoAte)
        {
            var biz = Interface.CreateInventario();
            var total = biz.Count(chaves, codigo, filial, descricao, emissaoDe, emissaoAte);
            return total;
        }

        public static List<ItemInventario> GetItens(string codigo, string filial)
        {
            var biz = Interface.CreateInventario();
            return biz.GetItens(codigo, filial);
        }

        public static List<ItemInventario> GetItensByInventario(Guid id)
        {
            var biz = Interface.CreateInventario();
            return biz.GetItensByInventario(id);
        }

        /// <summary>
        /// Returns a freshly reloaded object, not the instance passed in.
        /// </summary>
        public static entities.Inventario Save(entities.Inventario item)
        {
            var biz = Interface.CreateInventario();
            if (item.Itens == null)
                item.Itens = new List<ItemInventario>();

            // Delete runs before the header is written because, outside native mode, it compares
            // against the stored copy read through Get.
            Delete(item.Itens, item);
            // The header total is the sum of the item quantities; for example, items of 3 and 5
            // give 8.
            item.Quantidade = item.Itens.Sum(a => a.Quantidade);

            biz.Save(item);
            // Items are written after the header, each pointing back at the saved header.
            Save(item.Itens, item);
            item = Get(item.Codigo, item.Filial.Codigo);

            return item;
        }

        /// <summary>
        /// Sets each item's back-reference before writing it.
        /// </summary>
        private static void Save(List<ItemInventario> list, entities.Inventario inventario)
        {
            var biz = Interface.CreateInventario();
            foreach (var item in list)
            {
                item.Inventario = inventario;
                biz.SaveItemInventario(item);
            }
        }

        public static void Save(ItemInventario item)
        {
            var biz = Interface.CreateInventario();
            biz.SaveItemInventario(item);
        }

        public static void Delete(List<ItemInventario> itens, entities.Inventario inventario)
        {
            // In native mode every stored item of the inventory is removed, and the later Save
            // writes the full list again.
            if (Config.IsNativo)
            {
                var biz = Interface.CreateInventario();
                biz.DeleteItemByInventario(inventario);
            }
            else
            {
                // When nothing is stored yet, an empty header stands in, so nothing is deleted.
                var i = Get(inventario.Codigo, inventario.Filial.Codigo) ?? new entities.Inventario();
                if (i.Itens == null) i.Itens = new List<ItemInventario>();

                foreach (var item in i.Itens)
                {
                    // An item counts as kept when the new list has the same product code and color
                    // code; only stored items without such a match are deleted.
                    var x = itens.Where(a => a.Produto.Codigo == item.Produto.Codigo && a.CorProduto.Codigo == item.CorProduto.Codigo).Count();
                    if (x == 0)
                        Delete(item);
                }
            }
        }

        public static void Delete(ItemInventario item)
        {
            var biz = Interface.CreateInventario();
            biz.DeleteItem(item);
        }

        /// <summary>
        /// Changes and returns the same inventario instance and writes nothing to storage.
        /// </summary>
        public static entities.Inventario PrepareNewItem(entities.Inventario inventario, string codigoProduto, string codigoBarra)
        {
            var add = false;
            entities.Produto produto = Produto.Get(codigoProduto);
            // Both failures raise BusinessException, and nothing in the inventory has been changed
            // yet.
            if (produto != null && !produto.Ativo) throw new BusinessException("Produto está inativo");
            if (produto == null) throw new BusinessException("Produto não pôde ser encontrado.");
            if (codigoBarra != null) produto.CodigosBarras.Add(Produto.GetCodigoBarra(codigoBarra));

            if (inventario.Itens == null)
                inventario.Itens = new List<ItemInventario>();

            // With a barcode, only the color it belongs to is considered; when gtin is null, every
            // color of the product is considered and sizes start at zero.
            CodigoBarra gtin = Produto.GetCodigoBarra(codigoBarra);
            foreach (var corProduto in produto.CoresProdutos)
            {
                if (gtin != null && (gtin.Produto.Codigo != produto.Codigo || gtin.CorProduto.Codigo != corProduto.Codigo))
                    continue;

                // A color already present in the list is skipped here, and its count is raised
                // later through AddQuantidade.
                if (!inventario.Itens.Any(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo == corProduto.Codigo))
                {
                    add = true;
                    var item = new ItemInventario
                                   {
                                       Inventario = inventario.Clone(),
                                       Produto = produto,
                                       CorProduto = corProduto,
                                       Tamanhos = new List<TamanhoInventario>()
                                   };

                    // The item's copy of the header carries no item list.
                    item.Inventario.Itens = null;
                    // A scan counts one unit on the item; otherwise the item quantity is left at
                    // its default.
                    if (gtin != null)
                        item.Quantidade = 1;

                    if (Config.IsNativo)
                    {
                        // One size entry is created per size of the product's grade. The size
                        // whose position matches the barcode's size, for the barcode's color,
                        // starts at 1 and the rest start at 0. Native mode also stores the SKU id
                        // looked up by product, color and position.
                        if (item.Tamanhos.Count == 0)
                        {
                            foreach (var grade in produto.Grade.Tamanhos)
                            {
                                item.Tamanhos.Add(new TamanhoInventario
                                {
                                    Tamanho = grade,
                                    SkuId = Produto.GetSkubyId(produto.Codigo, corProduto.Codigo, grade.Posicao.ToString()),
                                    Quantidade = gtin != null && gtin.Tamanho.Posicao == grade.Posicao && (corProduto.Codigo == gtin.CorProduto.Codigo) ? 1 : 0
                                });
                            }
                        }
                    }
                    else
                    {
                        if (item.Tamanhos.Count == 0)
                        {
                            foreach (var grade in produto.Grade.Tamanhos)
                            {
                                item.Tamanhos.Add(new TamanhoInventario
                                {
                                    Tamanho = grade,
                                    Quantidade = gtin != null && gtin.Tamanho.Posicao == grade.Posicao && (corProduto.Codigo == gtin.CorProduto.Codigo) ? 1 : 0
                                });
                            }
                        }
                    }

                    inventario.Itens.Add(item);
                }
            }

            // This runs only when no new color was added, for example on a second scan of the same
            // barcode.
            if (!add)
                AddQuantidade(inventario, codigoProduto, produto);

            return inventario;
        }

        /// <summary>
        /// Uses the first barcode in produto.CodigosBarras to pick the color and the size position.
        /// It adds one to that size and one to the item total. Nothing changes when there is no
        /// barcode, or when no item or size matches.
        /// </summary>
        private static void AddQuantidade(entities.Inventario inventario, string codigoProduto, entities.Produto produto)
        {
            var config = Config.Get();

            if (produto.CodigosBarras.Count > 0 && produto.CodigosBarras[0] != null)
            {
                var item = inventario.Itens.Where(a => a.Produto.Codigo == codigoProduto && a.CorProduto.Codigo == produto.CodigosBarras[0].CorProduto.Codigo).FirstOrDefault();
                if (item != null)
                {
                    var tamanho = item.Tamanhos.Where(a => a.Tamanho.Posicao == produto.CodigosBarras[0].Tamanho.Posicao).FirstOrDefault();
                    if (tamanho != null)
                    {
                        tamanho.Quantidade++;
                        item.Quantidade++;
                    }
                }
            }
        }
    }
}
