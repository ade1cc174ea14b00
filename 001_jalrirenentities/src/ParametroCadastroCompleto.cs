/*
 * Holds one boolean flag and one string as plain properties; the flag defaults to false and the
 * string to null, with no checks.
 */
namespace jalriren.entities
{
	public class ParametroCadastroCompleto
	{
		private bool cadastroGeraCredito;

		public bool CadastroGeraCredito 
		{
		   get { return cadastroGeraCredito; }
		   set { cadastroGeraCredito = value; }
		}

		private string camposCadastroCompletoCliente;

		public string CamposCadastroCompletoCliente 
		{
		   get { return camposCadastroCompletoCliente; }
		   set { camposCadastroCompletoCliente = value; }
		}

	}
}
