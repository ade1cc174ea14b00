/*
 * What the label screen reads to prepare labels: a barcode with the quantity of it waiting in this
 * terminal's label queue (biz.FilaImpressaoEtiquetaProduto), the barcodes that the label search
 * finds (biz.Produto.GetProdutoImpressaoEtiqueta), and a romaneio's items found the same way.
 */
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;

namespace jalriren.services.service
{
    public class CodigoBarraFilaImpressaoService
    {
        public CodigoBarra GetByCodigoProdutoCor(string codigo)
        {
            var barra = new CodigoBarraService().GetByCodigoProdutoCor(codigo);
            if (barra != null)
                barra.Qtd = jalriren.biz.FilaImpressaoEtiquetaProduto.GetAllEtiquetas(jalriren.biz.Config.Get().Terminal?.Codigo)
                    .Where(e => e.CodigoBarra?.Trim() == barra.Codigo).Sum(e => e.Quantidade);
            return barra;
        }
    }

    public class CodigoBarraPadraoService
    {
        public List<CodigoBarra> GetProdutoByReduceFilter(string nomeproduto, string codigobarra, string tipoproduto, string variacao, string referencia)
        {
            var service = new CodigoBarraService();
            return jalriren.biz.Produto.GetProdutoImpressaoEtiqueta(null, false, null, nomeproduto, codigobarra, null, null, null, null, referencia, tipoproduto, variacao)
                .Select(e => e.CodigoBarra).Distinct()
                .Select(c => service.GetByCodigoProdutoCor(c)).Where(b => b != null).ToList();
        }
    }

    public class RomaneioService
    {
        /// <summary>
        /// The romaneio of that number with one item per barcode that came in with it; empty when no
        /// product came in with it.
        /// </summary>
        public List<Romaneio> GetByNumero(long numero)
        {
            var etiquetas = jalriren.biz.Produto.GetProdutoImpressaoEtiqueta(numero.ToString(), false, null, null, null, null, null, null, null, null, null, null);
            if (etiquetas.Count == 0)
                return new List<Romaneio>();

            return new List<Romaneio>
            {
                new Romaneio
                {
                    Codigo = numero.ToString(),
                    Itens = etiquetas.GroupBy(e => e.CodigoBarra).Select(g => new RomaneioItem
                    {
                        Produto = new Produto { Codigo = g.First().CodigoProduto, CodigosBarras = new List<CodigoBarra> { new CodigoBarra { Codigo = g.Key } } },
                        Quantidade = g.Sum(e => e.Quantidade)
                    }).ToList()
                }
            };
        }
    }

    /// <summary>
    /// The messages of the answer codes that the product screen's actions send.
    /// </summary>
    public static class MessageDictionary
    {
        static readonly Dictionary<string, string> Mensagens = new Dictionary<string, string>
        {
            { "0", "Sucesso" },
        };

        public static string get(string codigo)
        {
            return Mensagens.TryGetValue(codigo, out var mensagem) ? mensagem : codigo;
        }
    }
}
