/*
 * Product types and variations (colours) offered by the label screen's filters (biz.Produto).
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.services.service
{
    public class TipoProdutoService
    {
        public List<TipoProduto> GetAllAtivos()
        {
            return jalriren.biz.Produto.GetAllTipoProduto();
        }
    }

    public class VariacaoService
    {
        public List<Variacao> GetAllAtivos()
        {
            return jalriren.biz.Produto.GetAllVariacao();
        }
    }
}
