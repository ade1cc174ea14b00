/*
 * Plain container of six string properties with no validation; every value, including Peso, is
 * kept as text.
 */
namespace jalriren.entities
{
	public class ConsumivelSefaz
	{
		public string Unidade
		{
			get;
			set;
		}

		public string Peso
		{
			get;
			set;
		}

		public string TributIcms
		{
			get;
			set;
		}

		public string ClassificacaoFiscal
		{
			get;
			set;
		}

		public string CFOP
		{
			get;
			set;
		}

		public string Subgrupo
		{
			get;
			set;
		}

		public ConsumivelSefaz()
		{
		}
	}
}
