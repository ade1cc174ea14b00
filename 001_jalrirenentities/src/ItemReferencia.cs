using System;
using System.Runtime.Serialization.Formatters;

namespace jalriren.entities
{
	/// <summary>
	/// Classe ItemReferencia
	/// </summary>
	[Serializable()]
	public class ItemReferencia
	{
		#region Propriedades	

		/// <summary>
		/// Referencia do itens no banco de dados do NorvaRel
		/// </summary>
		public string REFNFE { get; set; }

		/// <summary>
		/// Código da filial
		/// </summary>
		public string CodigoFilial { get; set; }

		/// <summary>
		/// Número do pedido de origem
		/// </summary>
		public string TicketOrigem { get; set; }

		/// <summary>
		/// Código de Barra do Produto
		/// </summary>
		public string CodigoBarra { get; set; }	

		#endregion
	}
}
