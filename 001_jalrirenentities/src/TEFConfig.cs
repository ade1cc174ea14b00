/*
 * Holds one flag, Ativo, which is false until set.
 */
namespace jalriren.entities
{
	public class TEFConfig
	{
		public bool Ativo { get; set; }
	}
}
