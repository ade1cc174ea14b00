/*
 * Business-layer pass-through that loads a store's configuration entity from the data layer by
 * store code.
 */
using System.Data.SqlClient;

namespace jalriren.biz.AppData
{
    public class Config
    {
        public jalriren.entities.Config Get(string codLoja)
        {
            return new nativedata.DataApp.Config().Get(codLoja);
        }
    }
}
