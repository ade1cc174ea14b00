/*
 * Third parties (suppliers/clients, ITerceiro): by code, by CNPJ and the paged supplier look-up.
 */
using System.Collections.Generic;

namespace jalriren.biz.support
{
    public class TerceiroBiz
    {
        public jalriren.entities.Terceiro Get(string codigo)
        {
            // Each call asks Interface for a new ITerceiro instance, so no state is shared between
            // calls.
            return jalriren.biz.Interface.CreateTerceiro().Get(codigo);
        }

        public jalriren.entities.Terceiro GetByCNPJ(string cnpj)
        {
            return jalriren.biz.Interface.CreateTerceiro().GetByCNPJ(cnpj);
        }

        /// <summary>The look-up (ITerceiro.GetQueryLookup) with its page.</summary>
        public TerceiroLookUp getSql_LookUp(string chaves, int skip, int take)
        {
            // Only packs the search text and page into a TerceiroLookUp; no query runs until
            // GetAll receives it.
            return new TerceiroLookUp { Chaves = chaves, Skip = skip, Take = take };
        }

        public List<jalriren.entities.Terceiro> GetAll(TerceiroLookUp lookUp)
        {
            // Skip and Take go to GetLookup exactly as given, with no check or default.
            return jalriren.biz.Interface.CreateTerceiro().GetLookup(lookUp.Chaves, lookUp.Skip, lookUp.Take);
        }
    }

    public class TerceiroLookUp
    {
        public string Chaves { get; set; }
        public int Skip { get; set; }
        public int Take { get; set; }
    }
}
