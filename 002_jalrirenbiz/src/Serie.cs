using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    /// <summary>
    /// Séries de nota fiscal, sobre a camada de dados escolhida (ISerie).
    /// </summary>
    public class Serie
    {
        public static SerieNF Get(string codigo)
        {
            data.ISerie manager = Interface.CreateSerie();
            return manager.Get(codigo);
        }

        public static List<SerieNF> GetAll(string chaves, string codigoEspecie)
        {
            data.ISerie manager = Interface.CreateSerie();
            return manager.GetAll(chaves, codigoEspecie);
        }
    }
}
