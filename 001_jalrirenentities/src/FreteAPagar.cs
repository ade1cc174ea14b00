/*
 * Holds two unchecked text values, a type and a description, behind plain get-set properties.
 */
namespace jalriren.entities
{
	public class FreteAPagar
	{
		private string tipo;

		public string Tipo 
		{
		   get { return tipo; }
		   set { tipo = value; }
		}

		private string descricao;

		public string Descricao 
		{
		   get { return descricao; }
		   set { descricao = value; }
		}

	}
}
