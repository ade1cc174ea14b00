/*
 * Declares lookups of TipoLancamentoCaixa records. GetAll and GetQueryAll take the same filters,
 * including a nullable IndicaTipoMovimentacao and a nullable permitidos flag.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITipoLancamentoCaixa
    {        
        string Query { get; }        
        TipoLancamentoCaixa Get(string codigo);
        List<TipoLancamentoCaixa> GetAll(string chaves, string codigo, string nome, IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos);
        string GetQueryAll(string chaves, string codigo, string nome, IndicaTipoMovimentacao? indicaTipoMovimentacao, bool? permitidos);
    }
}
