/*
 * A plain settings record with an integer code, a sale type, a double discount and an inactive
 * flag.
 */
namespace jalriren.entities
{
	public class LojaOperacaoCliente
	{
		public int OperacaodeVenda
		{
			get;
			set;
		}

		public string TipoVenda
		{
			get;
			set;
		}

		public double DescontoVenda
		{
			get;
			set;
		}

		public bool Inativo
		{
			get;
			set;
		}
	}
}
