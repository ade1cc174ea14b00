/*
 * A plain data holder with two string fields and one boolean flag.
 */
namespace jalriren.entities
{
	public class FormaPGTO
	{
		public string Nome
		{
			get;
			set;
		}

		public string Codigo
		{
			get;
			set;
		}

		public bool NFe
		{
			get;
			set;
		}
	}
}
