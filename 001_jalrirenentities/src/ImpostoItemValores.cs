/*
 * Carries per-item tax figures as settable properties, with no logic joining them. TaxaImposto,
 * ValorImposto and BaseImposto are decimal, while Imposto keeps its rates as float.
 */
namespace jalriren.entities;

public class ImpostoItemValores
{
	public string Codigo
	{
		get;
		set;
	}

	public string NomeImposto
	{
		get;
		set;
	}

	public string ItemImpressao
	{
		get;
		set;
	}

	public int SubItemTamanho
	{
		get;
		set;
	}

	public int IDImposto
	{
		get;
		set;
	}

	public decimal TaxaImposto
	{
		get;
		set;
	}

	public int Incidencia
	{
		get;
		set;
	}

	/// <summary>
	/// Nothing here derives this value from BaseImposto and TaxaImposto, so callers must keep the
	/// three consistent.
	/// </summary>
	public decimal ValorImposto
	{
		get;
		set;
	}

	public decimal BaseImposto
	{
		get;
		set;
	}
}
