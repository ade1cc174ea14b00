/*
 * Declares reads of TabelaPreco records by code or as a list, plus a get-only Query string.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITabelaPreco
    {
        string Query { get; }
        TabelaPreco Get(string codigo);
        List<TabelaPreco> GetAll();
    }
}
