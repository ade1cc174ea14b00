/*
 * The outgoing movement as the Saida screen posts it: the movement (entities.Saida) with the
 * card pre-authorisation tokens and receipts of the screen, and the chosen lines of a transfer
 * suggestion.
 */
using System.Collections.Generic;

namespace jalriren.app.Models
{
    public class SaidaBe : jalriren.entities.Saida
    {
        /// <summary>Token of the pre-authorisation linked to a return (devolução).</summary>
        public string LINKED_TOKEN_DEV { get; set; }

        /// <summary>Token of the pre-authorisation linked at the acquirer (Stone).</summary>
        public string LINKED_TOKEN_STONE { get; set; }

        public List<RecebimentoBe> recebimentos { get; set; }

        public List<jalriren.entities.ItemSugestaoTransferencia> itensSugestaoTransferencia { get; set; }
    }

    /// <summary>A receipt (payment) of the screen with its acquirer pre-authorisation id.</summary>
    public class RecebimentoBe : jalriren.entities.Pagamento
    {
        public string idPreAutorizacao { get; set; }
    }
}
