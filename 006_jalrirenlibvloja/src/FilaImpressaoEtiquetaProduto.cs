using System;
using System.Collections.Generic;
using jalriren.entities;
using jalriren.data;

namespace jalriren.libvloja
{
    public class FilaImpressaoEtiquetaProduto : IFilaImpressaoEtiquetaProduto
    {
        private Manager _manager;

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
            return new List<EtiquetaProduto>();
        }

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

                sql = string.Format(sql, Escape(item.Referencia), DateTime.Now.ToString("yyyyMMdd"), Escape(StringTools.SafeSubstring(item.Descricao, 0, 20)), Escape(item.CodigoBarras), item.Preco.ToString("f2"), item.Quantidade, item.PrecoDe.ToString("f2").Replace(",", "."));

                _manager.SqlExecute(sql);
            }
        }

        public void ImprimirPadrao(List<EtiquetaProduto> lista)
        {
           
        }

        public void UpdateEtiqueta(EtiquetaProduto item)
        {
        }

        private static string Escape(string value)
        {
            return value?.Replace("'", "''");
        }
    }
}
