/*
 * A thin facade over sale operations: each method creates a data object via
 * Interface.CreateOperacaoVenda and returns its result. The entity type is spelled with its full
 * namespace because this class has the same name.
 */
using jalriren.data;
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
	public static class OperacaoVenda
	{
		public static jalriren.entities.OperacaoVenda Get(string codigo)
		{
			var data = Interface.CreateOperacaoVenda();
			var entity = data.Get(codigo);

			return entity;
		}

		public static List<jalriren.entities.OperacaoVenda> GetAll()
		{
			var data = Interface.CreateOperacaoVenda();
			var entity = data.GetAll();

			return entity;
		}

		/// <summary>
		/// Returns the operations that the data layer's GetOperacoesValidas considers valid.
		/// </summary>
		public static List<jalriren.entities.OperacaoVenda> GetOperacoesVendaValida()
		{
			var data = Interface.CreateOperacaoVenda();
			var entity = data.GetOperacoesValidas();

			return entity;
		}

		/// <summary>
		/// Returns the payment-condition links for one sale operation and payment-condition code
		/// pair, straight from the data layer.
		/// </summary>
		public static List<jalriren.entities.CondicaoPagamentoOperacaoVenda> GetCondicoesPagamento(string codigoOperacaoVenda, string codigoCondicaoPagamento)
		{
			var data = Interface.CreateOperacaoVenda();
			var entity = data.GetCondicoesPagamento(codigoOperacaoVenda, codigoCondicaoPagamento);

			return entity;
		}
	}
}
