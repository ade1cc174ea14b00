/*
 * Lists natures of operation, either all of them or only outgoing ones.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
    public interface INaturezas
    {
        List<NaturezaOperacao> GetNaturezasSaidas();

        List<NaturezaOperacao> GetNaturezas();
    }
}
