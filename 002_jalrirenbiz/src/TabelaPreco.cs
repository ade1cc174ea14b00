/*
 * A thin facade over price tables: both methods create a data object via
 * Interface.CreateTabelaPreco and return its result unchanged.
 */
using jalriren.data;
using jalriren.entities;
using System.Collections.Generic;

namespace jalriren.biz
{
	public static class TabelaPreco
	{
		public static jalriren.entities.TabelaPreco Get(string codigo)
		{
			var data = Interface.CreateTabelaPreco();
			var entity = data.Get(codigo);

			return entity;
		}

		public static List<jalriren.entities.TabelaPreco> GetAll()
		{
			var data = Interface.CreateTabelaPreco();
			var entity = data.GetAll();

			return entity;
		}
	}
}
