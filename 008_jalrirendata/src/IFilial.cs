/*
 * Branch lookups: by code, without arguments, as the current branch, all, for transfers, or top by
 * key, plus the managers of a branch and query text.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{	
	public interface IFilial
	{
        Filial Get(string codigoFilial);
        List<Filial> GetAll();
        Filial GetFilialCorrente();
        List<Vendedor> GetGerentes(string codigoFilial);
        string GetQueryAll();
        List<Filial> GetTopFilial(string chave);
        Filial Get();
        List<Filial> GetAllTransferencia();
	}
}
