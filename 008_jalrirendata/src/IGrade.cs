/*
 * Size-grid contract whose Count and GetQueryAll share the chave, codigo and nome filters; Get
 * returns the Tamanho list for one code.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IGrade
	{
        string Query { get; }

        int Count(string chave, string codigo, string nome);

        List<Tamanho> Get(string codigo);

        string GetQueryAll(string chave, string codigo, string nome);
	}
}
