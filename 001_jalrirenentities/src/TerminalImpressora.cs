/*
 * Associates a Terminal reference with three string properties; nothing is initialized or checked.
 */
namespace jalriren.entities
{
	public class TerminalImpressora
	{
		public Terminal Terminal { get; set; }

		public string Impressora { get; set; }

		public string CodigoImpressora { get; set; }

		public string Aplicacao { get; set; }
	}
}
