/*
 * Exposes one read, GetAll, which returns every Linha with no filter arguments.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{	
    public interface ILinha
    {
        List<Linha> GetAll();
    }
}
