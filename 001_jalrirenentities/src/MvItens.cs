/*
 * Wraps one list of MvLojaPedidoProduto; the list starts null.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
	public class MvItens
	{
		public List<MvLojaPedidoProduto> LojaPedidoProduto
		{
			get;
			set;
		}
	}
}
