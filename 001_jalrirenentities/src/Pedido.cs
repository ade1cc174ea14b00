/*
 * Holds one sales order as a mutable record: its identity and number, the customer, branch, seller
 * and operator, the items and payments, freight and carrier data, and several parallel sets of
 * money amounts. Almost every member is a field-backed property that stores and returns exactly
 * what was assigned. No setter recalculates totals or keeps related values in step. Three methods
 * work on the stored amounts. ApplyPercentualDesconto turns a percentage into Desconto using the
 * current Subtotal, GetPercentualDesconto derives a percentage back only for flat discounts, and
 * the private GetTotal combines the subtotal, the discounts and the freight. Subtotal must
 * therefore be set before the discount methods run.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Reference-typed members such as Itens, Pagamentos and every related entity start null, and
    /// nothing here creates them. Only ImportadoOMNI and Sequencial start with a non-default value.
    /// </summary>
    public class Pedido
    {
        #region Propriedades

        private Guid _ID;
        public Guid ID
        {
            get
            {
                return this._ID;
            }
            set
            {
                this._ID = value;
            }
        }

        /// <summary>
        /// GetTotal adds this on top of the discounted subtotal, except in its negative-subtotal
        /// branch, which returns 0 and ignores freight.
        /// </summary>
        private Decimal _Frete;
        public Decimal Frete
        {
            get
            {
                return _Frete;
            }
            set
            {
                _Frete = value;
            }
        }

        private string _Numero;
        public string Numero
        {
            get
            {
                return this._Numero;
            }
            set
            {
                this._Numero = value;
            }
        }

        private Cliente _Cliente;
        public virtual Cliente Cliente
        {
            get
            {
                return this._Cliente;
            }
            set
            {
                this._Cliente = value;
            }
        }

        /// <summary>
        /// This plain string is independent of TerminalPedido below. Assigning one leaves the other
        /// unchanged.
        /// </summary>
        private string _Terminal;
        public string Terminal
        {
            get
            {
                return this._Terminal;
            }
            set
            {
                this._Terminal = value;
            }
        }

        private Terminal _TerminalPedido;
        public virtual Terminal TerminalPedido
        {
            get
            {
                return this._TerminalPedido;
            }
            set
            {
                this._TerminalPedido = value;
            }
        }



        private Decimal _ValorTotalOMNI;
        public Decimal ValorTotalOMNI
        {
            get
            {
                return this._ValorTotalOMNI;
            }
            set
            {
                this._ValorTotalOMNI = value;
            }
        }

        string _SequencialPreVenda;
        public string SequencialPreVenda
        {
            get
            {
                return this._SequencialPreVenda;
            }
            set
            {
                this._SequencialPreVenda = value;
            }
        }

        DateTime _Emissao;
        public DateTime Emissao
        {
            get
            {
                return this._Emissao;
            }
            set
            {
                this._Emissao = value;
            }
        }

        /// <summary>
        /// This starts null and is never created by the class. Readers that must not fail on a
        /// missing list can use ItensPedido instead.
        /// </summary>
        List<ItemPedido> _Itens;
        public virtual List<ItemPedido> Itens
        {
            get
            {
                return this._Itens;
            }
            set
            {
                this._Itens = value;
            }
        }

        /// <summary>
        /// This starts null too, and nothing in the class adds these payments up into Pago.
        /// </summary>
        List<Pagamento> _Pagamentos;
        public virtual List<Pagamento> Pagamentos
        {
            get
            {
                return this._Pagamentos;
            }
            set
            {
                this._Pagamentos = value;
            }
        }

        private int _Qtde;
        public int Qtde
        {
            get
            {
                return this._Qtde;
            }
            set
            {
                this._Qtde = value;
            }
        }

        int _QtdeTroca;
        public int QtdeTroca
        {
            get
            {
                return this._QtdeTroca;
            }
            set
            {
                this._QtdeTroca = value;
            }
        }

        decimal _ValorTroca;
        public decimal ValorTroca
        {
            get
            {
                return this._ValorTroca;
            }
            set
            {
                this._ValorTroca = value;
            }
        }

        /// <summary>
        /// Both discount methods use this as their base. It is assigned from outside and is not
        /// summed from Itens here.
        /// </summary>
        private Decimal _Subtotal;
        public Decimal Subtotal
        {
            get
            {
                return this._Subtotal;
            }
            set
            {
                this._Subtotal = value;
            }
        }

        /// <summary>
        /// new Decimal() is zero, the same value the field would get by default.
        /// </summary>
        decimal _Desconto = new Decimal();
        public Decimal Desconto
        {
            get
            {
                return this._Desconto;
            }
            set
            {
                this._Desconto = value;
            }
        }

        /// <summary>
        /// ApplyPercentualDesconto sets this. While it is above zero, GetPercentualDesconto treats
        /// the discount as percentage-based and returns 0.
        /// </summary>
        Decimal _PercentualDesconto;
        public Decimal PercentualDesconto
        {
            get
            {
                return this._PercentualDesconto;
            }
            set
            {
                this._PercentualDesconto = value;
            }
        }

        private decimal _Acrescimo;
        public decimal Acrescimo
        {
            get
            {
                return _Acrescimo;
            }
            set
            {
                _Acrescimo = value;
            }
        }

        private decimal _PercentualAcrescimo;
        public decimal PercentualAcrescimo
        {
            get
            {
                return _PercentualAcrescimo;
            }
            set
            {
                _PercentualAcrescimo = value;
            }
        }

        /// <summary>
        /// GetTotal subtracts this together with Desconto and DescontoCondicaoPagamento.
        /// ApplyPercentualDesconto never touches it.
        /// </summary>
        private Decimal _DescontoFidelidade;
        public Decimal DescontoFidelidade
        {
            get
            {
                return _DescontoFidelidade;
            }
            set
            {
                _DescontoFidelidade = value;
            }
        }

        private decimal _DescontoCondicaoPagamento;
        public Decimal DescontoCondicaoPagamento
        {
            get
            {
                return _DescontoCondicaoPagamento;
            }
            set
            {
                _DescontoCondicaoPagamento = value;
            }
        }

        /// <summary>
        /// This value is only stored. GetTotal computes a figure from the other amounts but never
        /// writes it here, so callers must assign Total themselves. GetTotal also reads this stored
        /// value to decide its branch.
        /// </summary>
        private Decimal _Total;
        public Decimal Total
        {
            get
            {
                return this._Total;
            }
            set
            {
                this._Total = value;
            }
        }

        decimal _Pago = new Decimal();
        public Decimal Pago
        {
            get
            {
                return this._Pago;
            }
            set
            {
                this._Pago = value;
            }
        }

        /// <summary>
        /// The backing field is nullable while the property is not. The getter maps a null field to
        /// 0, and the setter always stores a non-null value.
        /// </summary>
        decimal? _Resgatado = new Decimal();
        public decimal Resgatado
        {
            get
            {
                return this._Resgatado == null ? 0 : this._Resgatado.Value;
            }
            set
            {
                this._Resgatado = value;
            }
        }

        StatusPedido _Status;
        public StatusPedido Status
        {
            get
            {
                return this._Status;
            }
            set
            {
                this._Status = value;
            }
        }

        Filial _Filial;
        public virtual Filial Filial
        {
            get
            {
                return this._Filial;
            }
            set
            {
                this._Filial = value;
            }
        }

        Vendedor _Vendedor;
        public virtual Vendedor Vendedor
        {
            get
            {
                return this._Vendedor;
            }
            set
            {
                this._Vendedor = value;
            }
        }

        Vendedor _Operador;
        public virtual Vendedor Operador
        {
            get
            {
                return this._Operador;
            }
            set
            {
                this._Operador = value;
            }
        }

        string _CodigoOperador;
        public string CodigoOperador
        {
            get
            {
                return this._CodigoOperador;
            }
            set
            {
                this._CodigoOperador = value;
            }
        }

        TipoPedido _TipoPedido;
        public virtual TipoPedido TipoPedido
        {
            get
            {
                return this._TipoPedido;
            }
            set
            {
                this._TipoPedido = value;
            }
        }

        /// <summary>
        /// GetTotal may lower this object's Valor in place. Any other holder of the same instance
        /// sees that change.
        /// </summary>
        CondicaoPagamento _CondicaoPagamento;
        public virtual CondicaoPagamento CondicaoPagamento
        {
            get
            {
                return this._CondicaoPagamento;
            }
            set
            {
                this._CondicaoPagamento = value;
            }
        }

        TabelaPreco _TabelaPreco;
        public virtual TabelaPreco TabelaPreco
        {
            get
            {
                return this._TabelaPreco;
            }
            set
            {
                this._TabelaPreco = value;
            }
        }

        OperacaoVenda _OperacaoVenda;
        public virtual OperacaoVenda OperacaoVenda
        {
            get
            {
                return this._OperacaoVenda;
            }
            set
            {
                this._OperacaoVenda = value;
            }
        }

        Venda _Venda;
        public virtual Venda Venda
        {
            get
            {
                return this._Venda;
            }
            set
            {
                this._Venda = value;
            }
        }

        string _Observacao;
        public string Observacao
        {
            get
            {
                return this._Observacao;
            }
            set
            {
                this._Observacao = value;
            }
        }

        string _PinCode;
        public string PinCode
        {
            get
            {
                return this._PinCode;
            }
            set
            {
                this._PinCode = value;
            }
        }

        DateTime _CriadoEm;
        public DateTime CriadoEm
        {
            get
            {
                return this._CriadoEm;
            }
            set
            {
                this._CriadoEm = value;
            }
        }

        /// <summary>
        /// Change is a double here, while ValorTrocoOficial and ValorTrocoAbatido are decimal.
        /// Combining them needs an explicit conversion.
        /// </summary>
        double _Troco;
        public double Troco
        {
            get
            {
                return this._Troco;
            }
            set
            {
                this._Troco = value;
            }
        }

        /// <summary>
        /// The type is nullable, so null, true and false are three distinct stored states, and a
        /// new order starts at null.
        /// </summary>
        bool? _PedidoGeraCreditoEspecial;
        public bool? PedidoGeraCreditoEspecial
        {
            get
            {
                return this._PedidoGeraCreditoEspecial;
            }
            set
            {
                this._PedidoGeraCreditoEspecial = value;
            }
        }

        string _PeriodoPedido;
        public string PeriodoPedido
        {
            get
            {
                return this._PeriodoPedido;
            }
            set
            {
                this._PeriodoPedido = value;
            }
        }

        ProcessoTrocaPedido _processoTroca;
        public ProcessoTrocaPedido processoTroca
        {
            get
            {
                return this._processoTroca;
            }
            set
            {
                this._processoTroca = value;
            }
        }

        Transportadora _Transportadora;
        public Transportadora Transportadora
        {
            get
            {
                return this._Transportadora;
            }
            set
            {
                this._Transportadora = value;
            }
        }

        int _TipoFrete;
        public int TipoFrete
        {
            get
            {
                return this._TipoFrete;
            }
            set
            {
                this._TipoFrete = value;
            }
        }

        int _Volume;
        public int Volume
        {
            get
            {
                return this._Volume;
            }
            set
            {
                this._Volume = value;
            }
        }

        decimal _Peso;
        public decimal Peso
        {
            get
            {
                return this._Peso;
            }
            set
            {
                this._Peso = value;
            }
        }

        int _percentualConversao;
        public int percentualConversao
        {
            get
            {
                return this._percentualConversao;
            }
            set
            {
                this._percentualConversao = value;
            }
        }

        string _InformacaoAdicional;
        public string InformacaoAdicional
        {
            get
            {
                return this._InformacaoAdicional;
            }
            set
            {
                this._InformacaoAdicional = value;
            }
        }

        string _SlipDesconto;
        public string SlipDesconto
        {
            get
            {
                return this._SlipDesconto;
            }
            set
            {
                this._SlipDesconto = value;
            }
        }



        decimal _EmiteNFE;
        public decimal EmiteNFE
        {
            get
            {
                return this._EmiteNFE;
            }
            set
            {
                this._EmiteNFE = value;
            }
        }

        string _PedidoOMNI;
        public string PedidoOMNI
        {
            get
            {
                return this._PedidoOMNI;
            }
            set
            {
                this._PedidoOMNI = value;
            }
        }

        /// <summary>
        /// This starts true, unlike the other flags. Where it should be false, a caller must clear
        /// it explicitly.
        /// </summary>
        bool _ImportadoOMNI = true;
        public bool ImportadoOMNI
        {
            get
            {
                return this._ImportadoOMNI;
            }
            set
            {
                this._ImportadoOMNI = value;
            }
        }


        string _FilialOMNI;
        public string FilialOMNI
        {
            get
            {
                return _FilialOMNI;
            }
            set
            {
                this._FilialOMNI = value;
            }
        }




        /// <summary>
        /// This also starts true, so an order built without setting it keeps true.
        /// </summary>
        bool _Sequencial = true;
        public bool Sequencial
        {
            get
            {
                return this._Sequencial;
            }
            set
            {
                this._Sequencial = value;
            }
        }

        /// <summary>
        /// This and the next three properties form one set of subtotal, total, paid and change
        /// amounts, and the four Abatido properties after them form a second set. The class stores
        /// each value as given and never derives one set from the other or from Subtotal and Total.
        /// </summary>
        private Decimal _SubtotalOficial = new Decimal();
        public Decimal SubtotalOficial
        {
            get
            {
                return this._SubtotalOficial;
            }
            set
            {
                this._SubtotalOficial = value;
            }
        }

        decimal _TotalOficial;
        public Decimal TotalOficial
        {
            get
            {
                return this._TotalOficial;
            }
            set
            {
                this._TotalOficial = value;
            }
        }

        decimal _PagoOficial = new Decimal();
        public Decimal PagoOficial
        {
            get
            {
                return this._PagoOficial;
            }
            set
            {
                this._PagoOficial = value;
            }
        }

        decimal _ValorTrocoOficial;
        public decimal ValorTrocoOficial
        {
            get
            {
                return this._ValorTrocoOficial;
            }
            set
            {
                this._ValorTrocoOficial = value;
            }
        }

        private Decimal _SubtotalAbatido;
        public Decimal SubtotalAbatido
        {
            get
            {
                return this._SubtotalAbatido;
            }
            set
            {
                this._SubtotalAbatido = value;
            }
        }

        decimal _TotalAbatido;
        public Decimal TotalAbatido
        {
            get
            {
                return this._TotalAbatido;
            }
            set
            {
                this._TotalAbatido = value;
            }
        }

        decimal _PagoAbatido = new Decimal();
        public Decimal PagoAbatido
        {
            get
            {
                return this._PagoAbatido;
            }
            set
            {
                this._PagoAbatido = value;
            }
        }

        decimal _ValorTrocoAbatido;
        public decimal ValorTrocoAbatido
        {
            get
            {
                return this._ValorTrocoAbatido;
            }
            set
            {
                this._ValorTrocoAbatido = value;
            }
        }

        /// <summary>Names the dashboard reads: emission date, seller's name, total and items.</summary>
        public DateTime? DataCriacao => Emissao;
        /// <summary>
        /// The null-conditional access returns null instead of throwing when no Vendedor is set.
        /// </summary>
        public string NomeUsuario => Vendedor?.Nome;
        /// <summary>
        /// This wraps the non-nullable Total, so despite its nullable type it is never actually
        /// null.
        /// </summary>
        public decimal? ValorTotal => Total;
        /// <summary>
        /// When Itens is null, each read returns a fresh empty list that is not stored, so items
        /// added to it are lost. To keep items, assign a list to Itens and add to that.
        /// </summary>
        public List<ItemPedido> ItensPedido => Itens ?? new List<ItemPedido>();

        #endregion

        #region Metodos

        /// <summary>
        /// Reports the discount as a percentage of Subtotal only when it was entered as a flat
        /// amount. If PercentualDesconto is zero or negative and Desconto is positive, it returns
        /// Desconto*100/Subtotal rounded to two places, otherwise 0. For example, Desconto 15 on
        /// Subtotal 200 gives 7.50. After ApplyPercentualDesconto(10) it returns 0, because
        /// PercentualDesconto is already set.
        /// </summary>
        public decimal GetPercentualDesconto()
        {
            if (!(this.PercentualDesconto > 0) && this.Desconto > 0)
                return Math.Round(this.Desconto * 100 / this.Subtotal, 2);
            else
                return 0;
        }

        /// <summary>
        /// Computes the order total without assigning Total. Normally it returns Subtotal minus
        /// Desconto, DescontoCondicaoPagamento and DescontoFidelidade, plus Frete. For example,
        /// Subtotal 100 with discounts 10, 5 and 2 and Frete 8 gives 91. The special branch needs
        /// three things together: a negative Subtotal, a payment condition, and a stored Total
        /// above zero. Otherwise a negative Subtotal goes through the normal formula and can yield
        /// a negative result.
        /// </summary>
        Decimal GetTotal()
        {
            //se o desconto foi maior que o subtotal, subtrai o valor excedente da cond de pagto
            if (this.Subtotal < 0 && this.CondicaoPagamento != null && this.Total > 0)
            {
                // A negative Subtotal is the discount in excess, and adding it lowers the payment
                // condition's Valor. For example, Subtotal -5 on Valor 100 leaves 95. The change
                // happens on every call, so calling GetTotal twice in this state subtracts the
                // excess twice.
                this.CondicaoPagamento.Valor += this.Subtotal;
                // The total is then zero, and neither freight nor the other discount fields are
                // applied.
                return 0;
            }
            else
                return (this.Subtotal - (Desconto + DescontoCondicaoPagamento + DescontoFidelidade)) + Frete;
        }

        /// <summary>
        /// Stores the percentage and converts it to an amount from the current Subtotal. The amount
        /// is rounded to two places with Math.Round's default midpoint-to-even rule. For example,
        /// Subtotal 199.90 at 10 percent gives 19.99, and an exact 12.345 would round to 12.34.
        /// Desconto is not recalculated if Subtotal changes later, so call this once Subtotal is
        /// final.
        /// </summary>
        public void ApplyPercentualDesconto(Decimal percentualDesconto)
        {
            // Storing the percentage first means GetPercentualDesconto returns 0 afterwards for
            // any positive percentage, since it then treats the discount as percentage-based. A
            // zero or negative percentage leaves that method free to derive a percentage from
            // Desconto.
            this.PercentualDesconto = percentualDesconto;
            this.Desconto = Math.Round((this.Subtotal * percentualDesconto / 100), 2);
        }
        #endregion
    }
}
