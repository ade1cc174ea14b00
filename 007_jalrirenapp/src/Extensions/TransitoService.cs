/*
 * Goods in transit (ITransito): one transit read-only with its items, the filtered and paged list,
 * its count, its transfers (items) and the pending ones.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.app.Extensions
{
    /// <summary>
    /// Forwards goods-in-transit queries to a data object created fresh per call by
    /// biz.Interface.CreateTransito, passing the arguments unchanged. GetReadOnlyByCodigo is the
    /// only method combining two calls: it reads the transit header, then attaches its items.
    /// GetAll and Count take the same filters, so a pager can get the total from Count and each
    /// page from skip and take. Default is a shared instance that holds no state.
    /// </summary>
    public class TransitoService
    {
        public static TransitoService Default { get; } = new TransitoService();

        public Transito GetReadOnlyByCodigo(string codigo)
        {
            var dal = jalriren.biz.Interface.CreateTransito();
            var transito = dal.Get(codigo);
            // Items are fetched only when the header exists, so an unknown code returns null after
            // a single query.
            if (transito != null)
                transito.Itens = dal.GetItens(codigo);
            return transito;
        }

        /// <summary>
        /// Passing Count the same filter values keeps its total in step with the pages returned
        /// here.
        /// </summary>
        public List<Transito> GetAll(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int skip, int take)
        {
            return jalriren.biz.Interface.CreateTransito().GetAll(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);
        }

        public List<ItemTransito> GetTransferencias(string codigo)
        {
            return jalriren.biz.Interface.CreateTransito().GetItens(codigo);
        }

        public int Count(string chaves, string codigo, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            return jalriren.biz.Interface.CreateTransito().Count(chaves, codigo, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
        }

        public List<Transito> GetAllPendente()
        {
            return jalriren.biz.Interface.CreateTransito().GetAllPendente();
        }
    }
}
