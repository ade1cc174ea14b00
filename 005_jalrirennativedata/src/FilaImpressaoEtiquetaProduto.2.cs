/*
 * Adds one row per label to the PrintTag print queue, stamped with the current terminal from
 * config and StatusImpressao 0. The name is cut to its first 25 characters. DescontoProduto holds
 * how far PrecoDe is above Preco, for example PrecoDe 100 and Preco 80 give 20. When PrecoDe is
 * not above Preco it is 0. Each row gets a new Guid as its ID, and an empty list inserts nothing.
 */
using System;
using System.Collections.Generic;
using jalriren.data.Data;

namespace jalriren.nativedata
{
    public partial class FilaImpressaoEtiquetaProduto
    {
        /// <summary>Põe as etiquetas na fila de impressão (PrintTag) do terminal corrente.</summary>
        public void Imprimir(List<entities.FilaImpressaoEtiquetaProduto> lista)
        {
            foreach (var item in lista)
            {
                var dq = new DataQuery("PrintTag");
                dq.AddColumnItem(new PairColumnValue("ID", Guid.NewGuid(), true));
                dq.AddColumnItem(new PairColumnValue("CodigoBarra", item.CodigoBarras));
                dq.AddColumnItem(new PairColumnValue("CodigoProduto", item.Referencia));
                dq.AddColumnItem(new PairColumnValue("NomeProduto", item.Descricao?.Length > 25 ? item.Descricao.Substring(0, 25) : item.Descricao));
                dq.AddColumnItem(new PairColumnValue("Preco", item.Preco));
                dq.AddColumnItem(new PairColumnValue("Quantidade", item.Quantidade));
                dq.AddColumnItem(new PairColumnValue("DescontoProduto", item.PrecoDe > item.Preco ? item.PrecoDe - item.Preco : 0m));
                dq.AddColumnItem(new PairColumnValue("CriadoEm", DateTime.Now));
                dq.AddColumnItem(new PairColumnValue("StatusImpressao", 0));
                dq.AddColumnItem(new PairColumnValue("Terminal", _manager.Config.Terminal));
                _manager.SqlExecute(dq.InsertString());
            }
        }
    }
}
