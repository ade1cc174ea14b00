/*
 * Declares one parameterless method returning a list of TipoTerminal.
 */
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.data
{
    public interface ITipoTerminal
    {
        List<TipoTerminal> GetAll();
    }
}
