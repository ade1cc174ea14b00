/*
 * Plain container of auto-properties holding amounts, piece counts and a vendedor reference, with
 * no computation between them.
 */
namespace jalriren.entities
{
	public class Consolidado
	{
		public string Ticket
		{
			get;
			set;
		}

		public string Pedido
		{
			get;
			set;
		}

		public decimal Total
		{
			get;
			set;
		}

		public decimal TotalCompra
		{
			get;
			set;
		}

		public decimal Desconto
		{
			get;
			set;
		}

		public int Pecas
		{
			get;
			set;
		}

		public int PecasTroca
		{
			get;
			set;
		}

		/// <summary>
		/// Virtual, so a subclass may override it.
		/// </summary>
		public virtual Vendedor Vendedor
		{
			get;
			set;
		}

		public Consolidado()
		{
		}
	}
}
