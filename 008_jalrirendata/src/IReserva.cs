/*
 * Declares operations on Reserva records. It lists them by filters, reads one by code, and returns
 * the ReservaItem list after AddItem with a product code. SaveReserva and EncerrarReserva return a
 * Reserva, while SaveEvent and ConverterReserva return a string.
 */
using jalriren.entities;
using System;
using System.Collections.Generic;

namespace jalriren.data
{
    /// <summary>
    /// Interface de reserva
    /// </summary>
    public interface IReserva
    {
        /// <summary>
        /// status is a plain int, while the other filters are nullable, so every call must supply a
        /// status value.
        /// </summary>
        List<Reserva> GetReserva(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status);
        List<ReservaItem> AddItem(Reserva itens, string codigoProduto);
        List<TipoReserva> GetAllTiposReserva();
        Reserva SaveReserva(Reserva reserva);
        Reserva Get(string codigo);
        string SaveEvent(string codigo, string textoEvento);
        Reserva EncerrarReserva(Reserva reserva);
        string ConverterReserva(Reserva reserva);
    }
}
