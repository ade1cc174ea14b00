/*
 * Declares stock lookups over EstoqueProduto. They return lists narrowed by product, color, branch
 * or a nullable date, or one record per product and color. GetDisponivel returns an int and the
 * GetQuery overloads return strings.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IEstoque
	{
        List<EstoqueProduto> GetAll();
        List<EstoqueProduto> GetAll(string produto);
        List<EstoqueProduto> GetAllByFilial(string produto, string filial);
        List<EstoqueProduto> GetAll(string produto, string cor);
        List<EstoqueProduto> GetAll(string produto, System.DateTime? data);
        List<EstoqueProduto> GetAllDisponivel(string produto);
        List<EstoqueProduto> GetTransitoEstoque(string produto);
        List<EstoqueProduto> GetTransitoEstoqueByFilial(string produto, string filial);
        /// <summary>
        /// Unlike the list overload of the same name, adding a color narrows the result to one
        /// record.
        /// </summary>
        EstoqueProduto GetAllDisponivel(string produto, string cor);
        int GetDisponivel(string codigoBarra);
        int GetDisponivel(string produto, string cor, int posicao);
        string GetQuery();
        string GetQuery(string produto);
        string GetQuery(string produto, string cor);
	}
}
