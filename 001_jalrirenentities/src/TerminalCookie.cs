/*
 * Pairs a terminal's code and identifier as two plain settable strings.
 */
namespace jalriren.entities
{
	public class TerminalCookie
	{
		public string Codigo { get; set; }

		public string Identificador { get; set; }
	}
}
