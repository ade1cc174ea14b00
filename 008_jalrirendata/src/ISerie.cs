/*
 * Declares reads of SerieNF records filtered by chaves and codigoEspecie. Count, GetAll and
 * GetLookup take those same two filters, and one GetAll overload adds sortExpression, skip and
 * take.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ISerie
    {        
        int Count(string chaves, string codigoEspecie);
        SerieNF Get(string codigo);
        List<SerieNF> GetAll();
        List<SerieNF> GetAll(string chaves, string codigoEspecie);
        List<SerieNF> GetAll(string chaves, string codigoEspecie, string sortExpression, int skip, int take);
        List<SerieNF> GetLookup(string chaves, string codigoEspecie);
        List<SerieNF> GetAllFiltroSerie();
        List<SerieNF> GetSeriesParametro();
    }
}
