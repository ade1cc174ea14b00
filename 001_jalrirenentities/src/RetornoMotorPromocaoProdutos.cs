/*
 * Plain property holder with no logic: a Produto string, an idPromocao string, and a value kept
 * both as the Valor string and the ValorProduto decimal.
 */
using System.Data.SqlClient;

namespace jalriren.entities
{
	public class RetornoMotorPromocaoProdutos
	{
		public string Produto
		{
			get;
			set;
		}

		public string Valor
		{
			get;
			set;
		}

		public decimal ValorProduto
		{
			get;
			set;
		}

		public string idPromocao
		{
			get;
			set;
		}
	}
}
