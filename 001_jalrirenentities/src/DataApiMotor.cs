/*
 * Gathers Marca, an MvFilial, an MvCliente, CodFormaPgto, Desconto and an MvItens into one object;
 * nothing is validated or defaulted.
 */
namespace jalriren.entities
{
	public class DataApiMotor
	{
		public string Marca
		{
			get;
			set;
		}

		public MvFilial Filial
		{
			get;
			set;
		}

		public MvCliente Cliente
		{
			get;
			set;
		}

		public string CodFormaPgto
		{
			get;
			set;
		}

		public decimal Desconto
		{
			get;
			set;
		}

		public MvItens Itens
		{
			get;
			set;
		}
	}
}
