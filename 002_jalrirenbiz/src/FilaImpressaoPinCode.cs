/*
 * Pass-through to the IFilaImpressaoPinCode implementation from Interface, created fresh on each
 * call. It saves queue entries, lists them for a terminais string, and marks one entry as printed
 * by id.
 */
using System.Collections.Generic;

namespace jalriren.biz
{
    public class FilaImpressaoPinCode
    {
        public static void Save(entities.FilaImpressaoPinCode Item)
        {
            data.IFilaImpressaoPinCode  manager = Interface.CreateFilaImpressaoPinCode();
            manager.Save(Item);
        }

        public static List<entities.FilaImpressaoPinCode> GetAll(string terminais)
        {
            data.IFilaImpressaoPinCode manager = Interface.CreateFilaImpressaoPinCode();
            return manager.GetAll(terminais);
        }

        public static void SetImpresso(int id)
        {
            data.IFilaImpressaoPinCode manager = Interface.CreateFilaImpressaoPinCode();
            manager.SetImpresso(id);

        }
    }
}
