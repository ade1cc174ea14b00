/*
 * Writes product label rows into the PrintTag table as a print queue, reads back the pending rows
 * for one or more terminals, and marks a row as printed. Each method builds its SQL as a string,
 * uses EscapeSql and ListaSql to quote text values, and runs it through the shared Manager. Rows
 * are inserted with status 0 and only status 0 rows are read back, so after UpdateEtiqueta a row
 * drops out of later GetAllEtiquetas results.
 */
using System;
using jalriren.entities;

namespace jalriren.nativedata
{
    using System.Collections.Generic;
    using System.Linq;
    using data;
    using data.Data;

    public partial class FilaImpressaoEtiquetaProduto : IFilaImpressaoEtiquetaProduto
    {
        private Manager _manager;

        /// <summary>
        /// The parameterless constructor creates its own Manager, while the other lets a caller
        /// pass one in to be shared.
        /// </summary>
        public FilaImpressaoEtiquetaProduto() : this(new Manager()) { }


        public FilaImpressaoEtiquetaProduto(Manager pManager)
        {
            this._manager = pManager;
        }

        /// <summary>
        /// Doubles each single quote so the text can sit inside a '...' SQL literal, for example
        /// O'Neil becomes O''Neil. A null value gives null, which String.Format and string
        /// concatenation insert as empty text.
        /// </summary>
        private static string EscapeSql(object value)
        {
            return value?.ToString()?.Replace("'", "''");
        }

        /// <summary>
        /// Turns a comma-separated list into items for a SQL IN clause. Tokens made only of digits
        /// stay bare, tokens that are already quoted are unquoted and then quoted again, and any
        /// other token is quoted. For example, 01, 'A''B', x becomes 01,'A''B','x'. Null or
        /// whitespace input is returned unchanged.
        /// </summary>
        private static string ListaSql(string valores)
        {
            if (string.IsNullOrWhiteSpace(valores))
                return valores;

            return string.Join(",", valores.Split(',').Select(v =>
            {
                var t = v.Trim();
                // Strips the surrounding quotes and undoes their doubling before the shared escape
                // below, so an already-quoted token is not escaped twice.
                if (t.Length >= 2 && t.StartsWith("'") && t.EndsWith("'"))
                    t = t.Substring(1, t.Length - 2).Replace("''", "'");
                else if (t.Length > 0 && t.All(c => c >= '0' && c <= '9'))
                    return t;
                // An empty token, such as one left by a trailing comma, becomes ''.
                return "'" + EscapeSql(t) + "'";
            }));
        }

        public void ImprimirPadrao(List<entities.EtiquetaProduto> lista)
        {
            foreach (var item in lista)
            {
                try
                {
                    // Truncates the name to 25 characters on the caller's own object, so the list
                    // still holds the shortened name after the call.
                    if (item.NomeProduto?.Length > 25)
                        item.NomeProduto = item.NomeProduto?.Substring(0, 25);




                    // ID comes from newid(), and StatusImpressao is fixed at '0', the pending
                    // state that GetAllEtiquetas filters on. Any comma in Preco or Desconto is
                    // replaced with a dot, so a comma-decimal culture still produces a SQL decimal
                    // such as 12.50.
                    string query = String.Format(@"
                    insert into PrintTag
                        (ID, CodigoBarra, CodigoProduto, Cor, Grade, Preco, Quantidade, DescontoProduto, 
                        CriadoEm,NomeProduto,StatusImpressao,Terminal,Tecido,Dimensao)
                    values
                        (newid(), '{0}', '{1}', 
                        '{2}', '{3}', 
                        '{4}', '{5}','{6}','{7}'
                        ,'{8}','0','{9}','{10}','{11}')"
                    , EscapeSql(item.CodigoBarra), EscapeSql(item.CodigoProduto), EscapeSql(item.Cor), EscapeSql(item.Grade),
                    item.Preco.ToString()?.Replace(",", "."), item.Quantidade, item.Desconto.ToString()?.Replace(",", "."), item.DataEmissao.ToSqlString(), EscapeSql(item.NomeProduto), EscapeSql(item.Terminal), EscapeSql(item.TipoTecido), item.Dimensao);

                    // Runs one statement per item. If one fails, the exception is rethrown and the
                    // remaining items are not inserted, while the earlier ones have already been
                    // executed.
                    _manager.SqlExecute(query);
                }
                catch (Exception)
                {

                    throw;
                }




            }

        }

        public void UpdateEtiqueta(entities.EtiquetaProduto item)
        {
            // Setting status 1 means this row no longer matches the filter in GetAllEtiquetas.
            string query = @"
                    Update  PrintTag " + " set " + " StatusImpressao = '1' where id = '" + EscapeSql(item.ID) + "'";


            _manager.SqlExecute(query);

        }

        public List<entities.EtiquetaProduto> GetAllEtiquetas(string terminal)
        {
            // terminal may list several terminals separated by commas, and ListaSql formats them
            // for the IN clause.
            string query = @"
                     select  *
                        from PrintTag  (nolock)
                        where Terminal in (" + ListaSql(terminal) + ") and StatusImpressao = 0";


            TableControl source = _manager.SqlQuery(query);

            // CodigoReferencia is filled from the same CodigoProduto column as CodigoProduto.
            List<entities.EtiquetaProduto> returnValue = source.DataTable.Select().ToList().Select(item => new entities.EtiquetaProduto()
            {
                ID = item["ID"].ToString(),
                CodigoBarra = item["CodigoBarra"].ToString(),
                CodigoProduto = item["CodigoProduto"].ToString(),
                CodigoReferencia = item["CodigoProduto"].ToString(),
                Terminal = item["Terminal"].ToString(),
                NomeProduto = item["NomeProduto"].ToString(),
                Cor = item["Cor"].ToString(),
                DataEmissao = item["CriadoEm"].ToDateTime(),
                Grade = item["Grade"].ToString(),
                Desconto = item["DescontoProduto"].ToDecimal(),
                Preco = item["Preco"].ToDecimal(),
                Quantidade = item["Quantidade"].ToInt32(),
                Dimensao = item["Dimensao"].ToInt32(),
                TipoTecido = item["Tecido"].ToString(),


            }).ToList();

            return returnValue;
        }
    }
}
