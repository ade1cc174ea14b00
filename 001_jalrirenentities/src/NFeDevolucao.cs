/*
 * A plain record of string, date and identifier fields with no logic.
 */
using System;

namespace jalriren.entities
{
	public class NFeDevolucao
	{
		public string Ticket
		{
			get;
			set;
		}

		public string CodigoFilial
		{
			get;
			set;
		}

		public DateTime DataVenda
		{
			get;
			set;
		}

		public string Item
		{
			get;
			set;
		}

		/// <summary>
		/// Both Guid fields are nullable, so either identifier can be absent.
		/// </summary>
		public Guid? ItemID
		{
			get;
			set;
		}

		public Guid? NotaFiscalID
		{
			get;
			set;
		}

		/// <summary>
		/// This is an int, not a bool, so it can hold values other than zero and one.
		/// </summary>
		public int PendenteEmissao
		{
			get;
			set;
		}
	}
}
