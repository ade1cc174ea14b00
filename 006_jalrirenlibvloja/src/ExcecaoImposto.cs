/*
 * Lists and edits tax-exception rows in ctb_excecao_imposto. GetAll reads every row ordered by id
 * and maps the rows with ConvertData. Update writes back the CST, class code and rate reduction
 * for one id and leaves the description untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using jalriren.data.Data;
using jalriren.entities;

namespace jalriren.libvloja
{
    public class ExcecaoImposto
    {
        private readonly Manager _manager;

        public ExcecaoImposto()
        {
            _manager = new Manager(HttpContext.Current);
        }

        public List<entities.ExcecaoImposto> GetAll()
        {
            string query = @"select id_excecao_imposto, DESC_EXCECAO, CST_IBS_CBS, CCLASSTRIB, RED_ALIQUOTA_CBS_IBS from ctb_excecao_imposto order by id_excecao_imposto";

            var list = ConvertData(_manager.SqlQuery(query));
            return list;
        }

        public void Update(entities.ExcecaoImposto item)
        {
            // ReducaoAliquota is written unquoted, or as the literal null when it has no value,
            // which clears the column.
            string sql = $@"update ctb_excecao_imposto set CST_IBS_CBS = '{Escape(item.CstIbsCbs)}', CCLASSTRIB = '{Escape(item.CClassTrib)}', RED_ALIQUOTA_CBS_IBS = {(item.ReducaoAliquota == null ? "null" : item.ReducaoAliquota.ToString())} where id_excecao_imposto = '{Escape(item.ID)}'";
            _manager.SqlExecute(sql);
        }

        private List<entities.ExcecaoImposto> ConvertData(TableControl data)
        {
            // Trims trailing blanks from the text columns. The rate goes through
            // ToDecimalNullable, matching the nullable value Update writes back.
            var list = data.DataTable.Select().ToList().Select(item => new entities.ExcecaoImposto
            {
                ID = item["id_excecao_imposto"]?.ToString().TrimEnd(),
                Descricao = item["DESC_EXCECAO"]?.ToString().TrimEnd(),
                ReducaoAliquota = item["RED_ALIQUOTA_CBS_IBS"].ToDecimalNullable(),
                CstIbsCbs = item["CST_IBS_CBS"]?.ToString().TrimEnd(),
                CClassTrib = item["CCLASSTRIB"]?.ToString().TrimEnd()

            }).ToList();
            return list;
        }

        private static string Escape(object value)
        {
            return value?.ToString().Replace("'", "''");
        }
    }
}
