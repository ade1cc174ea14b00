/*
 * Represents one line of an order as a plain data holder. Private fields back property pairs that
 * store product, colour, size, barcode, quantity, pricing, discount and surcharge figures and
 * status flags exactly as given, and Tamanhos carries per-size quantities as TamanhoPedido
 * entries. A few members are derived rather than stored: Qtde mirrors Quantidade, ProdutoTipoId
 * turns Troca into a ProdutoTipoEnum number, and Desconto reads and writes DescontoUnitario.
 * Auto-properties hold the promotion engine's results and the owning Pedido. No setter validates
 * or recomputes anything, and every reference-typed field starts out null.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Totals are not derived: Total, PrecoLiquido and the discount amounts keep whatever was last
    /// assigned, so changing Quantidade or PrecoOriginal leaves Total stale until the caller sets
    /// it again.
    /// </summary>
    public class ItemPedido
    {
        private Guid _id;
        private int _item;
        private decimal _frete;
        private string _pedidoNumero;
        private Produto _produto;
        private string _cor;
        private string _descricaoCor;
        private string _codigoBarras;
        private string _tamanho;
        private string _grade;
        private int _quantidade;
        private StatusOMNI _status;
        private string _motivoCancelamento;
        private decimal _precoOriginal;
        private decimal _precoLiquido;
        /// <summary>
        /// Percentages use double while money amounts use decimal, and C# has no implicit
        /// conversion between them, so applying PercentualDesconto to PrecoOriginal needs an
        /// explicit cast.
        /// </summary>
        private double _percentualDesconto;
        private decimal _descontoUnitario;
        private double _percentualAcrescimo;
        private decimal _acrescimoUnitario;
        private decimal _total;
        /// <summary>
        /// Cancelado, status and motivoCancelamento are stored separately, and setting one never
        /// updates the others, so callers must keep them consistent.
        /// </summary>
        private bool _cancelado;
        private bool _troca;
        private bool _valeProduto;
        private string _numeroCartao;
        private Vendedor _vendedor;
        private bool _itemOmni;
        private bool _importadoOmni;
        /// <summary>
        /// This field is not initialised, so Tamanhos is null until a list is assigned, and adding
        /// sizes to a freshly created item throws NullReferenceException.
        /// </summary>
        private List<TamanhoPedido> _tamanhos;

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int Item
        {
            get { return _item; }
            set { _item = value; }
        }
        public decimal Frete
        {
            get { return _frete; }
            set { _frete = value; }
        }
        public string PedidoNumero
        {
            get { return _pedidoNumero; }
            set { _pedidoNumero = value; }
        }
        public Produto Produto
        {
            get { return _produto; }
            set { _produto = value; }
        }
        public string Cor
        {
            get { return _cor; }
            set { _cor = value; }
        }
        public string DescricaoCor
        {
            get { return _descricaoCor; }
            set { _descricaoCor = value; }
        }
        public string CodigoBarras
        {
            get { return _codigoBarras; }
            set { _codigoBarras = value; }
        }
        public string Tamanho
        {
            get { return _tamanho; }
            set { _tamanho = value; }
        }
        public string Grade
        {
            get { return _grade; }
            set { _grade = value; }
        }
        public int Quantidade
        {
            get { return _quantidade; }
            set { _quantidade = value; }
        }
        public StatusOMNI status
        {
            get { return _status; }
            set { _status = value; }
        }
        public string motivoCancelamento
        {
            get { return _motivoCancelamento; }
            set { _motivoCancelamento = value; }
        }
        public decimal PrecoOriginal
        {
            get { return _precoOriginal; }
            set { _precoOriginal = value; }
        }

        public decimal PrecoLiquido
        {
            get { return _precoLiquido; }
            set { _precoLiquido = value; }
        }

        public double PercentualDesconto
        {
            get { return _percentualDesconto; }
            set { _percentualDesconto = value; }
        }
        public decimal DescontoUnitario
        {
            get { return _descontoUnitario; }
            set { _descontoUnitario = value; }
        }
        
        public double PercentualAcrescimo
        {
            get { return _percentualAcrescimo; }
            set { _percentualAcrescimo = value; }
        }
        public decimal AcrescimoUnitario
        {
            get { return _acrescimoUnitario; }
            set { _acrescimoUnitario = value; }
        }
        public decimal Total
        {
            get { return _total; }
            set { _total = value; }
        }
        public bool Cancelado
        {
            get { return _cancelado; }
            set { _cancelado = value; }
        }
        public bool Troca
        {
            get { return _troca; }
            set { _troca = value; }
        }
        public bool ValeProduto
        {
            get { return _valeProduto; }
            set { _valeProduto = value; }
        }
        public string NumeroCartao
        {
            get { return _numeroCartao; }
            set { _numeroCartao = value; }
        }
        /// <summary>
        /// This is the only virtual member here, so a subclass can override how the seller is read
        /// or assigned.
        /// </summary>
        public virtual Vendedor Vendedor
        {
            get { return _vendedor; }
            set { _vendedor = value; }
        }
        public bool ItemOMNI
        {
            get { return _itemOmni; }
            set { _itemOmni = value; }
        }
        public bool importadoOMNI
        {
            get { return _importadoOmni; }
            set { _importadoOmni = value; }
        }
        public List<TamanhoPedido> Tamanhos 
        {
            get { return _tamanhos; }
            set { _tamanhos = value; }
        }

        /// <summary>Names the dashboard reads: quantity, and the exchange items as their own product type.</summary>
        public int Qtde => Quantidade;
        /// <summary>
        /// Troca true gives (int)MetaTroca = 2, and false gives (int)Produto = 1, because the cast
        /// returns the enum's explicit numbers.
        /// </summary>
        public int ProdutoTipoId => (int)(Troca ? ProdutoTipoEnum.MetaTroca : ProdutoTipoEnum.Produto);

        /// <summary>
        /// What the promotion engine answers for the line: the unit discount (DescontoUnitario), the
        /// promotional unit discount, whether each is authorised and the rule that gave it, the
        /// promotions the line is eligible for, the one considered and the alerts; IsRemove when the
        /// engine takes the line out (a gift no longer due), ItensWarning its warnings. Pedido is the
        /// order of the line.
        /// </summary>
        public decimal Desconto
        {
            // Desconto has no field of its own: setting Desconto to 5 makes DescontoUnitario 5,
            // and a later change to DescontoUnitario shows through Desconto.
            get { return DescontoUnitario; }
            set { DescontoUnitario = value; }
        }
        public bool DescontoAutorizado { get; set; }
        public string DescontoCodigoRegraVenda { get; set; }
        public decimal DescontoPromocional { get; set; }
        public bool DescontoPromocionalAutorizado { get; set; }
        public string DescontoPromocionalCodigoRegraVenda { get; set; }
        /// <summary>
        /// These lists are auto-properties with no initialiser, so they stay null until something
        /// assigns them.
        /// </summary>
        public List<string> PromocoesAlertas { get; set; }
        public string PromocoesConsiderada { get; set; }
        public List<string> PromocoesElegiveis { get; set; }
        public List<string> PromocoesAlertasPromocao { get; set; }
        public bool IsRemove { get; set; }
        public List<string> ItensWarning { get; set; }
        /// <summary>
        /// Pedido is not tied to PedidoNumero; each is set independently, so the two can disagree.
        /// </summary>
        public Pedido Pedido { get; set; }
    }

    /// <summary>
    /// The numbers are explicit and surface through ProdutoTipoId as plain ints, so renumbering a
    /// member changes what the dashboard reads.
    /// </summary>
    public enum ProdutoTipoEnum
    {
        Produto = 1,
        MetaTroca = 2
    }
}
