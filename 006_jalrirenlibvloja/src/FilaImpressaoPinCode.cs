/*
 * Stores and reads a PIN-code print queue in FilaImpressaoPinCode. Save inserts a PIN with its due
 * date, discount and terminal. GetAll returns unprinted rows (Impresso '0') whose terminal belongs
 * to the configured store in LOJA_TERMINAIS, optionally narrowed to a comma-separated terminal
 * list. SetImpresso flags a row by id so GetAll skips it afterwards. ConvertData maps the returned
 * rows to entities.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using jalriren.entities;
using jalriren.data;

namespace jalriren.libvloja
{
    public class FilaImpressaoPinCode : IFilaImpressaoPinCode
    {
        private Manager _manager;

        public FilaImpressaoPinCode()
            : this(new Manager())
        {
        }

        public FilaImpressaoPinCode(Manager pManager)
        {
            _manager = pManager;
        }

        public void Save(entities.FilaImpressaoPinCode Item)
        {
            var sql = @"insert into FilaImpressaoPinCode(PinCode, Vencimento, desconto, tipodesconto, terminal, DataInicial )
                                          values('{0}', '{1}', '{2}', '{3}', '{4}', {5})";

            // Vencimento must have a value, because Nullable.Value throws
            // InvalidOperationException when empty. DataInicial becomes either a quoted yyyyMMdd
            // date or the bare word null, which is why {5} has no quotes in the template.
            sql = string.Format(sql, Escape(Item.PinCode), Item.Vencimento.Value.ToString("yyyyMMdd"), Item.Desconto, Item.TipoDesconto, Escape(Item.terminal), Item.DataInicial.HasValue ? "'" + Item.DataInicial.Value.ToString("yyyyMMdd") + "'" : "null");

            _manager.SqlExecute(sql);
        }

        public List<entities.FilaImpressaoPinCode> GetAll(string terminais)
        {
            // The inner join keeps only terminals registered to _manager.Config.CodLoja. A blank
            // terminais adds no terminal filter, so every store terminal is included.
            string sql = @"
                select * 
                    from FilaImpressaoPinCode fit (nolock)
                        inner join LOJA_TERMINAIS (nolock) lt on lt.Terminal = fit.Terminal and codigo_filial = '" + _manager.Config.CodLoja + @"'
                    where
                         Impresso = '0'
                    " + (string.IsNullOrWhiteSpace(terminais) ? "" : " and fit.terminal in (" + ListaTerminais(terminais) + ") ") + @"
                    ";

            var dt = _manager.SqlQuery(sql).DataTable;

            return this.ConvertData(dt);
        }

        public void SetImpresso(int id)
        {
            // Sets Impresso to 1 for the row with this id.
            var sql = string.Format(@"update FilaImpressaoPinCode set Impresso = 1 where id = '{0}'", id);
            _manager.SqlExecute(sql);
        }

        public List<entities.FilaImpressaoPinCode> ConvertData(DataTable dt)
        {
            // Maps each row by column name. DataInicial stays nullable, and the id column becomes
            // the int ID used by SetImpresso.
            var itens = dt.Select().ToList().Select(item => new entities.FilaImpressaoPinCode
            {
                Desconto = item["desconto"].ToDecimal(),
                PinCode = item["PinCode"].ToString(),
                terminal = item["terminal"].ToString(),
                DataInicial = item["DataInicial"].ToDateTimeNullable(),
                TipoDesconto = item["TipoDesconto"].ToInt32(),
                ID = item["id"].ToInt32(),
                Vencimento = item["Vencimento"].ToDateTime()
            }).ToList();

            return itens;
        }

        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// Example: "01, '02'" becomes "'01','02'". Each entry is trimmed, stripped of quotes,
        /// escaped and quoted again.
        /// </summary>
        private static string ListaTerminais(string terminais)
        {
            return string.Join(",", terminais.Split(',').Select(t => "'" + Escape(t.Trim().Trim('\'')) + "'"));
        }
    }
}
