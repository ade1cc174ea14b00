using System;

namespace jalriren.services.core.Model
{
    /// <summary>
    /// Corpo das chamadas à API de etiquetas (Impressora.URLAPI): "/Etiqueta/GetPendente" pede o plano
    /// pendente da impressora; "/Etiqueta/SetImpresso" marca o plano como impresso ou não.
    /// </summary>
    public class PrintRequest
    {
        public Guid ImpressoraID { get; set; }

        public Guid PlanoImpressaoEtiquetaID { get; set; }

        public bool Impresso { get; set; }
    }
}
