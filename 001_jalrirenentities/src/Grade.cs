/*
 * Pairs a code and name with a Tamanho list, null until assigned.
 */
using System.Collections.Generic;

namespace jalriren.entities;

public class Grade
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

	public virtual List<Tamanho> Tamanhos
	{
		get;
		set;
	}
}
