/*
 * Declares the data operations for Caixa closing and reporting. Caixa and ConferenciaCaixa are the
 * shared types: most methods either look one up by terminal or read the lines of a given Caixa.
 * Printing appears as a pair: GetFechamentoImpressao lists closings, and SetImpresso or
 * SetImpressoLoja marks them as printed.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ICaixa
    {
        Caixa GetCaixa(string terminal);
        Caixa GetCaixa();
        List<ConferenciaCaixa> GetConferencia(string terminal);
        List<ConferenciaCaixa> GetReferenciaPagamento(string codigTipoPgto);
        List<ConferenciaCaixa> GetReferenciaPagamento(string terminal, string codigTipoPgto);
        /// <summary>
        /// Pega as tentativs de fechamentos
        /// </summary>
        /// <param name="caixa"></param>
        /// <returns></returns>
        int GetTentativas(Caixa caixa);
        /// <summary>
        /// The ref parameter lets the implementation assign a different Caixa to the caller's
        /// variable. Read the variable after the call, not a copy taken before it.
        /// </summary>
        void GerarFechamentoCaixa(ref Caixa caixa);
        void InserirPagamentoConferido(Caixa caixa, ConferenciaCaixa conferencia);
        List<Caixa> GetFechamentoImpressao(string terminais);
        List<Caixa> GetFechamentoImpressao();
        List<ConferenciaCaixa> GetFechamentoItemImpressao(Caixa caixa);
        void SetImpresso(Caixa caixa);
        List<ConferenciaCaixa> GetValoresCaixa(Caixa caixa);
        List<Caixa> GetCaixas();
        void SaveFechamentoCaixaLoja();
        List<ConferenciaCaixa> GetReferenciaPagamento(Caixa caixa, string tipoPgto);
        bool TerminaisAbertos();
        List<ConferenciaCaixa> GetValoresCaixaLoja();
        Caixa GetCaixaLoja();
        void SetImpressoLoja();
    }
}
