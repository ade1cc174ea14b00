/*
 * Stores offered to a user in the store look-up (zoom): all the stores (biz.Filial.GetAll).
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.app.Extensions
{
    public class FilialService
    {
        public List<Filial> GetFiliaisByZoom(Vendedor usuario)
        {
            return jalriren.biz.Filial.GetAll();
        }
    }
}
