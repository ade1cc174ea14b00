/*
 * The signed-in user of the app (the current seller, biz.Vendedor.Get()).
 */
using jalriren.entities;

namespace jalriren.app.Extensions
{
    public class Store
    {
        public static Store Default { get; } = new Store();

        public Vendedor Get()
        {
            return jalriren.biz.Vendedor.Get();
        }
    }
}
