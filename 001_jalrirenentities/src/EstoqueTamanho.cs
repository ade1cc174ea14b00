namespace jalriren.entities
{
	/// <summary>
	/// Pairs one size with a stock count for that size; nothing here keeps the count from going
	/// negative.
	/// </summary>
	public class EstoqueTamanho
	{
		public Tamanho Tamanho { get; set; }

		public int Quantidade { get; set; }
	}
}
