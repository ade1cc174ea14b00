using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
    /// <summary>
    /// Pedidos de compra, sobre a camada de dados escolhida (ICompra).
    /// </summary>
    public static class Compra
    {
        public static List<ItemCompra> GetItens(string numero)
        {
            data.ICompra data = Interface.CreateCompra();
            return data.GetItens(numero);
        }

        public static void Calculate(ItemCompra item)
        {
            data.ICompra data = Interface.CreateCompra();
            data.Calculate(item);
        }
    }
}
