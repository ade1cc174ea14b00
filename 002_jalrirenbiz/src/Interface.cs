/*
 * Picks the data-access back end for the business layer. Every factory method reads
 * Config.IsNativo at call time and returns a new object typed as the matching jalriren.data
 * interface. The object comes from jalriren.libvloja when the flag is false and from
 * jalriren.nativedata when it is true. Nothing is cached, so every call constructs a fresh
 * instance, and a change to IsNativo is seen on the next call. Business classes such as
 * FilaNotasCancelamento, FormasPGTO and NFeDevolucao ask for a service here on each operation
 * instead of constructing an implementation themselves.
 */
using System.Web;
using jalriren.entities;
using jalriren.libvloja;

namespace jalriren.biz
{
    /// <summary>
    /// Every member has the same shape: the libvloja branch runs when IsNativo is false and the
    /// nativedata branch when it is true. A new back-end type therefore needs one more method of
    /// this form, with a class of the same name in both namespaces.
    /// </summary>
    public static class Interface
    {
        /// <summary>
        /// The HttpContext goes into whichever Manager is built, and neither branch checks it for
        /// null here.
        /// </summary>
        public static data.IManager CreateManager(HttpContext context)
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Manager(context);
            }
            else
            {
                return new jalriren.nativedata.Manager(context);
            }
        }

        /// <summary>
        /// Same choice as the overload above, but the Manager is constructed without an
        /// HttpContext.
        /// </summary>
        public static data.IManager CreateManager()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Manager(); ;
            }
            else
            {
                return new jalriren.nativedata.Manager();
            }
        }

        /// <summary>
        /// Reads Config.IsNativo before any IConfig exists, so that flag must be readable without
        /// an IConfig instance.
        /// </summary>
        public static data.IConfig CreateConfig()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Config(); ;
            }
            else
            {
                return new jalriren.nativedata.Config();
            }
        }

        /// <summary>
        /// Returns a new Compra from the active back end, with no shared instance between callers.
        /// </summary>
        public static data.ICompra CreateCompra()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Compra();
            }
            else
            {
                return new jalriren.nativedata.Compra();
            }
        }

        /// <summary>
        /// Returns a new Consumivel implementation chosen by IsNativo at this moment.
        /// </summary>
        public static data.IConsumivel CreateConsumivel()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Consumivel();
            }
            else
            {
                return new jalriren.nativedata.Consumivel();
            }
        }

        /// <summary>
        /// Returns a new Cliente for the current back end; callers get a separate object each time.
        /// </summary>
        public static data.ICliente CreateCliente()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Cliente();
            }
            else
            {
                return new jalriren.nativedata.Cliente();
            }
        }

        /// <summary>
        /// Returns a new Caixa from libvloja or nativedata, according to IsNativo.
        /// </summary>
        public static data.ICaixa CreateCaixa()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Caixa();
            }
            else
            {
                return new jalriren.nativedata.Caixa();
            }
        }

        /// <summary>
        /// Returns a new Contato implementation chosen the same way as every other factory here.
        /// </summary>
        public static data.IContato CreateContato()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Contato();
            }
            else
            {
                return new jalriren.nativedata.Contato();
            }
               
        }

        /// <summary>
        /// Returns a new EntidadeAuxiliar from the back end selected by IsNativo.
        /// </summary>
        public static data.IEntidadeAuxiliar CreateEntidadeAuxiliar()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.EntidadeAuxiliar();
            }
            else
            {
                return new jalriren.nativedata.EntidadeAuxiliar();
            }
        }

        /// <summary>
        /// Returns a new Entrada implementation and keeps no reference to it.
        /// </summary>
        public static data.IEntrada CreateEntrada()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Entrada();
            }
            else
            {
                return new jalriren.nativedata.Entrada();
            }
        }

        /// <summary>
        /// Returns a new EspecieSerie object from whichever back end is active.
        /// </summary>
        public static data.IEspecieSerie CreateEspecieSerie()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.EspecieSerie();
            }
            else
            {
                return new jalriren.nativedata.EspecieSerie();
            }
        }

        /// <summary>
        /// Returns a new Estoque implementation chosen at call time.
        /// </summary>
        public static data.IEstoque CreateEstoque()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Estoque();
            }
            else
            {
                return new jalriren.nativedata.Estoque();
            }
        }

        /// <summary>
        /// Returns a new Filial for the active back end.
        /// </summary>
        public static data.IFilial CreateFilial()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Filial();
            }
            else
            {
                return new jalriren.nativedata.Filial();
            }
        }

        /// <summary>
        /// Returns a new Linha implementation; the flag is read again on every call.
        /// </summary>
        public static data.ILinha CreateLinha()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Linha();
            }
            else
            {
                return new jalriren.nativedata.Linha();
            }
        }

        /// <summary>
        /// Returns a new Grade from libvloja or nativedata.
        /// </summary>
        public static data.IGrade CreateGrade()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Grade();
            }
            else
            {
                return new jalriren.nativedata.Grade();
            }
        }

        /// <summary>
        /// Returns a new Inventario implementation for the current back end.
        /// </summary>
        public static data.IInventario CreateInventario()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Inventario();
            }
            else
            {
                return new jalriren.nativedata.Inventario();
            }
        }

        /// <summary>
        /// Returns a new PedidoItem, distinct from the PedidoProduto built further down.
        /// </summary>
        public static data.IPedidoItem CreatePedidoItem()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.PedidoItem();
            }
            else
            {
                return new jalriren.nativedata.PedidoItem();
            }
        }

        /// <summary>
        /// Returns a new LancamentoCaixa implementation chosen by IsNativo.
        /// </summary>
        public static data.ILancamentoCaixa CreateLancamentoCaixa()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.LancamentoCaixa();
            }
            else
            {
                return new jalriren.nativedata.LancamentoCaixa();
            }
        }

        /// <summary>
        /// Used by all three FormasPGTO methods; returns a new FormaPGTO from the active back end.
        /// </summary>
        public static data.IFormaPGTO CreateFormaPGTO()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FormaPGTO();
            }
            else
            {
                return new jalriren.nativedata.FormaPGTO();
            } 
        }

        /// <summary>
        /// Returns a new NotaFiscal data implementation for the current back end.
        /// </summary>
        public static data.INotaFiscal CreateNotaFiscal()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.NotaFiscal();
            }
            else
            {
                return new jalriren.nativedata.NotaFiscal();
            }
        }

        /// <summary>
        /// The method is spelled CreateMotoPromocao, while the classes it builds are named
        /// MotorPromocao in both namespaces; callers must use the method name as written.
        /// </summary>
        public static data.IMotorPromocao CreateMotoPromocao()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.MotorPromocao();
            }
            else
            {
                return new jalriren.nativedata.MotorPromocao();
            }
        }

        /// <summary>
        /// Returns a new NotaFiscalComplementar from the active back end.
        /// </summary>
        public static data.INotaFiscalComplementar CreateNotaFiscalComplementar()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.NotaFiscalComplementar();
            }
            else
            {
                return new jalriren.nativedata.NotaFiscalComplementar();
            }
        }

        /// <summary>
        /// Called by each method of the business FilaNotasCancelamento class, so every queue
        /// operation works on a freshly built service.
        /// </summary>
        public static data.IFilaNotasCancelamento CreateFilaNotasCancelamento()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaNotasCancelamento();
            }
            else
            {
                return new jalriren.nativedata.FilaNotasCancelamento();
            }
        }

        /// <summary>
        /// Returns a new FilaNotificacaoNotaFiscal implementation chosen by IsNativo.
        /// </summary>
        public static data.IFilaNotificacaoNotaFiscal CreateFilaNotificacaoNotaFiscal()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaNotificacaoNotaFiscal();
            }
            else
            {
                return new jalriren.nativedata.FilaNotificacaoNotaFiscal();
            }
        }

        /// <summary>
        /// Returns a new FilaImpressaoTroca from libvloja or nativedata.
        /// </summary>
        public static data.IFilaImpressaoTroca CreateFilaImpressaoTroca()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaImpressaoTroca();
            }
            else
            {
                return new jalriren.nativedata.FilaImpressaoTroca();
            }
        }

        /// <summary>
        /// Returns a new FilaImpressaoPinCode implementation for the current back end.
        /// </summary>
        public static data.IFilaImpressaoPinCode CreateFilaImpressaoPinCode()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaImpressaoPinCode();
            }
            else
            {
                return new jalriren.nativedata.FilaImpressaoPinCode();
            }
        }

        /// <summary>
        /// The method name is singular (CreateFilaTicketTroca), but it returns the FilaTicketsTroca
        /// classes typed as IFilaTicketsTroca.
        /// </summary>
        public static data.IFilaTicketsTroca CreateFilaTicketTroca()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaTicketsTroca();
            }
            else
            {
                return new jalriren.nativedata.FilaTicketsTroca();
            }
        }

        /// <summary>
        /// Returns a new OperacaoVenda for the active back end.
        /// </summary>
        public static data.IOperacaoVenda CreateOperacaoVenda()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.OperacaoVenda();
            }
            else
            {
                return new jalriren.nativedata.OperacaoVenda();
            }
        }

        /// <summary>
        /// Returns a new Pagamento implementation chosen at call time.
        /// </summary>
        public static data.IPagamento CreatePagamento()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Pagamento();
            }
            else
            {
                return new jalriren.nativedata.Pagamento();
            }
        }

        /// <summary>
        /// Returns a new Parcela from whichever back end IsNativo selects.
        /// </summary>
        public static data.IParcela CreateParcela()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Parcela();
            }
            else
            {
                return new jalriren.nativedata.Parcela();
            }
        }

        /// <summary>
        /// Returns a new Pedido implementation for the current back end.
        /// </summary>
        public static data.IPedido CreatePedido()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Pedido();
            }
            else
            {
                return new jalriren.nativedata.Pedido();
            }
        }

        /// <summary>
        /// Returns a new PedidoProduto, a separate type from the PedidoItem built above.
        /// </summary>
        public static data.IPedidoProduto CreatePedidoProduto()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.PedidoProduto();
            }
            else
            {
                return new jalriren.nativedata.PedidoProduto();
            }
        }

        /// <summary>
        /// Returns a new PedidoTotal from libvloja or nativedata.
        /// </summary>
        public static data.IPedidoTotal CreatePedidoTotal()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.PedidoTotal();
            }
            else
            {
                return new jalriren.nativedata.PedidoTotal();
            }
        }

        /// <summary>
        /// Returns a new Preco implementation, distinct from the TabelaPreco factory below.
        /// </summary>
        public static data.IPreco CreatePreco()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Preco();
            }
            else
            {
                return new jalriren.nativedata.Preco();
            }
        }

        /// <summary>
        /// Returns a new Produto for the active back end.
        /// </summary>
        public static data.IProduto CreateProduto()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Produto();
            }
            else
            {
                return new jalriren.nativedata.Produto();
            }
        }

        /// <summary>
        /// Returns a new Saida implementation, the counterpart factory to CreateEntrada.
        /// </summary>
        public static data.ISaida CreateSaida()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Saida();
            }
            else
            {
                return new jalriren.nativedata.Saida();
            }
        }

        /// <summary>
        /// Returns a new Serie implementation chosen by IsNativo.
        /// </summary>
        public static data.ISerie CreateSerie()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Serie();
            }
            else
            {
                return new jalriren.nativedata.Serie();
            }
        }

        /// <summary>
        /// Returns a new SugestaoTransferencia from the current back end.
        /// </summary>
        public static data.ISugestaoTransferencia CreateSugestaoTransferencia()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.SugestaoTransferencia();
            }
            else
            {
                return new jalriren.nativedata.SugestaoTransferencia();
            }
        }

        /// <summary>
        /// Returns a new TabelaPreco implementation for the active back end.
        /// </summary>
        public static data.ITabelaPreco CreateTabelaPreco()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TabelaPreco();
            }
            else
            {
                return new jalriren.nativedata.TabelaPreco();
            }
        }

        /// <summary>
        /// Returns a new Terceiro from libvloja or nativedata.
        /// </summary>
        public static data.ITerceiro CreateTerceiro()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Terceiro();
            }
            else
            {
                return new jalriren.nativedata.Terceiro();
            }
        }

        /// <summary>
        /// Returns a new Terminal implementation chosen at call time.
        /// </summary>
        public static data.ITerminal CreateTerminal()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Terminal();
            }
            else
            {
                return new jalriren.nativedata.Terminal();
            }
        }

        /// <summary>
        /// Returns a new TipoLancamentoCaixa, separate from the LancamentoCaixa factory.
        /// </summary>
        public static data.ITipoLancamentoCaixa CreateTipoLancamentoCaixa()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TipoLancamentoCaixa();
            }
            else
            {
                return new jalriren.nativedata.TipoLancamentoCaixa();
            }
        }

        /// <summary>
        /// Returns a new TipoMovimentacao for the current back end.
        /// </summary>
        public static data.ITipoMovimentacao CreateTipoMovimentacao()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TipoMovimentacao();
            }
            else
            {
                return new jalriren.nativedata.TipoMovimentacao();
            }
        }

        /// <summary>
        /// Returns a new Transito implementation chosen by IsNativo.
        /// </summary>
        public static data.ITransito CreateTransito()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Transito();
            }
            else
            {
                return new jalriren.nativedata.Transito();
            }
        }

        /// <summary>
        /// Returns a new Venda data implementation from the active back end.
        /// </summary>
        public static data.IVenda CreateVenda()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Venda();
            }
            else
            {
                return new jalriren.nativedata.Venda();
            }
        }

        /// <summary>
        /// Returns a new Vendedor from libvloja or nativedata.
        /// </summary>
        public static data.IVendedor CreateVendedor()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Vendedor();
            }
            else
            {
                return new jalriren.nativedata.Vendedor();
            }
        }

        /// <summary>
        /// Called by every NFeDevolucao business method; EmitirNota then checks IsNativo again on
        /// its own to choose how to handle the result.
        /// </summary>
        public static data.INFeDevolucao CreateNFeDevolucao()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.NFeDevolucao();
            }
            else
            {
                return new jalriren.nativedata.NFeDevolucao();
            }
        }

        /// <summary>
        /// Returns a new TEF implementation, separate from the TEFCancel factory below.
        /// </summary>
        public static data.ITEF CreateTEF()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TEF();
            }
            else
            {
                return new jalriren.nativedata.TEF();
            }
        }

        /// <summary>
        /// Returns a new TEFCancel for the current back end.
        /// </summary>
        public static data.ITEFCancel CreateTEFCancel()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TEFCancel();
            }
            else
            {
                return new jalriren.nativedata.TEFCancel();
            }
        }

        /// <summary>
        /// Returns a new Naturezas implementation chosen at call time.
        /// </summary>
        public static data.INaturezas CreateNaturezas()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Naturezas();
            }
            else
            {
                return new jalriren.nativedata.Naturezas();
            }
        }

        /// <summary>
        /// Returns a new ControleLembrarSenha from the active back end.
        /// </summary>
        public static data.IControleLembrarSenha CreateControleLembrarSenha()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.ControleLembrarSenha();
            }
            else
            {
                return new jalriren.nativedata.ControleLembrarSenha();
            }
        }

        /// <summary>
        /// Returns a new FilaSlipPreVenda implementation chosen by IsNativo.
        /// </summary>
        public static data.IFilaSlipPreVenda CreateFilaSlipPreVenda()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaSlipPreVenda();
            }
            else
            {
                return new jalriren.nativedata.FilaSlipPreVenda();
            }
        }

        /// <summary>
        /// Returns a new FilaValeProduto, a separate type from the ValeProduto built next.
        /// </summary>
        public static data.IFilaValeProduto CreateFilaValeProduto()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaValeProduto();
            }
            else
            {
                return new jalriren.nativedata.FilaValeProduto();
            }
        }

        /// <summary>
        /// Returns a new ValeProduto for the current back end.
        /// </summary>
        public static data.IValeProduto CreateValeProduto()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.ValeProduto();
            }
            else
            {
                return new jalriren.nativedata.ValeProduto();
            }
        }

        /// <summary>
        /// Returns a new TipoTerminal from libvloja or nativedata.
        /// </summary>
        public static data.ITipoTerminal CreateTipoTerminal()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.TipoTerminal();
            }
            else
            {
                return new jalriren.nativedata.TipoTerminal();
            }
        }

        /// <summary>
        /// Returns a new LOG implementation chosen at call time.
        /// </summary>
        public static data.ILOG CreateLOG()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.LOG();
            }
            else
            {
                return new jalriren.nativedata.LOG();
            }
        }

        /// <summary>
        /// Returns a new Reserva for the active back end.
        /// </summary>
        public static data.IReserva CreateReserva()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Reserva();
            }
            else
            {
                return new jalriren.nativedata.Reserva();
            }
        }

        /// <summary>
        /// Returns a new Consignacao implementation chosen by IsNativo.
        /// </summary>
        public static data.IConsignacao CreateConsignacao()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Consignacao();
            }
            else
            {
                return new jalriren.nativedata.Consignacao();
            }
        }

        /// <summary>
        /// Returns a new FilaImpressaoEtiquetaProduto from the current back end.
        /// </summary>
        public static data.IFilaImpressaoEtiquetaProduto CreateFilaImpressaoEtiquetaProduto()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.FilaImpressaoEtiquetaProduto();
            }
            else
            {
                return new jalriren.nativedata.FilaImpressaoEtiquetaProduto();
            }
        }

        /// <summary>
        /// Returns a new LogEnvioSAT implementation for the active back end.
        /// </summary>
        public static data.ILogEnvioSAT CreateLogEnvioSAT()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.LogEnvioSAT();
            }
            else
            {
                return new jalriren.nativedata.LogEnvioSAT();
            }
        }

        /// <summary>
        /// Returns a new Shipay from libvloja or nativedata, and like every factory here it keeps
        /// no reference to what it built.
        /// </summary>
        public static data.IShipay CreateShipay()
        {
            if (!Config.IsNativo)
            {
                return new jalriren.libvloja.Shipay();
            }
            else
            {
                return new jalriren.nativedata.Shipay();
            }
        }		
    }
}
