/*
 * Transfer suggestions (ISugestaoTransferencia): one by code, the filtered list (with its items)
 * and its count. The filters come in a ContextItem (Chaves, Codigo, FilialDestino, EmissaoDe,
 * EmissaoAte, Skip, Take); GetSql_* keep them for GetAll/Count.
 */
using System;
using System.Collections.Generic;
using jalriren.entities.support;

namespace jalriren.biz.support
{
    /// <summary>
    /// Each call creates its own data-access object through Interface.CreateSugestaoTransferencia,
    /// so no state is kept between calls.
    /// </summary>
    public class SugestaoTransferenciaBiz
    {
        public jalriren.entities.SugestaoTransferencia Get(string codigo)
        {
            var dal = jalriren.biz.Interface.CreateSugestaoTransferencia();
            var sugestao = dal.Get(codigo);
            // When no suggestion has this code, null comes back and no items are read.
            if (sugestao != null)
                sugestao.Itens = dal.GetItens(codigo);
            return sugestao;
        }

        /// <summary>
        /// A null context becomes a new ContextItem, so GetAll and Count can read its values
        /// without a null check.
        /// </summary>
        public ContextItem GetSql_GetAll(ContextItem context)
        {
            return context ?? new ContextItem();
        }

        public ContextItem GetSql_Count(ContextItem context)
        {
            return context ?? new ContextItem();
        }

        /// <summary>The suggestions the filters select, ordered by <paramref name="sortField"/> <paramref name="sortOrder"/>, each with its items.</summary>
        public List<jalriren.entities.SugestaoTransferencia> GetAll(ContextItem context, string sortField, string sortOrder)
        {
            var dal = jalriren.biz.Interface.CreateSugestaoTransferencia();
            List<jalriren.entities.SugestaoTransferencia> lista;
            // Paging happens only when the context has a Take key. A null Skip value counts as 0.
            // The order is sortField and sortOrder joined by a space, e.g. "Emissao" and "desc"
            // give "Emissao desc".
            if (context.Values.ContainsKey("Take"))
                lista = dal.GetAll(Valor(context, "Chaves"), Valor(context, "Codigo"), Valor(context, "FilialDestino"),
                    Data(context, "EmissaoDe"), Data(context, "EmissaoAte"), sortField + " " + sortOrder,
                    Convert.ToInt32(context.Values["Skip"] ?? 0), Convert.ToInt32(context.Values["Take"]));
            else
                lista = dal.GetAll(Valor(context, "Chaves"), Valor(context, "Codigo"), Valor(context, "FilialDestino"),
                    Data(context, "EmissaoDe"), Data(context, "EmissaoAte"));

            // Each suggestion's items are loaded with a separate GetItens call, one per row of the
            // list.
            foreach (var sugestao in lista)
                sugestao.Itens = dal.GetItens(sugestao.Codigo);
            return lista;
        }

        public int Count(ContextItem context)
        {
            // Count uses the same five filters as GetAll but no order or page, so it gives the
            // total across all pages.
            return jalriren.biz.Interface.CreateSugestaoTransferencia().Count(Valor(context, "Chaves"), Valor(context, "Codigo"),
                Valor(context, "FilialDestino"), Data(context, "EmissaoDe"), Data(context, "EmissaoAte"));
        }

        /// <summary>
        /// Returns null when the key is missing or its value is not a string.
        /// </summary>
        static string Valor(ContextItem context, string nome)
        {
            return context.Values.TryGetValue(nome, out var valor) ? valor as string : null;
        }

        /// <summary>
        /// Returns null when the key is missing or its value is not a DateTime.
        /// </summary>
        static DateTime? Data(ContextItem context, string nome)
        {
            return context.Values.TryGetValue(nome, out var valor) ? valor as DateTime? : null;
        }
    }
}
