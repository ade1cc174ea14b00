/*
 * Holds one queued notice about a NotaFiscal: the note, its Terminal and Filial, a date, a reason
 * text, an integer status, a viewed flag, the fiscal model number and an optional kind. Every
 * property reads or writes its backing field with no checks. The three-argument constructor is the
 * only code that derives values, copying Filial, Terminal and NumeroModeloFiscal from the given
 * note once.
 */
using System;

namespace jalriren.entities;

public class FilaNotificacaoNotaFiscal
{
	/// <summary>
	/// Each backing field is hidden from the debugger's variable windows, so the debugger shows the
	/// public properties instead of every value twice.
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
			return id;
		}
		set
		{
			id = value;
		}
	}

	public NotaFiscal NotaFiscal
	{
		get
		{
			return notaFiscal;
		}
		set
		{
			notaFiscal = value;
		}
	}

	public Terminal Terminal
	{
		get
		{
			return terminal;
		}
		set
		{
			terminal = value;
		}
	}

	public Filial Filial
	{
		get
		{
			return filial;
		}
		set
		{
			filial = value;
		}
	}

	public DateTime Data
	{
		get
		{
			return data;
		}
		set
		{
			data = value;
		}
	}

	public string Motivo
	{
		get
		{
			return motivo;
		}
		set
		{
			motivo = value;
		}
	}

	public int Status
	{
		get
		{
			return status;
		}
		set
		{
			status = value;
		}
	}

	public bool Visualizada
	{
		get
		{
			return visualizada;
		}
		set
		{
			visualizada = value;
		}
	}

	public string NumeroModeloFiscal
	{
		get
		{
			return numeroModeloFiscal;
		}
		set
		{
			numeroModeloFiscal = value;
		}
	}

	public NotificacaoNotaFiscalTipo? Tipo
	{
		get
		{
			return tipo;
		}
		set
		{
			tipo = value;
		}
	}

	public FilaNotificacaoNotaFiscal()
	{
	}

	/// <summary>
	/// new Guid(string) throws ArgumentNullException on null and FormatException when the text is
	/// not a GUID, so a bad id fails here.
	/// </summary>
	public FilaNotificacaoNotaFiscal(string id)
	{
		this.id = new Guid(id);
	}

	/// <summary>
	/// Id stays Guid.Empty, Data stays DateTime.MinValue, Visualizada stays false and Tipo stays
	/// null until a caller sets them.
	/// </summary>
	public FilaNotificacaoNotaFiscal(NotaFiscal notaFiscal, int status, string motivo)
	{
		this.notaFiscal = notaFiscal;
		this.status = status;
		this.motivo = motivo;
		// The null-conditional reads let notaFiscal be null, leaving these three fields null. They
		// are copied once, so assigning NotaFiscal later does not refresh Filial, Terminal or
		// NumeroModeloFiscal.
		this.filial = notaFiscal?.Filial;
		this.terminal = notaFiscal?.Terminal;
		this.numeroModeloFiscal = notaFiscal?.NumeroModeloFiscal;
	}
}
