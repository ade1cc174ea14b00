using System;

namespace jalriren.entities;

/// <summary>
/// Queue entry for a notification about a NotaFiscal, tied to the Terminal and Filial involved.
/// Tipo is nullable, so an entry can exist without a notification type.
/// </summary>
public class FilaNotificacaoNotaFiscal
{
	/// <summary>
	/// Each backing field is hidden from the debugger so that only the matching public property
	/// shows, not both.
	/// </summary>
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Guid id;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private NotaFiscal notaFiscal;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Terminal terminal;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private Filial filial;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private DateTime data;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string motivo;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private int status;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool visualizada;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private string numeroModeloFiscal;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private NotificacaoNotaFiscalTipo? tipo;

	public Guid Id
	{
		get
		{
			return default(Guid);
		}
		set
		{
		}
	}

	public NotaFiscal NotaFiscal
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public Terminal Terminal
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public Filial Filial
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public DateTime Data
	{
		get
		{
			return default(DateTime);
		}
		set
		{
		}
	}

	public string Motivo
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public int Status
	{
		get
		{
			return 0;
		}
		set
		{
		}
	}

	public bool Visualizada
	{
		get
		{
			return true;
		}
		set
		{
		}
	}

	public string NumeroModeloFiscal
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public NotificacaoNotaFiscalTipo? Tipo
	{
		get
		{
			return null;
		}
		set
		{
		}
	}

	public FilaNotificacaoNotaFiscal()
	{
	}

	/// <summary>
	/// The id arrives as a string here, while the Id property is a Guid.
	/// </summary>
	public FilaNotificacaoNotaFiscal(string id)
	{
	}

	/// <summary>
	/// Builds an entry from the invoice itself together with a status code and a free-text reason.
	/// </summary>
	public FilaNotificacaoNotaFiscal(NotaFiscal notaFiscal, int status, string motivo)
	{
	}
}
