using System;

namespace jalriren.entities
{
	/// <summary>
	/// Classe de entities Preco  
	/// </summary>
	[Serializable()]
	public class Preco
	{
		public Guid ID { get; set; }

		public string Produto { get; set; }

		public string CorProduto { get; set; }

		public virtual TabelaPreco TabelaPreco { get; set; }

		public decimal Preco1 { get; set; }
		public decimal Preco2 { get; set; }
		public decimal Preco3 { get; set; }
		public decimal Preco4 { get; set; }

		public string Ponteiro { get; set; }
		/// <summary>
		/// Discounts are double while prices are decimal, so applying one to a price needs an
		/// explicit cast, since C# converts neither implicitly.
		/// </summary>
		public double LimiteDesconto { get; set; }
		public double PromocaoDesconto { get; set; }

		/// <summary>
		/// Each colour of the product with its price per size in this table.
		/// </summary>
		public System.Collections.Generic.List<extended.Cor> Cores { get; set; }

	}
}
