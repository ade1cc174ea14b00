/*
 * Holds an MvFilial's fields as settable strings plus a nested MvRedeLojas; no property validates
 * or defaults its value.
 */
namespace jalriren.entities
{
	public class MvFilial
	{
		public string CodigoFilial
		{
			get;
			set;
		}

		public string Filial
		{
			get;
			set;
		}

		public string Endereco
		{
			get;
			set;
		}

		public string Cep
		{
			get;
			set;
		}

		public string Bairro
		{
			get;
			set;
		}

		public string Cidade
		{
			get;
			set;
		}

		public string Uf
		{
			get;
			set;
		}

		public string RazaoSocial
		{
			get;
			set;
		}

		public string Cnpj
		{
			get;
			set;
		}

		public string Apelido
		{
			get;
			set;
		}

		public string Regiao
		{
			get;
			set;
		}

		/// <summary>
		/// Null until assigned, so callers must check it before reading its members.
		/// </summary>
		public MvRedeLojas RedeLojas
		{
			get;
			set;
		}
	}
}
