/*
 * Keeps a queue of pin codes to print, per terminal. Save inserts rows with Impresso 0. GetAll
 * reads the unprinted rows of this store's terminals, and SetImpresso marks a row as printed so
 * later GetAll calls skip it. ConvertData maps the table rows to entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    /// <summary>Fila de impressão de pin codes (FilaImpressaoPinCode), por terminal.</summary>
    public partial class FilaImpressaoPinCode
    {
        public void Save(entities.FilaImpressaoPinCode Item)
        {
            _manager.SqlExecute(@"insert into FilaImpressaoPinCode (PinCode, Vencimento, Desconto, TipoDesconto, Terminal, DataInicial, Impresso)
                    values (@pinCode, @vencimento, @desconto, @tipoDesconto, @terminal, @dataInicial, 0)",
                new PairColumnValue("@pinCode", Item.PinCode),
                new PairColumnValue("@vencimento", Item.Vencimento),
                new PairColumnValue("@desconto", Item.Desconto),
                new PairColumnValue("@tipoDesconto", Item.TipoDesconto),
                new PairColumnValue("@terminal", Item.terminal),
                new PairColumnValue("@dataInicial", Item.DataInicial));
        }

        public List<entities.FilaImpressaoPinCode> GetAll(string terminais)
        {
            var lista = (terminais ?? string.Empty).Split(',').Select(t => t.Trim().Trim('\'')).Where(t => t.Length > 0).ToList();
            var parametros = lista.Select((t, i) => new PairColumnValue("@terminal" + i, t)).ToList();

            var sql = @"select a.*
                    from FilaImpressaoPinCode a (nolock)
                        join [CTerminal] b (nolock) on b.[Codigo] = a.Terminal and b.[Filial.CodigoLoja] = @codigoFilial
                    where a.Impresso = 0"
                + (parametros.Count == 0 ? "" : " and a.Terminal in (" + string.Join(",", parametros.Select(p => p.ParameterName)) + ")");

            // Added after the IN list is built, so this parameter never enters the terminal
            // clause.
            parametros.Add(new PairColumnValue("@codigoFilial", _manager.Config.CodLoja));
            return ConvertData(_manager.SqlQuery(sql, parametros.ToArray()).DataTable);
        }

        /// <summary>
        /// Sets Impresso to 1 for the row with this ID. An ID that matches no row changes nothing.
        /// </summary>
        public void SetImpresso(int id)
        {
            _manager.SqlExecute("update FilaImpressaoPinCode set Impresso = 1 where ID = @id", new PairColumnValue("@id", id));
        }

        /// <summary>
        /// Expects the columns of FilaImpressaoPinCode. Vencimento and DataInicial are read as
        /// nullable dates.
        /// </summary>
        public List<entities.FilaImpressaoPinCode> ConvertData(DataTable dt)
        {
            return dt.Select().ToList().Select(item => new entities.FilaImpressaoPinCode
            {
                ID = item["ID"].ToInt32(),
                PinCode = item["PinCode"].ToString(),
                terminal = item["Terminal"].ToString(),
                Vencimento = item["Vencimento"].ToDateTimeNullable(),
                DataInicial = item["DataInicial"].ToDateTimeNullable(),
                Desconto = item["Desconto"].ToDecimal(),
                TipoDesconto = item["TipoDesconto"].ToInt32()
            }).ToList();
        }
    }
}
