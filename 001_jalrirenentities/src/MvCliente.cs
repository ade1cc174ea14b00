/*
 * Holds a client's fields as settable properties, almost all strings; only PfPj and the two dates
 * have other types, and no property checks its value.
 */
using System;

namespace jalriren.entities
{
	public class MvCliente
	{
		public string CodigoCliente
		{
			get;
			set;
		}

		public string CPF
		{
			get;
			set;
		}

		public string ClienteVarejo
		{
			get;
			set;
		}

		public string Endereco
		{
			get;
			set;
		}

		public string Bairro
		{
			get;
			set;
		}

		public bool PfPj
		{
			get;
			set;
		}

		public string Cidade
		{
			get;
			set;
		}

		public string Filial
		{
			get;
			set;
		}

		public string Cep
		{
			get;
			set;
		}

		/// <summary>
		/// Non-nullable, so an unset value reads as DateTime.MinValue, not null.
		/// </summary>
		public DateTime Cadastramento
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so it stays null until set.
		/// </summary>
		public DateTime? Aniversario
		{
			get;
			set;
		}

		public string Ddd
		{
			get;
			set;
		}

		public string Sexo
		{
			get;
			set;
		}

		public string Uf
		{
			get;
			set;
		}

		public string Pais
		{
			get;
			set;
		}

		public string Email
		{
			get;
			set;
		}

		public string Celular
		{
			get;
			set;
		}
	}
}
