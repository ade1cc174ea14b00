using System.Collections.Generic;

namespace jalriren.entities.support
{
    /// <summary>
    /// Filtros de uma consulta, por nome (Chaves, Codigo, EmissaoDe ...), passados de uma tela à camada que monta o SQL.
    /// </summary>
    public class ContextItem
    {
        public Dictionary<string, object> Values { get; set; } = new Dictionary<string, object>();
    }
}
