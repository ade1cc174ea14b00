/*
 * Plain container of auto-properties with no logic; two pairs of lists share an element type each.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
	public class ConferenciaCega
	{
		public Filial Filial
		{
			get;
			set;
		}

		public string LancamentoCaixa
		{
			get;
			set;
		}

		public string Terminal
		{
			get;
			set;
		}

		public string Vendedor
		{
			get;
			set;
		}

		public List<Pagamento> Pagamentos
		{
			get;
			set;
		}

		public List<Pagamento> EmCaixa
		{
			get;
			set;
		}

		public List<LancamentoCaixa> Lancamentos
		{
			get;
			set;
		}

		public List<LancamentoCaixa> LancamentosEmCaixa
		{
			get;
			set;
		}

		/// <summary>
		/// Initializes nothing, so all four lists start null and callers must assign them before
		/// adding.
		/// </summary>
		public ConferenciaCega()
		{
		}
	}
}
