/*
 * Returns all Linha entities from the ILinha implementation supplied by Interface, unchanged.
 */
using System.Collections.Generic;

namespace jalriren.biz
{
    public class Linha
    {
        public static List<jalriren.entities.Linha> GetAll()
        {
            jalriren.data.ILinha manager = Interface.CreateLinha();
            List<jalriren.entities.Linha> list = manager.GetAll();
            return list;
        }
    }
}
