/*
 * Cash-register entry contract for a terminal. Entries are filtered by an optional emission range,
 * terminal, period, cashier, entry type and a nullable permitidos flag. They can be counted,
 * listed with or without paging, read singly or saved, and they feed the ConferenciaCega views.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{       
    public interface ILancamentoCaixa
    {
        string Query { get; }
        /// <summary>
        /// Takes the same seven filters as both GetAll overloads and GetQueryAll, so one filter set
        /// serves counting, listing and query text.
        /// </summary>
        int Count(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos);
        LancamentoCaixa Get(string codigoTerminal, string lancamentoCaixa);
        List<string> GetAberturaFechamento(string codigoTerminal, System.DateTime emissao, string periodoFechamento);
        List<LancamentoCaixa> GetAll(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos);
        List<LancamentoCaixa> GetAll(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos, string sortExpression, int skip, int take);
        /// <summary>
        /// Produces a new entry code from the branch, the terminal and the emission date.
        /// </summary>
        string GetNewCodigo(string codigoFilial, string codigoTerminal, System.DateTime emissao);
        string GetPeriodoAtual(string codigoTerminal, System.DateTime emissao);
        List<string> GetPeriodosFechamento(DateTime? emissaoDe, DateTime? emissaoAte, string codigoTerminal);
        string GetQueryAll(System.Nullable<System.DateTime> emissaoDe, System.Nullable<System.DateTime> emissaoAte, string codigoTerminal, string periodo, string codigoCaixaVendedor, string codigoTipoLancamento, bool? permitidos);
        LancamentoCaixa Save(LancamentoCaixa item);
        /// <summary>
        /// ConferenciaCega has Get and Set pairs. GetAllLancamentos takes an existing instance
        /// alongside branch and terminal, and both Set methods take an instance and return one.
        /// </summary>
        ConferenciaCega SetAllPayments(ConferenciaCega conferenciaCega);
        ConferenciaCega GetAllPayments(string codigoFilial, string codigoTerminal);
        ConferenciaCega GetAllLancamentos(string codigoFilial, string codigoTerminal, ConferenciaCega conferenciaCega);
        ConferenciaCega SetAllLancamentos(ConferenciaCega conferenciaCega);
        void FecharCaixaAutomaticamente(string vendedor);
    }
}
