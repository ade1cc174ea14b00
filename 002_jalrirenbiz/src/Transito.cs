using jalriren.entities;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.biz
{
    /// <summary>
    /// Trânsitos (romaneios de transferência a receber), sobre a camada de dados escolhida (ITransito).
    /// </summary>
    public static class Transito
    {
        /// <summary>Um trânsito com seus itens (null se não existe).</summary>
        public static entities.Transito Get(string codigo)
        {
            data.ITransito data = Interface.CreateTransito();
            entities.Transito item = data.Get(codigo);

            if (item != null)
                item.Itens = data.GetItens(codigo);

            return item;
        }

        public static entities.Transito GetByNF(string nfSaida, string nfTransfer)
        {
            data.ITransito data = Interface.CreateTransito();
            return data.GetByNF(nfSaida, nfTransfer);
        }

        public static entities.Transito GetByCodigoEntrada(string codigoEntrada)
        {
            data.ITransito data = Interface.CreateTransito();
            return data.GetByCodigoEntrada(codigoEntrada);
        }

        public static void Close(string codigo)
        {
            data.ITransito data = Interface.CreateTransito();
            data.Close(codigo);
        }

        public static void Reopen(string codigo)
        {
            data.ITransito data = Interface.CreateTransito();
            data.Reopen(codigo);
        }

        /// <summary>Itens em trânsito do produto.</summary>
        public static List<ItemTransito> GetItensTransito(string produto)
        {
            data.ITransito data = Interface.CreateTransito();
            return data.GetItensProduto(produto);
        }

        /// <summary>Itens em trânsito do produto na filial, filtrados pelo início do nome da cor.</summary>
        public static List<ItemTransito> GetItensTransitoByCorAndFilial(string produto, string cor, string filial)
        {
            data.ITransito data = Interface.CreateTransito();
            var lista = data.GetItensProdutoByFilial(produto, filial);

            if (!string.IsNullOrWhiteSpace(cor))
            {
                cor = cor.ToLower().Trim();
                lista = lista.Where(x => (x.CorProduto?.Nome ?? "").ToLower().Trim().StartsWith(cor)).ToList();
            }

            return lista;
        }
    }
}
