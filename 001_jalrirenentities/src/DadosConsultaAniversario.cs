/*
 * Carries three settable strings, mpID, CPF and Marca, with no logic.
 */
namespace jalriren.entities
{
	public class DadosConsultaAniversario
	{
		public string mpID
		{
			get;
			set;
		}

		public string CPF
		{
			get;
			set;
		}

		public string Marca
		{
			get;
			set;
		}
	}
}
