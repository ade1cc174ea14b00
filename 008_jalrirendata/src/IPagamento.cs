/*
 * Payment-in-progress contract holding the current payment code, parcel, installment counters,
 * totals, limits, discount, return and credit values, and a set-only HttpContext. It also lists
 * recorded payments by order, sale or date range.
 */
using System.Collections.Generic;
using jalriren.entities;
using System;
using jalriren.data.Data;
using System.Web;

namespace jalriren.data
{		
	public interface IPagamento
	{
        void CleanPaymentsOMNI();
        string CodPgto { get; set; }
        HttpContext Context { set; }
        IParcela CurrentParcel { get; set; }
        double DiscountPgto { get; set; }
        bool IsTypeCard { get; }
        bool IsTypeCheque { get; }
        bool IsTypeVale { get; }
        int ParcCount { get; set; }
        int Parcels { get; set; }
        double ParcTot { get; set; }
        double ValorMaximo { get; set; }
        double ValorMinimo { get; set; }
        int Devolucao { get; set; }
        bool Credito { get; set; }
        /// <summary>
        /// pagamento is optional and defaults to an empty string, so a bare CleanPayments() binds
        /// here, while the other overload needs a parcel string and a decimal value.
        /// </summary>
        void CleanPayments(string pagamento = "");
        bool VerifyTefPayment();
        void CleanPayments(string parcela, decimal valor);
        List<Pagamento> GetAllByPedido(string pedido);
        List<Pagamento> GetAllByPedido(DateTime? emissaoDe, DateTime? emissaoAte, string codigoVendedor);
        List<Pagamento> GetAllByVenda(string ticket, DateTime emissao);
        List<Pagamento> GetAllByVenda(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoVendedor);
        TableControl GetAllTipoPagamento();
        TableControl GetTipoPagamento(string code);
        /// <summary>
        /// Unlike GetAllByVenda, codigoVendedor comes before periodo here; both are strings, so
        /// swapped arguments still compile.
        /// </summary>
        List<Pagamento> GetAllByPedido(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string codigoVendedor, string periodo);
        List<jalriren.entities.Pagamento> GetAllByVendaGerente(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal, string periodo, string codigoVendedor);

        bool InsertParcela();
        bool NextParcel();
        void ReOpenPayment();
        void SetParcels(string pCodPgto);
        bool ValidTittle();
	}
}
