/*
 * Declares reads and writes for Terminal records and for TerminalImpressora entries keyed by
 * terminal and aplicacao. A terminal can be read by code, listed with or without code and ip
 * filters and sort and paging arguments, or resolved from an NFeDevolucao.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface ITerminal
    {
        string Query { get; }
        void SaveTerminalImpressora(TerminalImpressora terminalImpressora);
        TerminalImpressora GetTerminalImpressora(string terminal, string aplicacao);
        int Count(string codigo, string ip);
        Terminal Get(string codigo);
        List<Terminal> GetAll(string codigo, string ip);
        List<Terminal> GetAll(string codigo, string ip, string sortExpression, int skip, int take);
        string GetQueryAll(string codigo, string ip);
        /// <summary>
        /// Save returns a Terminal, while SaveConfigTerminal returns nothing.
        /// </summary>
        Terminal Save(Terminal terminal);        
        Terminal Get(NFeDevolucao troca);

        void SaveConfigTerminal(string terminal, string descricao, string identificador);
        List<Terminal> GetAll();
        /// <summary>
        /// Both printer lookups take only the terminal code.
        /// </summary>
        string GetNomeImpressora(string codigoTerminal);
        string GetCodigoImpressora(string codigoTerminal);
        Terminal GetCurrent(string codigoTerminal);
    }
}
