using System;

namespace jalriren.entities
{
    /// <summary>
    /// Linha do painel de terminais (procedure PainelTerminal): terminal, operador, data, valor e tipo de operação.
    /// Os nomes seguem as colunas devolvidas pela procedure.
    /// </summary>
    public class TotaisTerminalModel
    {
        public int CodTer { get; set; }
        public int CodOpe { get; set; }
        public DateTime DataCriacao { get; set; }
        public decimal Valor { get; set; }
        public string TipoOperacao { get; set; }
    }
}
