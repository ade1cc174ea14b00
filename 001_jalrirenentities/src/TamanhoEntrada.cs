namespace jalriren.entities
{
	/// <summary>
	/// Entry quantity for one size, paired with its limit; both default to zero.
	/// </summary>
	public class TamanhoEntrada
	{
		public Tamanho Tamanho { get; set; }

		public int Quantidade { get; set; }

		public int Limite { get; set; }
	}
}
