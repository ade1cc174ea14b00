/*
 * Returns all state records from an auxiliary data accessor that is freshly created on each call,
 * with no caching between calls.
 */
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;

namespace jalriren.biz
{
    public static class Estado
    {
        static public List<entities.Estado> GetAll()
        {
            IEntidadeAuxiliar _Auxiliar = Interface.CreateEntidadeAuxiliar();
            List<entities.Estado> list = _Auxiliar.GetAllEstado();
            return list;
        }
    }
}
