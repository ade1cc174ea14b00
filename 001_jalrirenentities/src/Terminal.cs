/*
 * Holds terminal data as settable properties, with no behavior or validation.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
	public class Terminal
	{
		public Guid ID { get; set; }

		public string Codigo { get; set; }

		public string Impressora { get; set; }

		public string CodigoImpressora { get; set; }

		public string IP { get; set; }

		public Guid TipoAcessoTerminal { get; set; }

		/// <summary>
		/// Not initialized here, so it stays null until assigned.
		/// </summary>
		public List<TipoTerminal> TiposTerminal { get; set; }

		public string Descricao { get; set; }

		public string Identificador { get; set; }
	}
}
