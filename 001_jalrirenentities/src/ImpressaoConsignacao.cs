using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Pedido de impressão (retirada ou devolução) de uma consignação, na fila do serviço de impressão.
    /// </summary>
    public class ImpressaoConsignacao
    {
        public Guid ID { get; set; }
        public TipoImpressaoConsignacao TipoImpressao { get; set; }
        public Consignacao Consignacao { get; set; }
        public List<ItensImpressaoConsignacao> Itens { get; set; }
    }
}
