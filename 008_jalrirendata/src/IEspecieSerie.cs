/*
 * Declares reading EspecieSerie records, either one by codigo or all.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IEspecieSerie
    {
        EspecieSerie Get(string codigo);
        List<EspecieSerie> GetAll();
    }
}
