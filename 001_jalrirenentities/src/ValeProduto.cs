/*
 * Holds the data of one ValeProduto as settable properties with no logic; Filial and Cliente
 * appear both as references and as separate code and name strings.
 */
using System;

namespace jalriren.entities {
	public class ValeProduto
	{
		public ValeProduto()
		{
		}

		public ValeProduto(string pedido, string numeroCartao, double valorOriginal)
		{
		}

		public string Pedido { get; set; }

		public string Id { get; set; }

		public string Identificador { get; set; }

		public string NovoIdentificador { get; set; }

		public string NumeroCartao { get; set; }

		public double ValorOriginal { get; set; }

		public double ValorEmAberto { get; set; }

		public double ValorAbater { get; set; }

		public DateTime Emissao { get; set; }

		public DateTime Vencimento { get; set; }

		/// <summary>
		/// Nothing in this class keeps Filial in step with CodigoFilial and NomeFilial, or Cliente
		/// with CodigoCliente and NomeCliente.
		/// </summary>
		public virtual Filial Filial { get; set; }

		public virtual Cliente Cliente { get; set; }

		public string Mensagem { get; set; }

		public string NomeCliente { get; set; }

		public string CodigoCliente { get; set; }

		public string CodigoFilial { get; set; }

		public string NomeFilial { get; set; }
	}
}
