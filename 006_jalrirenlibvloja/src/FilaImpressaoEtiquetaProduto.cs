/*
 * Keeps product price-label print queues in the database through a shared Manager. ImprimirPadrao
 * queues EtiquetaProduto labels in PrintTag with StatusImpressao 0. GetAllEtiquetas reads the
 * pending labels for a list of terminals. UpdateEtiqueta sets a label's StatusImpressao to 1 by
 * ID, so later reads no longer return it. Imprimir writes to a separate
 * FilaImpressaoEtiquetaProduto table from a different entity type. Every write sends one statement
 * per item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.data.Data;
using jalriren.entities;
using jalriren.data;

namespace jalriren.libvloja
{
    public class FilaImpressaoEtiquetaProduto : IFilaImpressaoEtiquetaProduto
    {
        private Manager _manager;

        /// <summary>
        /// Builds its own Manager. The other constructor lets the caller supply one.
        /// </summary>
        public FilaImpressaoEtiquetaProduto()
            : this(new Manager())
        {
        }

        public FilaImpressaoEtiquetaProduto(Manager pManager)
        {
            _manager = pManager;
        }

        public List<EtiquetaProduto> GetAllEtiquetas(string terminal)
        {
            // Turns a comma list into named parameters: "'01', 02 ,," is trimmed, unquoted and
            // filtered to ["01","02"], which become Terminal0="01" and Terminal1="02". A null
            // input becomes an empty list.
            var terminais = (terminal ?? string.Empty).Split(',')
                .Select(t => t.Trim().Trim('\'').Trim()).Where(t => t.Length > 0).Select((t, i) => new PairColumnValue("Terminal" + i, t)).ToArray();
            // With no terminals there is no query, so the statement never gets an empty "in ()"
            // list.
            if (!terminais.Any())
                return new List<EtiquetaProduto>();

            // The IN list is built from each pair's ParameterName, and the terminal values travel
            // as query parameters. StatusImpressao = 0 limits the result to labels not yet
            // printed.
            var source = _manager.SqlQuery("select * from PrintTag (nolock) where Terminal in (" + string.Join(", ", terminais.Select(t => t.ParameterName)) + ") and StatusImpressao = 0", terminais);

            // Some column names differ from the property names: CriadoEm feeds DataEmissao,
            // DescontoProduto feeds Desconto and Tecido feeds TipoTecido.
            return source.DataTable.Select().ToList().Select(item => new EtiquetaProduto()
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
                TipoTecido = item["Tecido"].ToString()
            }).ToList();
        }

        /// <summary>
        /// Inserts one row per item with a server-generated newid(), today's date as yyyyMMdd, and
        /// IMPRESSO 0.
        /// </summary>
        public void Imprimir(List<entities.FilaImpressaoEtiquetaProduto> lista)
        {
            foreach (var item in lista)
            {
                var sql = @"
                    insert into FilaImpressaoEtiquetaProduto
                        (ID, PRODUTO, DATA, DESCRICAO, CODIGOBARRAS, PRECO, CONTAGEM, IMPRESSO, PRECO_DE)
                    values
                        (newid(), '{0}', '{1}', 
                        '{2}', '{3}', 
                        '{4}', '{5}', 0, '{6}')";

                // Text values have their quotes doubled by Escape. The description is cut to its
                // first 20 characters. PrecoDe swaps a decimal comma for a dot, so 12.5 formatted
                // as "12,50" is written as "12.50".
                sql = string.Format(sql, Escape(item.Referencia), DateTime.Now.ToString("yyyyMMdd"), Escape(StringTools.SafeSubstring(item.Descricao, 0, 20)), Escape(item.CodigoBarras), item.Preco.ToString("f2"), item.Quantidade, item.PrecoDe.ToString("f2").Replace(",", "."));

                _manager.SqlExecute(sql);
            }
        }

        public void ImprimirPadrao(List<EtiquetaProduto> lista)
        {
            foreach (var item in lista)
            {
                // Names longer than 25 characters are cut on the caller's own object. A null name
                // skips this, because the null-conditional comparison is false.
                if (item.NomeProduto?.Length > 25)
                    item.NomeProduto = item.NomeProduto.Substring(0, 25);

                // Each label gets a new Guid and StatusImpressao 0, which makes it visible to
                // GetAllEtiquetas until UpdateEtiqueta marks it.
                var dq = new DataQuery("PrintTag");
                dq.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid()));
                dq.AddColumnItem(new PairColumnValue("CodigoBarra", item.CodigoBarra));
                dq.AddColumnItem(new PairColumnValue("CodigoProduto", item.CodigoProduto));
                dq.AddColumnItem(new PairColumnValue("Cor", item.Cor));
                dq.AddColumnItem(new PairColumnValue("Grade", item.Grade));
                dq.AddColumnItem(new PairColumnValue("Preco", item.Preco));
                dq.AddColumnItem(new PairColumnValue("Quantidade", item.Quantidade));
                dq.AddColumnItem(new PairColumnValue("DescontoProduto", item.Desconto));
                dq.AddColumnItem(new PairColumnValue("CriadoEm", item.DataEmissao.ToSqlString()));
                dq.AddColumnItem(new PairColumnValue("NomeProduto", item.NomeProduto));
                dq.AddColumnItem(new PairColumnValue("StatusImpressao", 0));
                dq.AddColumnItem(new PairColumnValue("Terminal", item.Terminal));
                dq.AddColumnItem(new PairColumnValue("Tecido", item.TipoTecido));
                dq.AddColumnItem(new PairColumnValue("Dimensao", item.Dimensao));
                _manager.SqlExecute(dq.InsertString());
            }
        }

        /// <summary>
        /// Marks one label as printed by setting StatusImpressao to 1 for its ID.
        /// </summary>
        public void UpdateEtiqueta(EtiquetaProduto item)
        {
            var dq = new DataQuery("PrintTag");
            dq.AddColumnItem(new PairColumnValue("StatusImpressao", 1));
            dq.AddWhereItem(new PairColumnValue("ID", item.ID));
            _manager.SqlExecute(dq.UpdateString());
        }

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal. A null value
        /// returns null.
        /// </summary>
        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
