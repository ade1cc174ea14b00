/*
 * Pairs a Tamanho reference with an integer quantity; Tamanho stays null until a caller sets it.
 */
namespace jalriren.entities
{
	public class TamanhoReserva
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
