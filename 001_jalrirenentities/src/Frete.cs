/*
 * Carries freight data as four independent values: a decimal amount, an integer delivery time, a
 * type text and extra data text. There is no validation and no derived field.
 */
namespace jalriren.entities;

public class Frete
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private decimal valorFrete;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int tempoEntrega;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string tipoFrete;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string dadosAdicionais;

	public decimal ValorFrete
	{
		get
		{
			return valorFrete;
		}
		set
		{
			valorFrete = value;
		}
	}

	public int TempoEntrega
	{
		get
		{
			return tempoEntrega;
		}
		set
		{
			tempoEntrega = value;
		}
	}

	public string TipoFrete
	{
		get
		{
			return tipoFrete;
		}
		set
		{
			tipoFrete = value;
		}
	}

	public string DadosAdicionais
	{
		get
		{
			return dadosAdicionais;
		}
		set
		{
			dadosAdicionais = value;
		}
	}

	/// <summary>
	/// Leaves ValorFrete and TempoEntrega at zero and both strings null until set.
	/// </summary>
	public Frete()
	{
	}
}
