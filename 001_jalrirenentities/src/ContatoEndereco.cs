/*
 * Plain container of address and contact fields, all text except IDEndereco and Principal, with no
 * validation.
 */
namespace jalriren.entities
{
	public class ContatoEndereco
	{
		public string CodigoContato
		{
			get;
			set;
		}

		public string Contato
		{
			get;
			set;
		}

		public string Descricao
		{
			get;
			set;
		}

		public string Pais
		{
			get;
			set;
		}

		public string CEP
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

		public string Complemento
		{
			get;
			set;
		}

		public string Numero
		{
			get;
			set;
		}

		public string Logradouro
		{
			get;
			set;
		}

		public string UF
		{
			get;
			set;
		}

		public int IDEndereco
		{
			get;
			set;
		}

		public bool Principal
		{
			get;
			set;
		}

		/// <summary>
		/// Only Principal gets a value here: it starts true, so a new instance counts as principal
		/// unless set false.
		/// </summary>
		public ContatoEndereco()
		{
			this.Principal = true;
		}
	}
}
