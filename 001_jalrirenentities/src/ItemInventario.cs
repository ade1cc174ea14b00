/*
 * Represents one line of an Inventario, tying a Produto, CorProduto and SkuId to a quantity and
 * its TamanhoInventario entries.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
	public class ItemInventario
	{
		public Guid Id { get; set; }

		public virtual Inventario Inventario { get; set; }

		public virtual Produto Produto { get; set; }

		public virtual CorProduto CorProduto { get; set; }

		public int Quantidade { get; set; }

		/// <summary>
		/// Not initialized, so it stays null until assigned.
		/// </summary>
		public List<TamanhoInventario> Tamanhos { get; set; }

		public Guid SkuId { get; set; }
	}
}
