/*
 * Prints price labels. Print hands the labels to the label print API as one print plan
 * (biz.CoreEtiqueta, AppSettings Impressora.URLAPI), where the label printers' service picks it up.
 * PrintQueue puts queue labels in the label queue (biz.FilaImpressaoEtiquetaProduto) and renders
 * them with the site's label template (Content/Etiquetas/etiqueta.txt), or renders product labels
 * as the printer's batch (biz.FilaImpressaoEtiquetaProduto.GenerateBatch).
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jalriren.entities;
using jalriren.entities.extended;

namespace jalriren.services.service
{
    public class WordService
    {
        readonly string raiz;

        /// <param name="raiz">The site's physical folder, which holds the label template.</param>
        public WordService(string raiz)
        {
            this.raiz = raiz;
        }

        /// <summary>
        /// Sends the labels to the print API and returns the plan as the API queued it; nothing is
        /// sent for an empty list.
        /// </summary>
        public PlanoImpressaoEtiqueta Print(List<EtiquetaProduto> etiquetas)
        {
            if (etiquetas == null || etiquetas.Count == 0)
                return null;

            var plano = new PlanoImpressaoEtiqueta
            {
                ID = Guid.NewGuid(),
                Nome = "Etiquetas " + DateTime.Now.ToString("yyyy-MM-dd HH:mm"),
                Qtty = etiquetas.Sum(e => e.Quantidade),
                Etiquetas = etiquetas
            };
            return new jalriren.biz.CoreEtiqueta<PlanoImpressaoEtiqueta, PlanoImpressaoEtiqueta>().Post(plano, "Etiqueta/Imprimir");
        }

        /// <summary>
        /// Queues the labels and renders one copy of the template per label piece, the copies
        /// separated by '|'.
        /// </summary>
        public List<PrintResult> PrintQueue(List<FilaImpressaoEtiquetaProduto> etiquetas)
        {
            if (etiquetas == null || etiquetas.Count == 0)
                return new List<PrintResult>();

            jalriren.biz.FilaImpressaoEtiquetaProduto.Imprimir(etiquetas);

            var modelo = File.ReadAllText(Path.Combine(raiz, "Content", "Etiquetas", "etiqueta.txt"));
            var copias = etiquetas.SelectMany(e => Enumerable.Repeat(modelo
                .Replace("{Referencia}", e.Referencia)
                .Replace("{Descricao}", e.Descricao)
                .Replace("{CodigoBarras}", e.CodigoBarras)
                .Replace("{Preco}", e.Preco.ToString("C"))
                .Replace("{PrecoDe}", e.PrecoDe.ToString("C")), Math.Max(e.Quantidade, 1)));

            return new List<PrintResult> { new PrintResult { Data = string.Join("|", copias) } };
        }

        /// <summary>Renders the labels, each as many times as its quantity, as one printer batch.</summary>
        public List<PrintResult> PrintQueue(List<EtiquetaProduto> etiquetas)
        {
            if (etiquetas == null || etiquetas.Sum(e => e.Quantidade) == 0)
                return new List<PrintResult>();

            return new List<PrintResult> { new PrintResult { Data = jalriren.biz.FilaImpressaoEtiquetaProduto.GenerateBatch(etiquetas) } };
        }
    }
}
