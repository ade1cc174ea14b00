/*
 * Declares reads of TipoMovimentacao records by code or as a list.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITipoMovimentacao
    {
        TipoMovimentacao Get(string codigo);
        List<TipoMovimentacao> GetAll();
    }
}
