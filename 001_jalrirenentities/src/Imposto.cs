/*
 * Holds an integer code, a name and two float rate values.
 */
namespace jalriren.entities;

public class Imposto
{
	public int Codigo
	{
		get;
		set;
	}

	public string Nome
	{
		get;
		set;
	}

	public float Aliquota
	{
		get;
		set;
	}

	public float ReducaoAliquota
	{
		get;
		set;
	}
}
