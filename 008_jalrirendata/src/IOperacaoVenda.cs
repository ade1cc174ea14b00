/*
 * Sales-operation contract: reads one by code, all, or only valid ones, and lists payment
 * conditions per operation and condition code. It returns query text for both.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{		
	public interface IOperacaoVenda
	{
        OperacaoVenda Get(string codigo);
        List<OperacaoVenda> GetAll();
        List<OperacaoVenda> GetOperacoesValidas();
        List<CondicaoPagamentoOperacaoVenda> GetCondicoesPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento);
        string GetQueryAll();
        string GetQueryCondicaoPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento);
	}
}
