/*
 * Declares lookups of Terceiro records by code, CNPJ or a chaves search. GetQueryByCNPJ and
 * GetQueryLookup return strings for the same arguments, and one GetLookup overload adds skip and
 * take.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITerceiro
    {
        string Query { get; }
        Terceiro Get(string codigo);
        Terceiro GetByCNPJ(string cnpj);
        List<Terceiro> GetLookup(string chaves);
        List<Terceiro> GetLookup(string chaves, int skip, int take);
        string GetQueryByCNPJ(string cnpj);
        string GetQueryLookup(string chaves);
    }
}
