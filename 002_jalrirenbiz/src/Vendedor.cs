/*
 * Lookups and saves for auxiliary sale entities: payment conditions, customer types and payment
 * types, each going through Interface.CreateEntidadeAuxiliar. Only TipoPagamento.GetAll adds
 * logic: it also reads the manager configuration and hides wallet-style payment types unless that
 * integration is fully configured.
 */
using jalriren.data;
using jalriren.entities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.biz
{
	public class CondicaoPagamento
	{
		public static List<jalriren.entities.CondicaoPagamento> GetAll()
		{
			var data = Interface.CreateEntidadeAuxiliar();
			var entity = data.GetAllCondicaoPagamento();

			return entity;
		}

		/// <summary>
		/// Hands the whole list of payment conditions to the data layer in a single save call.
		/// </summary>
		public static void SaveFormaPagamento(List<jalriren.entities.CondicaoPagamento> tiposPagamento)
		{
			var data = Interface.CreateEntidadeAuxiliar();
			data.SaveFormaPagamento(tiposPagamento);
		}
	}

	public class TipoCliente
	{
		public static List<jalriren.entities.TipoCliente> GetAll()
		{
			var data = Interface.CreateEntidadeAuxiliar();
			var entity = data.GetAllTipoCliente();

			return entity;
		}
	}

	public static class TipoPagamento
	{
		public static List<jalriren.entities.TipoPagamento> GetAll()
		{
			var data = Interface.CreateEntidadeAuxiliar();
			var manager = Interface.CreateManager();
			var entity = data.GetAllTipoPagamento();

			// Payment types whose upper-cased name contains "CARTEIRA" are removed if the
			// integration's Ativo flag is off, its EndPointAPI is blank, or the separate usage
			// flag is off. All three conditions must hold for those types to be listed.
			if (!manager.Config.Shipay.Ativo || string.IsNullOrWhiteSpace(manager.Config.Shipay.EndPointAPI) || !manager.Config.UsaCalvoZaPay)
				entity = entity.ToList().Where(obj => obj.Nome.ToUpper().Contains("CARTEIRA") == false).ToList();

			return entity;
		}

		public static void SaveTipoPagamento(List<jalriren.entities.TipoPagamento> pagamentos)
		{
			var data = Interface.CreateEntidadeAuxiliar();
			data.SaveTipoPagamento(pagamentos);
		}
		/// <summary>
		/// Returns the discount that the data layer reports for the given payment-form,
		/// payment-type and operation codes.
		/// </summary>
		public static double GetPaymentOperationDiscount(string codForma, string tipoPgto, string operacao)
		{
			var data = Interface.CreateEntidadeAuxiliar();
			return data.GetPaymentOperationDiscount(codForma, tipoPgto, operacao);
		}
	}
}
