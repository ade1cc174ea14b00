/*
 * Plain data holder grouping a Tamanho with its stock quantity, barcode and linked EstoqueProduto
 * and EstoqueFilial lists.
 */
namespace jalriren.entities
{
	public class EstoqueTamanho
	{
		public Tamanho Tamanho { get; set; }

		public int Quantidade { get; set; }

		public string CodigoBarra { get; set; }

		public System.Collections.Generic.List<EstoqueProduto> EstoqueProduto { get; set; }

		/// <summary>
		/// Starts as an empty list so entries can be added without a null check, unlike
		/// EstoqueProduto, which stays null until assigned.
		/// </summary>
		public System.Collections.Generic.List<extended.EstoqueFilial> Filiais { get; set; } = new System.Collections.Generic.List<extended.EstoqueFilial>();
	}
}
