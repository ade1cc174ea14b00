/*
 * Plain data holder pairing a string code with a name.
 */
namespace jalriren.entities;

public class Colecao
{
	public string Codigo
	{
		get;
		set;
	}

	public string Nome
	{
		get;
		set;
	}
}
