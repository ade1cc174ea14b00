/*
 * Holds one Pagamento entry as plain settable data: a TipoPagamento, a due date, amounts and
 * flags, an optional detail object for each payment form, and references to a Venda and a Pedido.
 * It has no logic of its own.
 */
using System;
using System.Windows.Forms;

namespace jalriren.entities
{
    public class Pagamento
    {
        public virtual TipoPagamento Tipo { get; set; }
        public DateTime Vencimento { get; set; }
        public string Parcela { get; set; }
        public decimal Valor { get; set; }
        public string Nome { get; set; }
        public decimal ValorCancelado { get; set; }
        public virtual TituloPagamento Titulo { get; set; }
        public virtual ChequePagamento Cheque { get; set; }
        public virtual DuplicataPagamento Duplicata { get; set; }
        public virtual CartaoPagamento Cartao { get; set; }
        public virtual CarteiraDigital CarteiraDigital { get; set; }
        /// <summary>
        /// Starts as true, so a new instance counts as confirmed until a caller sets it to false.
        /// </summary>
        public bool Confirmado { get; set; } = true;
        public virtual Venda Venda { get; set; }
        public virtual Pedido Pedido { get; set; }
        public decimal Troco { get; set; }
        /// <summary>
        /// Nullable, so an entry can have no TEFID at all.
        /// </summary>
        public Guid? TEFID { get; set; }
        /// <summary>
        /// Also starts as true, so a caller has to clear it explicitly.
        /// </summary>
        public Boolean DisableParcel { get; set; } = true;
        public decimal ValorParcelaMinima { get; set; }
    }
}
