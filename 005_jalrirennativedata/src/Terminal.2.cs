/*
 * Stores a terminal's description and identifier in ConfigTerminal with one SQL batch that updates
 * the terminal's row, or inserts one when the terminal has no row yet.
 */
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public partial class Terminal
    {
        /// <summary>Grava a descrição e o identificador do terminal (ConfigTerminal), incluindo quando não existe.</summary>
        public void SaveConfigTerminal(string terminal, string descricao, string identificador)
        {
            // @@ROWCOUNT holds the row count of the update just before it, so the insert runs only
            // when no row had this terminal; an existing terminal is updated in place and not
            // added again.
            var sql = @"update ConfigTerminal set Descricao = @descricao, Identificador = @identificador where Terminal = @terminal
                if @@ROWCOUNT = 0
                begin
                    insert into ConfigTerminal (Descricao, Terminal, Identificador) values (@descricao, @terminal, @identificador)
                end";

            _manager.SqlExecute(sql,
                new PairColumnValue("@descricao", descricao),
                new PairColumnValue("@identificador", string.IsNullOrWhiteSpace(identificador) ? null : identificador),
                new PairColumnValue("@terminal", terminal));
        }
    }
}
