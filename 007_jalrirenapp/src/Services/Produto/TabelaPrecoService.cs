/*
 * Price tables (biz.TabelaPreco): the store's own table, and the table whose prices are highest.
 */
using System.Linq;
using jalriren.entities;

namespace jalriren.services.service
{
    public class TabelaPrecoService
    {
        /// <summary>
        /// The table whose average first price over its products is the highest.
        /// </summary>
        public TabelaPreco GetMaxValue()
        {
            var tabela = jalriren.biz.TabelaPreco.GetAll()
                .OrderByDescending(t => jalriren.biz.Preco.GetAllByTabela(t.Codigo).Select(p => p.Preco1).DefaultIfEmpty(0).Average())
                .FirstOrDefault();
            return Marcar(tabela);
        }

        /// <summary>The table the store's settings name.</summary>
        internal static TabelaPreco Padrao()
        {
            var codigo = jalriren.biz.Interface.CreateManager().Config.TabPreco?.Codigo;
            return string.IsNullOrWhiteSpace(codigo) ? null : Marcar(jalriren.biz.TabelaPreco.Get(codigo));
        }

        /// <summary>Reads the table and sets Default when it is the store's own.</summary>
        internal static TabelaPreco Get(string codigo)
        {
            return string.IsNullOrWhiteSpace(codigo) ? Padrao() : Marcar(jalriren.biz.TabelaPreco.Get(codigo));
        }

        static TabelaPreco Marcar(TabelaPreco tabela)
        {
            if (tabela != null)
                tabela.Default = tabela.Codigo?.Trim() == jalriren.biz.Interface.CreateManager().Config.TabPreco?.Codigo?.Trim();
            return tabela;
        }
    }
}
