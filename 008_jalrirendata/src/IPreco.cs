/*
 * Declares price reads. Four of them have a GetQuery counterpart taking the same arguments and
 * returning a string instead of entities: GetAll, GetAllByProduto, GetAllByTabela, and Get by
 * table and product through GetQueryItem.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IPreco
    {
        Preco Get(string codigoTabelaPreco, string produto);
        /// <summary>
        /// This overload, with corProduto, and GetCoresComPreco have no string-returning
        /// counterpart.
        /// </summary>
        Preco Get(string codigoTabelaPreco, string produto, string corProduto);
        List<Preco> GetAll();
        List<Preco> GetAllByProduto(string produto);
        List<Preco> GetAllByTabela(string codigoTabelaPreco);
        List<string> GetCoresComPreco(string codigoTabelaPreco, string produto);
        string GetQuery();
        string GetQueryByProduto(string produto);
        string GetQueryByTabela(string codigoTabelaPreco);
        string GetQueryItem(string codigoTabelaPreco, string produto);
    }
}
