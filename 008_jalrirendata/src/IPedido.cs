/*
 * Declares the contract for an order component that works on one held order and also on any order
 * named by a string key. Several members take no order key, such as CancelOrder(), CloseOrder,
 * TransformaPedidoEmPreVenda2, UpdateTotOrder and the OpenedPed, PedNumber and TotPed properties.
 * These can only act on state the implementation keeps or reaches through Context, so callers must
 * follow the implementation's order of opening, filling and closing. Results come back as entity
 * types from jalriren.entities, as lists of them, or as bool, string and void.
 */
using System;
using System.Collections.Generic;
using System.Data;
using jalriren.entities;
using System.Web;

namespace jalriren.data
{
    public interface IPedido
    {
      bool GetOperacaoVendaOriginal(string pedido);
      /// <summary>
      /// Setter only: a caller can hand in the web request context but can never read it back
      /// through this interface.
      /// </summary>
      HttpContext Context { set; }
      void AlterarOperacaoVenda(string codigoOperacao, string pedido);        
      string IdSaler { get; set; }
      Pedido GetOmni(string pedido);        
      List<RegraPagamento> GetRegraPagamento(string tipo, string codigoAdm);
      /// <summary>
      /// Nothing is returned, so whatever this produces must show up through the passed ItemPedido
      /// or elsewhere, never as a result value.
      /// </summary>
      void GetPrecoOperacao(string codigoOperacao, ItemPedido item);
      void UpdateStatusPedido(Pedido pedidoOrigem);
      void UpdateStatusPedidoItemOmni(Pedido pedidoOrigem);
      bool OpenOrderExterna(Pedido pedidoOrigem);
      bool OpenOrderExternaEcon(Pedido pedidoOrigem);
      void SetImpressoOMNI(string pedido, string codigoFilial);  
      List<Pedido> GetItensOMNI();              
      bool InsertItemOMNI(IPedidoProduto pItem, bool pTroca);
      string GetFilialDestino(string pedido);
      void UpdateFilialDestino(string pedido, string filialdestino);      
      void SetMarcadoTroca(string pedido, string filial, string codigobarra);
      /// <summary>
      /// OpenedPed and PedPositiveNumber are get-only, so their values come only from the
      /// implementation, while PedNumber can also be assigned by a caller.
      /// </summary>
      bool OpenedPed { get; }
      string PedNumber { get; set; }
      void SetTipoPedido(string pedido);
      string GetFilialCriacaoPedido(string pedido);
      string PedPositiveNumber { get; }
      RetornoPedido GetPrecoChavePedido(string ticket, string filial, string codigobarra, string cpf);
      List<ItemReferencia> GetItensComReferenciaTroca(string pedido, string filial);
      void Reopen(string pedido, StatusPedido statuspedido);
      int PesquisaEstoqueLoja { get; set; }
      /// <summary>
      /// Settable, so a caller can supply its own IPedidoTotal instance.
      /// </summary>
      IPedidoTotal TotPed { get; set; }
      string ValidaVendaSuspensa();
      void AlteraTerminal(string numero);      
      void Cancel(string pItem);
      /// <summary>
      /// This overload names no order, unlike the overload below that takes a number and a second
      /// string.
      /// </summary>
      bool CancelOrder();
      bool CancelOrder(string pPedNumber, string gerente);
      List<Pedido> GetPedidosImpressaoOMNI(string terminal);
      bool CloseOrder(string cpf);
      void SetOperator(string codigo, string codigoOperador);
      /// <summary>
      /// Takes exactly the filter arguments of the first GetAll overload, in the same order, so a
      /// row count and the matching rows can come from one filter set.
      /// </summary>
      int Count(string chaves, System.String cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, StatusOMNI? statusOmni, TipoOMNI? tipoOMNI);
      /// <summary>
      /// Two overloads that differ only by ticketPersonalizado, inserted after terminal. The
      /// remaining eight arguments keep their order, and each has a type distinct from its
      /// neighbours' except transportadora against InformacaoAdicional.
      /// </summary>
      void GenerateTicket(string pedido, string terminal, int gerarNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete);
      void GenerateTicket(string pedido, string terminal, string ticketPersonalizado, int gerarNFE, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete);
      Pedido Get(string pedido);
      int CountPedidoValidItens(string pedido);
      List<Pedido> GetAll(string chaves, System.String cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string codigoTerminal, StatusOMNI? statusOmni, TipoOMNI? tipoOMNI);
      /// <summary>
      /// sortexpression, skip and take sit between codigoVendedor and codigoTerminal, so the filter
      /// order here differs from Count. Adjacent string arguments can be swapped without a compile
      /// error.
      /// </summary>
      List<Pedido> GetAll(string chaves, System.String cpf, int? status, DateTime? emissaoDe, DateTime? emissaoAte, decimal? totalDe, decimal? totalAte, string codigoVendedor, string sortexpression, int skip, int take, string codigoTerminal, StatusOMNI? statusOmni, TipoOMNI? tipoOMNI);
      List<ItemPedido> GetItens(string pedido);
      List<Pedido> GetVendasSuspensas();
      string GetNextSequencialPreVenda();
      bool GetParamBloqueiaReabertura();
      int GetPedQtty();
      bool InsertItem(IPedidoProduto pItem, bool pTroca);
      bool InsertItem(IPedidoProduto pItem, bool pTroca, bool brinde);
      /// <summary>
      /// gerenteValidado comes before pTroca here, while InsertItem puts pTroca before brinde; two
      /// adjacent bools in different orders are easy to mix up.
      /// </summary>
      bool InsertItemGerenteValidado(IPedidoProduto pItem, bool gerenteValidado, bool pTroca);
      
