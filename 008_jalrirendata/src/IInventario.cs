/*
 * Inventory contract in which headers are addressed by code plus branch. They are filtered by
 * keys, code, description, branch and an optional emission range. Item reads, saves and deletes go
 * through ItemInventario, and Movimentacao lists come from a whole Inventario.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;

namespace jalriren.data
{		
	public interface IInventario
	{
		#region  Functions 

        int Count(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte);
        Inventario Get(string codigo, string filial);
        List<Inventario> GetAll();
        List<Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte);
        /// <summary>
        /// Paged variant of the filtered list. It takes the same six filters as Count plus sort,
        /// skip and take.
        /// </summary>
        List<Inventario> GetAll(string chaves, string codigo, string descricao, string filial, DateTime? emissaoDe, DateTime? emissaoAte, string sortExpression, int skip, int take);
        List<ItemInventario> GetItens(string codigo, string filial);
        List<ItemInventario> GetItensByInventario(System.Guid id);
        void Save(Inventario item);
        void SaveItemInventario(ItemInventario item);
        void DeleteItem(ItemInventario itemInventario);
        void DeleteItemByInventario(Inventario inventario);
        List<Movimentacao> GetMovimentacoes(Inventario inventario);
		#endregion
	}
}
