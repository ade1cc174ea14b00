/*
 * Pairs a Tamanho reference with an integer quantity; negative or zero quantities are accepted
 * without checks.
 */
namespace jalriren.entities
{
	public class TamanhoConsumivel
	{
		Tamanho tamanho;

		public Tamanho  Tamanho 
		{
		   get { return tamanho; }
		   set { tamanho = value; }
		}

		int quantidade;

		public int Quantidade 
		{
		   get { return quantidade; }
		   set { quantidade = value; }
		}

	}
}