      bool OpenOrder(string pBoleta);
                 
      bool OpenOrderSaler();        
      void RemoveItem(IPedidoProduto pItem);        
      void ReOpenOrder(string numeroPedido, bool cancelarPedido);
      /// <summary>
      /// The parameterless overload names no order, so it relies on the held order.
      /// </summary>
      DateTime RetornaDataPedido();
      DateTime RetornaDataPedido(string pedido);
      string TransformaPedidoEmPreVenda(int id);
      string TransformaPedidoEmPreVenda2();
      void UpdateItem(ItemPedido item);
      /// <summary>
      /// updatepgto defaults to true, so UpdateTotOrder() and UpdateTotOrder(true) are the same
      /// call; UpdateTotOrderTEF has no default and also names the order.
      /// </summary>
      void UpdateTotOrder(bool updatepgto = true);
      void UpdateTotOrderTEF(bool updatepgto, string pedido);
      bool ValidaData(int fatorDia);
      void AlteraClientePedido(string cpf, string pedido);
      void UpdateStatus(string pedido, StatusPedido statuspedido);
      void UpdateDescontoPedido(Pedido pedido);
      void UpdateDescontoFidelidadePedido(Pedido pedidio);
      void UpdateSlipDesconto(Pedido pedido);
      void UpdatePinCode(Pedido pedido);
      void UpdatePinCodeImpressa(Pedido pedido, string pincode);
      LojaOperacaoCliente GetLojaOperacaoCliente(string tipovarejo);
      List<Pedido> GetVendedorPedido(string terminal);
      List<Pedido> GetVendedorPedidoPersonalizado(string codigoTerminal, DateTime dtInicio, DateTime dtFIm);
      void RefreshVendedor(string pedido, string vendedor);
      void RefreshOperador(string pedido, string vendedor);
      bool SetTicketTroca(string tickettroca, string ticket, string codigofilial);
      void CreateCustomerCredit(Pedido pedido, decimal valor);
      decimal CreatePriceDiscount();
      bool InsertValeProdutoItem(IPedidoProduto pItem, bool pTroca, bool brinde);
      void ValidarTicketPersonalizado(string ticket);
      void ChangeVendorItem(Pedido pedido, ItemPedido itemPedido, Vendedor vendedor);
      void RemoveVendorItem(Pedido pedido);
      void ChangeVendor(Pedido pedido, Vendedor vendedor);
      void ChangeVendorsPedido(Pedido pedido, Vendedor vendedor);             
      void validateBoleta(string pBoleta);      
      void UpdateCPF(Pedido pedido, string cpf);
      void UpdateTipoLojaPedido(string numero);
      decimal GetMinPayment(string codPgto, string tipoPgto);
      bool ValidaTicketTroca(string tickettroca, string codigofilial);
      bool validEstoque(int v1, bool v2, IPedidoProduto numero);
      string ValidaLimiteNota(string uf);
      /// <summary>
      /// Shares GenerateTicket's shipping arguments but drops gerarNFE and appends codLoja.
      /// </summary>
      void FaturarPedido(string pedido, string terminal, string transportadora, int volumes, decimal peso, int tipoFrete, string InformacaoAdicional, bool indicaPresencial, decimal frete, string codLoja);
    }
}
