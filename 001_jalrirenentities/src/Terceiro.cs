/*
 * Groups a code, two names, CNPJ and InscricaoEstadual strings with an Endereco reference, which
 * stays null until set.
 */
namespace jalriren.entities;

public class Terceiro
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

	public string RazaoSocial
	{
		get;
		set;
	}

	public string CNPJ
	{
		get;
		set;
	}

	public string InscricaoEstadual
	{
		get;
		set;
	}

	public Endereco Endereco
	{
		get;
		set;
	}
}
