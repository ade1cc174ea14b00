/*
 * Describes an operation keyed by a Guid, holding a CFOP string, name, notes, movement indicator
 * and operation type.
 */
using System;

namespace jalriren.entities;

public class NaturezaOperacao
{
	public Guid ID
	{
		get;
		set;
	}

	public string CFOP
	{
		get;
		set;
	}

	public string Nome
	{
		get;
		set;
	}

	public IndicaTipoMovimentacao TipoMovimentacao
	{
		get;
		set;
	}

	public string Notas
	{
		get;
		set;
	}

	/// <summary>
	/// New instances start active, so only an explicit false marks one inactive.
	/// </summary>
	public bool Ativo
	{
		get;
		set;
	} = true;


	public TipoOperacao TipoOperacao
	{
		get;
		set;
	}
}
