namespace jalriren.entities;

/// <summary>
/// Freight quote: a price, a delivery time as a whole number, a freight type, and optional extra
/// details as free text.
/// </summary>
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
			return default(decimal);
		}
		set
		{
		}
	}

	/// <summary>
	/// An int holds whole units only, so fractional delivery times cannot be stored.
	/// </summary>
	public int TempoEntrega
	{
		get
		{
			return 0;
		}
		set
		{
		}
	}

	public string TipoFrete
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public string DadosAdicionais
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public Frete()
	{
	}
}
