/*
 * Pairs a Saida with an ItemEntrada through two virtual navigation properties.
 */
namespace jalriren.entities
{
	public class ItemSaidaOrigem
	{
		public virtual Saida Saida
		{
			get;
			set;
		}

		public virtual ItemEntrada ItemEntrada
		{
			get;
			set;
		}
	}
}
