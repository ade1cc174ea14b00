/*
 * Returns the available stock of a product, optionally narrowed to what changed since a given
 * time. Without a date, the result of GetAllDisponivel is returned unchanged. With a date, a
 * second query collects the variant codes of this store's stock positions updated at or after that
 * time. Only items whose CorProduto is among those codes are kept. For example, if only variant
 * "02" changed after the date, only the "02" items are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.nativedata
{
    public partial class Estoque
    {
        /// <summary>
        /// Estoque disponível do produto; com data, só as cores cuja posição mudou a partir dela.
        /// </summary>
        public List<EstoqueProduto> GetAll(string produto, DateTime? data)
        {
            var itens = GetAllDisponivel(produto);
            if (!data.HasValue)
                return itens;

            var alteradas = _manager.SqlQuery(@"select distinct [Estoque.Variante.Codigo]
                    from [CPosicaoEstoque] (nolock)
                    where [Estoque.Filial.CodigoLoja] = @codigoFilial
                        and [Estoque.Produto.Codigo] = @produto
                        and [AtualizadoEm] >= @data",
                new PairColumnValue("@codigoFilial", _manager.Config.CodLoja),
                new PairColumnValue("@produto", produto),
                new PairColumnValue("@data", data.Value))
                .DataTable.Select().Select(r => r[0].ToString().TrimEnd()).ToList();

            return itens.Where(i => alteradas.Contains(i.CorProduto)).ToList();
        }
    }
}
