/*
 * Sales tickets (biz.Venda): one ticket with its items and payments, the filtered and paged list,
 * its count, the sellers of its items, its cancellation, and the card (TEF) cancellation queue.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.app.Extensions
{
    public class VendaService
    {
        public static VendaService Default { get; } = new VendaService();

        public Venda Single(string ticket, DateTime emissao)
        {
            return jalriren.biz.Venda.Get(ticket, emissao);
        }

        public List<Venda> GetAll(string chaves, string cpf, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string periodo, string terminal, string codigoVendedor, string sortexpression, int skip, int take, decimal? acrescimo)
        {
            return jalriren.biz.Venda.GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, terminal, periodo, codigoVendedor, sortexpression, skip, take);
        }

        public int Count(string chaves, string cpf, StatusVenda? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string ticket, string periodo, string terminal, string codigoVendedor)
        {
            return jalriren.biz.Venda.Count(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, ticket, periodo, terminal, codigoVendedor);
        }

        /// <summary>Saves the seller of each item of the ticket.</summary>
        public ServiceResult SaveVendors(Venda venda)
        {
            try
            {
                jalriren.biz.Venda.ChangeVendorItem(venda);
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }

        public ServiceResult CancelarTicket(string ticket, DateTime emissao, string motivo)
        {
            try
            {
                jalriren.biz.Venda.CancelarVendaByTicket(ticket, emissao, motivo);
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }

        /// <summary>Queues the cancellation <paramref name="id"/> of the card payment <paramref name="idTef"/> for the TEF worker.</summary>
        public ServiceResult InsertTEFCancel(string id, string idTef)
        {
            try
            {
                jalriren.biz.Interface.CreateTEFCancel().InsertTEFCancel(id, idTef);
                return ServiceResult.Ok();
            }
            catch (Exception ex)
            {
                return ServiceResult.Falha(ex);
            }
        }

        /// <summary>"processed - result" of the queued card cancellation.</summary>
        public string GetStatusTEFCancel(string id)
        {
            return jalriren.biz.Interface.CreateTEFCancel().GetStatusTEFCancel(id);
        }
    }
}
