/*
 * Static business facade for point-of-sale orders. Each method builds data-layer objects through
 * Interface (IPedido, IPagamento, IManager and others), applies validation and pricing rules, and
 * writes through them. It then reloads the order with Get, so callers always receive the stored
 * state. The IManager from Interface.CreateManager carries the open order (PedNumber, OpenedPed),
 * the current payment parcel and config values between calls, so most editing methods first call
 * Save when the manager is not on the same order. A typical flow is Save, then AddItemPedido and
 * UpdateItemPedido, then PrepareNewPagamento and ConfirmPagamento for each parcel, then Close or
 * GenerateTicket.
 */
using jalriren.data;
using jalriren.entities;
using jalriren.libvloja;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.Configuration;

namespace jalriren.biz
{
    /// <summary>
    /// Camada de apresentação entre os pontos de uso e a camada de dados.
    /// </summary>
    public static class Pedido
    {

        /// <summary>
        /// Holds the last manager built from HttpContext.Current by the credit, cash-entry and
        /// parameter helpers; being static, it is shared by every caller of this class.
        /// </summary>
        private static IManager _manager;

        public static object PercentualAcrescimo { get; set; }

        /// <summary>
        /// Faturar um pedido
        /// </summary>
        /// <param name="pedido"></param>
        public static void FaturarPedido(entities.Pedido pedido)
        {
            // Invoices the order only when it has no sale ticket yet, passing freight, carrier,
            // volume and weight from the caller's object; when a ticket already exists the
            // data-layer call is skipped and the method goes straight to checking the invoice of
            // the stored sale.
            IPedido iPedido = Interface.CreatePedido();
            var retorno = "";
            if (pedido.Venda == null || string.IsNullOrEmpty(pedido.Venda.Ticket))
            {
                iPedido.FaturarPedido(pedido.Numero, pedido.Terminal, pedido.Transportadora?.Codigo,
                    pedido.Volume, pedido.Peso, pedido.TipoFrete, pedido.InformacaoAdicional, true,pedido.Frete,pedido.Filial.Codigo);
            }

            // The order is reloaded because FaturarPedido writes only to storage; the caller's
            // instance would not show the generated Venda or NotaFiscal, and from here on the
            // reloaded copy replaces the parameter.
            pedido = Get(pedido.Numero);

            // A missing sale or invoice after the reload means invoicing produced nothing, so the
            // method fails here instead of reaching the NFE check with null references.
            if (pedido.Venda == null || pedido.Venda.NotaFiscal == null)
                throw new Exception("Ocorreu uma falha ao gerar o nota para este pedido!");

            // Unless the NFE status is already '5', the invoice is passed to
            // NotaFiscal.ConsultarEnviarSefazVenda with its number, series and the order's filial,
            // so a repeated call on an invoice in that status transmits nothing.
            if (pedido.Venda.NotaFiscal.NFE.Status != "5")
            {
                NotaFiscal.ConsultarEnviarSefazVenda(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo, pedido.Filial.Codigo, true, 0);
            }
        }

        /// <summary>
        /// Cancelar Nota de um pedido
        /// </summary>
        /// <param name="pedido"></param>
        public static void CancelarNotaPedido(entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            entities.NotaFiscal notafiscal = NotaFiscal.Get(pedido.Venda.NotaFiscal.Numero, pedido.Venda.NotaFiscal.Serie.Codigo);
            entities.FilaNotasCancelamento filanota = new entities.FilaNotasCancelamento { ChaveNFE = notafiscal.NFE.Chave, Filial = notafiscal.Filial.Codigo, Justificativa = "Cancelamento efetuado no Ecommerce", NFNumero = notafiscal.Numero, SerieNF = notafiscal.Serie.Codigo, DataInclusao = DateTime.Now, Terminal = notafiscal.Terminal.Codigo, ProtocoloAutorizacao = notafiscal.NFE.ProtocoloAutorizacao };
            if (string.IsNullOrWhiteSpace(filanota.ProtocoloAutorizacao))
                filanota.ProtocoloAutorizacao = "Ok";
            filanota.Terminal = notafiscal.Terminal.Codigo;
        }

        /// <summary>
        /// Obter um pedido do PDV.
        /// </summary>
        /// <param name="pedido">Número de identifiação do pedido.</param>
        /// <returns></returns>
        public static entities.Pedido Get(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Returns null untouched when the data layer finds no order; otherwise the flat record
            // is enriched below with related objects, each loaded by its own call.
            entities.Pedido entity = iPedido.Get(pedido);

            if (entity != null)
            {
                // The client is reloaded in full only when the stored reference already has code,
                // CPF and name; a partial reference is kept as the data layer returned it.
                if (entity.Cliente != null && !string.IsNullOrEmpty(entity.Cliente.Codigo) && !string.IsNullOrEmpty(entity.Cliente.CPF) && !string.IsNullOrEmpty(entity.Cliente.Nome))
                    entity.Cliente = Cliente.Get(entity.Cliente?.Codigo);

                // OperacaoVenda is always replaced by a fresh load, even when its code is null, so
                // the result is whatever OperacaoVenda.Get returns for that code.
                entity.OperacaoVenda = OperacaoVenda.Get(entity.OperacaoVenda?.Codigo);

                entity.Itens = GetItens(pedido);

                entity.Pagamentos = GetPagamentos(pedido);

                // Expects Venda to be non-null. When it carries a ticket, the full sale is loaded
                // by ticket and the order's emission date; otherwise the stub from the data layer
                // is kept.
                entity.Venda = !string.IsNullOrWhiteSpace(entity.Venda.Ticket) ? Venda.Get(entity.Venda.Ticket, entity.Emissao) : entity.Venda;
            }


            return entity;
        }

        public static entities.Pedido GetPedidoOMNI(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Same enrichment as Get, but the order is found through GetOmni, and items and
            // payments are loaded by the number of the loaded entity rather than by the argument,
            // which may be a different identifier.
            entities.Pedido entity = iPedido.GetOmni(pedido);

            if (entity != null)
            {
                if (entity.Cliente != null && !string.IsNullOrEmpty(entity.Cliente.Codigo) && !string.IsNullOrEmpty(entity.Cliente.CPF) && !string.IsNullOrEmpty(entity.Cliente.Nome))
                    entity.Cliente = Cliente.Get(entity.Cliente?.Codigo);
                entity.OperacaoVenda = OperacaoVenda.Get(entity.OperacaoVenda?.Codigo);
                entity.Itens = GetItens(entity.Numero);
                entity.Pagamentos = GetPagamentos(entity.Numero);
                entity.Venda = !string.IsNullOrWhiteSpace(entity.Venda.Ticket) ? Venda.Get(entity.Venda.Ticket, entity.Emissao) : entity.Venda;
            }


            return entity;
        }

        public static List<entities.Pedido> GetItensOMNI()
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetItensOMNI();
        }

        public static List<entities.Pedido> GetPedidosImpressaoOMNI(string terminal)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetPedidosImpressaoOMNI(terminal);
        }

        public static void SetImpressoOMNI(string pedido, string codigoFilial)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.SetImpressoOMNI(pedido, codigoFilial);
        }

        public static void ValidarTicketPersonalizado(string ticket)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.ValidarTicketPersonalizado(ticket);
        }

        public static int CountPedidoValidItens(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            int resultado = iPedido.CountPedidoValidItens(pedido);
            return resultado;
        }

        public static string ValidaVendaSuspensa()
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.ValidaVendaSuspensa();
        }

        public static bool ValidaTicketTroca(string tickettroca, string codigofilial)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.ValidaTicketTroca(tickettroca, codigofilial);
        }

        public static List<entities.Pedido> GetAll(string chaves, string cpf, StatusPedido? status, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? totalDe, Decimal? totalAte, string codigoVendedor, string codigoTerminal, StatusOMNI? statusOmni = null, TipoOMNI? tipoOMNI = null)
        {
            IPedido iPedido = Interface.CreatePedido();
            // The terminal filter passes through CheckParamentroTerminal, which may replace the
            // caller's terminal with the session's own. Unlike the paged overload and Count, this
            // overload passes the emission dates on as given.
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);

            // The nullable status enum is converted to int? so that a null status reaches the data
            // layer as null rather than as an enum value.
            var result = iPedido.GetAll(chaves, cpf, status == null ? (int?)null : (int)status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, statusOmni, tipoOMNI);

            return result;
        }

        public static List<entities.Pedido> GetAll(string chaves, string cpf, StatusPedido? status, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? totalDe, Decimal? totalAte, string codigoVendedor, string sortexpression, int skip, int take, string codigoTerminal,StatusOMNI? statusOmni, TipoOMNI? tipoOMNI)
        {
            IPedido iPedido = Interface.CreatePedido();
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            // Both dates go through the VendasDia checks, so with VisualizaVendasDia on, the range
            // becomes today onwards with no upper bound, whatever the caller sent.
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);

            var result = iPedido.GetAll(chaves, cpf, status == null ? (int?)null : (int)status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, sortexpression, skip, take, codigoTerminal, statusOmni, tipoOMNI);


            return result;
        }

        public static int Count(string chaves, String cpf, StatusPedido? status, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? totalDe, Decimal? totalAte, String codigoVendedor, string codigoTerminal, StatusOMNI? statusOmni, TipoOMNI? tipoOMNI)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Applies the same terminal and date overrides as the paged GetAll, so a count taken
            // with the same arguments matches the pages it describes.
            codigoTerminal = CheckParamentroTerminal(codigoTerminal);
            emissaoDe = CheckParamentroVendasDiaInicio(emissaoDe);
            emissaoAte = CheckParamentroVendasDiaFim(emissaoAte);

            var result = iPedido.Count(chaves, cpf, status == null ? (int?)null : (int)status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, statusOmni, tipoOMNI);

            return result;
        }

        /// <summary>
        /// Retorna todos os itens de um pedido feito no PDV.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <returns></returns>
        public static List<entities.ItemPedido> GetItens(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            List<entities.ItemPedido> result = iPedido.GetItens(pedido);

            return result;
        }

        public static void SetTicketTroca(string tickettroca, string ticket, string codigofilial)
        {
            IPedido iPedido = Interface.CreatePedido();
            var resultado = iPedido.SetTicketTroca(tickettroca, ticket, codigofilial);
        }

        /// <summary>
        /// Retorna todos os pedidos com os itens filtrados na consulta.
        /// </summary>
        /// <param name="status">Status do pedido.</param>
        /// <param name="emissaoDe">Emissão de....</param>
        /// <param name="emissaoAte">Emissão até...</param>
        /// <param name="totalDe">Total de...</param>
        /// <param name="totalAte">Total até...</param>
        /// <param name="codigoVendedor">Código do Vendedor.</param>
        /// <param name="codigoTerminal">Código do Terminal.</param>
        /// <returns></returns>
        public static List<entities.Pedido> GetPedidoItens(string chaves, String cpf, StatusPedido? status, DateTime? emissaoDe, DateTime? emissaoAte, Decimal? totalDe, Decimal? totalAte, String codigoVendedor, string codigoTerminal)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Uses the unpaged GetAll with no OMNI filters, so the date overrides of the paged
            // overload do not apply; items are then fetched with one GetItens call per order.
            List<entities.Pedido> pedido = GetAll(chaves, cpf, status, emissaoDe, emissaoAte, totalDe, totalAte, codigoVendedor, codigoTerminal, null,null);

            foreach (entities.Pedido p in pedido)
            {
                p.Itens = iPedido.GetItens(p.Numero);
            }

            return pedido;
        }

        /// <summary>
        /// Retorna as formas de pagamento do pedido.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <returns></returns>
        public static List<entities.Pagamento> GetPagamentos(string pedido)
        {
            IPagamento iPagamento = Interface.CreatePagamento();
            List<entities.Pagamento> entities = iPagamento.GetAllByPedido(pedido);

            return entities;
        }

        public static List<entities.Pagamento> GetPagamentos(DateTime? emissaoDe, DateTime? emissaoAte, String codigoVendedor)
        {
            IPagamento iPagamento = Interface.CreatePagamento();
            List<entities.Pagamento> entities = iPagamento.GetAllByPedido(emissaoDe, emissaoAte, codigoVendedor);

            return entities;
        }

        /// <summary>
        /// Prepara o ambiente do pedido para reabrir uma venda.
        /// </summary>
        /// <param name="pedido">Número do pedido a ser reaberto.</param>
        /// <returns></returns>
        public static entities.Pedido PrepareNew(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            entities.Pedido entity = Get(pedido);

            if (entity != null)
            {
                // Only a cancelled order is reopened, both in storage and on the returned entity.
                // Orders in any other status come back exactly as Get loaded them, and an unknown
                // number yields null.
                if (entity.Status == StatusPedido.Cancelado)
                {
                    iPedido.Reopen(entity.Numero, StatusPedido.Aberto);
                    entity.Status = StatusPedido.Aberto;
                }
            }

            return entity;
        }

        /// <summary>
        /// Cria ou atualiza o pedido no PDV.
        /// </summary>
        /// <param name="pedido">Objeto do pedido a ser gravado.</param>
        /// <returns></returns>
        public static entities.Pedido Save(entities.Pedido pedido)
        {
            // Save makes the session manager point at this order. The seller is always copied into
            // the manager config; the open/reopen block runs only when the manager is not already
            // on this order.
            IManager manager = Interface.CreateManager();
            
            manager.Config.CodVendedor = pedido.Vendedor.Codigo;
            manager.Config.NomeVendedor = pedido.Vendedor.Nome;

            // The condition reduces to: no order is open in the manager, or the open one has a
            // different number, or the caller's number is blank. When the manager already holds
            // this order, opening is skipped and only the operator is refreshed.
            if (!(manager.Pedido.OpenedPed && !(manager.Pedido.PedNumber != pedido.Numero))
                || string.IsNullOrWhiteSpace(pedido.Numero))
            {
                ICliente iCliente = Interface.CreateCliente();
                entities.Config config = Config.Get();

                // The client is loaded by code into the manager, and cleared there when the order
                // has none, so a client from a previous order never carries over.
                if (pedido.Cliente != null)
                    manager.Cliente = iCliente.Get(pedido.Cliente.Codigo);
                else manager.Cliente = null;

                if (pedido.OperacaoVenda != null)
                {
                    manager.Config.CodOperacao = pedido.OperacaoVenda.Codigo;
                    manager.Config.NomeOperacao = pedido.OperacaoVenda.Nome;
                }

                try
                {
                    // With a custom ticket and no emission date set, the order is dated today, so
                    // the past-date test below does not trip on DateTime.MinValue.
                    if (manager.Config.TicketPersonalizado && (!(pedido.Emissao != DateTime.MinValue)))
                        pedido.Emissao = DateTime.Today;
                    // An order with a number, or any custom-ticket order, whose emission is before
                    // today is routed to the reopen path by throwing AlreadyExistsException on
                    // purpose. For example, number '123' with emission yesterday is reopened
                    // rather than opened. A numbered order with an unset emission also reopens,
                    // because MinValue is before today.
                    if ((!string.IsNullOrWhiteSpace(pedido.Numero) || manager.Config.TicketPersonalizado) && pedido.Emissao < DateTime.Today)
                        throw new AlreadyExistsException();

                    // OpenOrder can raise the same AlreadyExistsException itself for an existing
                    // order, which lands in the reopen handler below.
                    manager.Pedido.OpenOrder(pedido.Numero);
                }
                catch (AlreadyExistsException)
                {
                    try {

                        // Reopening loads the stored order into the manager. Payments are cleared
                        // only for non-OMNI orders, and limpaPagamentos leaves them in place when
                        // a TEF payment exists. The parcels are then rebuilt from the order's
                        // payment condition.
                        manager.Pedido.ReOpenOrder(pedido.Numero, false);

                        if (pedido.ValorTotalOMNI <= 0)
                            limpaPagamentos(pedido.Numero, manager);
                        manager.Payment.SetParcels(pedido.CondicaoPagamento.Codigo);
                    }
                    catch (Exception ex)
                    {
                        // Any reopen failure is rethrown as a plain Exception with the original
                        // message appended, so the original exception type and stack are not kept.
                        throw new Exception("Erro ao reabrir o pedido. "+ex.Message);
                    }
                }

                // The number is read back from the manager, which supplies it when a new order was
                // opened with a blank number.
                pedido.Numero = manager.Pedido.PedNumber;
            }

            // When no operator is given, the current seller from Vendedor.Get is used as operator
            // before RefreshOperador stores it.
            if (pedido.Operador == null)
            {
                pedido.Operador = new entities.Vendedor();
                pedido.Operador = Vendedor.Get();
            }

            manager.Pedido.RefreshOperador(pedido.Numero, pedido.Operador?.Codigo);

            // The saved order is returned as reloaded from storage, not as the caller's object, so
            // any unsaved field on the argument is dropped.
            pedido = Get(pedido.Numero); //Refresh no pedido.

            return pedido;
        }

        public static ItemPedido Calculate(ItemPedido item)
        {
            if (item != null)
            {
                // Quantity is always the sum of the per-size quantities, overwriting whatever was
                // on the item; an item with no sizes gets 0.
                item.Quantidade = item.Tamanhos.Sum(a => a.Quantidade);

                // With per-size pricing, each size's quantity is multiplied by one of four price
                // columns. Otherwise PrecoOriginal becomes the liquid unit price times the total
                // quantity, e.g. 3 × 19.90 = 59.70, so here PrecoOriginal holds a line total.
                if (item.Produto.PrecoPorTamanho)
                {
                    List<TamanhoPedido> tamanhos = item.Tamanhos.Where(a => a.Quantidade > 0).ToList();
                    Decimal preco = 0, precoItem = 0;
                    foreach (var tamanho in tamanhos.Select(a => a.Tamanho.Posicao).ToList())
                    {
                        // The character at position Posicao - 1 of Produto.Ponteiro selects the
                        // column: '1' to '4' pick Preco1 to Preco4 of Precos[Posicao]. For
                        // example, with Ponteiro '12', size 1 with quantity 2 and Preco1 10 gives
                        // 20, size 2 with quantity 1 and Preco2 15 gives 15, and PrecoOriginal
                        // ends at 35.
                        int precoPorTam = item.Produto.Ponteiro.Substring(tamanho - 1, 1).ToInt32(0);
                        if (precoPorTam == 1)
                        {
                            Decimal precoTamanho = item.Produto.Precos[tamanho].Preco1;

                            // The quantity is looked up again by position in the full size list; a
                            // missing size yields a null product, which GetValueOrDefault turns
                            // into 0.
                            var quantidade = item.Tamanhos.FirstOrDefault(x => x.Tamanho.Posicao == tamanho)?.Quantidade;

                            var valorTamanho = (decimal?)quantidade;

                            var total = valorTamanho * precoTamanho;

                            preco = total.GetValueOrDefault();
                        }
                        else if (precoPorTam == 2)
                        {
                            Decimal precoTamanho = item.Produto.Precos[tamanho].Preco2;

                            var quantidade = item.Tamanhos.FirstOrDefault(x => x.Tamanho.Posicao == tamanho)?.Quantidade;

                            var valorTamanho = (decimal?)quantidade;

                            var total = valorTamanho * precoTamanho;

                            preco = total.GetValueOrDefault();
                        }
                        else if (precoPorTam == 3)
                        {
                            Decimal precoTamanho = item.Produto.Precos[tamanho].Preco3;

                            var quantidade = item.Tamanhos.FirstOrDefault(x => x.Tamanho.Posicao == tamanho)?.Quantidade;

                            var valorTamanho = (decimal?)quantidade;

                            var total = valorTamanho * precoTamanho;

                            preco = total.GetValueOrDefault();
                        }
                        else if (precoPorTam == 4)
                        {
                            Decimal precoTamanho = item.Produto.Precos[tamanho].Preco4;

                            var quantidade = item.Tamanhos.FirstOrDefault(x => x.Tamanho.Posicao == tamanho)?.Quantidade;

                            var valorTamanho = (decimal?)quantidade;

                            var total = valorTamanho * precoTamanho;

                            preco = total.GetValueOrDefault();
                        }
                        precoItem = precoItem + preco;
                    }
                    item.PrecoOriginal = precoItem;
                }
                else
                {
                    item.PrecoOriginal = (decimal)item.PrecoLiquido * item.Quantidade;
                }
            }

            return item;
        }

        public static bool OpenOrderExterna(entities.Pedido pedidoOrigem)
        {
            IPedido iPedido = Interface.CreatePedido();

            return iPedido.OpenOrderExterna(pedidoOrigem);
        }

        public static bool OpenOrderExternaEcon(entities.Pedido pedidoOrigem)
        {
            IPedido iPedido = Interface.CreatePedido();

            return iPedido.OpenOrderExternaEcon(pedidoOrigem);
        }

        public static void limpaPagamentos(string pedido, IManager manager)
        {
            // Leaves payments untouched when any TEF payment exists; otherwise the manager clears
            // them, passing an empty order number.
            bool existePagtoTEF = manager.Payment.VerifyTefPayment();
            if (!existePagtoTEF)
                manager.Payment.CleanPayments("");
        }

        public static void validateBoleta(string pBoleta)
        {
            IManager manager = Interface.CreateManager();
            IPedido iPedido = Interface.CreatePedido();
          
            // Checks run in this order. An empty value is rejected only when BoletaObrigatoria is
            // set, and is otherwise accepted without further checks. Next the value must have at
            // most 8 characters and parse as a long: '123456789' fails on length and '12A4' on
            // parsing. Only then does the data layer's own validateBoleta run.
            if (string.IsNullOrEmpty(pBoleta) && manager.Config.BoletaObrigatoria)
                throw new Exception("A boleta não pode estar vazia");

            if (!manager.Config.BoletaObrigatoria && string.IsNullOrEmpty(pBoleta))
                return;

            if (pBoleta.Length > 8)
                throw new Exception("A boleta não pode superar 8 dígitos");

            long boleta;
            bool isNumeric = long.TryParse(pBoleta, out boleta);
            if (!isNumeric)
                throw new Exception("A boleta só pode conter números");

            if (string.IsNullOrEmpty(pBoleta))
                throw new Exception("Campo boleta vazio");

            iPedido.validateBoleta(pBoleta);
        }




        public static entities.Pedido SaveVendors(entities.Pedido pedido)
        {
            foreach (ItemPedido item in pedido.Itens)
            {
                entities.Vendedor vendedor = item.Vendedor;
            }

            return null;
        }

        /// <summary>
        /// Altera um item do pedido.
        /// </summary>
        /// <param name="pedido"></param>
        /// <param name="itemPedido"></param>
        /// <returns></returns>
        public static entities.Pedido SaveItens(entities.Pedido pedido, entities.ItemPedido itemPedido)
        {
            IManager manager = Interface.CreateManager();
            IPedidoItem iPedidoItem = Interface.CreatePedidoItem();

            iPedidoItem.UpdateItem(pedido, itemPedido);

            entities.Pedido entity = Get(pedido.Numero);

            return entity;
        }

        public static entities.Pedido Close(string numero, string cpf, bool troco, int gerarNFE, bool faturarPedido)
        {

            // Close re-reads the order from storage, so the caller must have saved items and
            // payments beforehand; the argument is only a number.
            entities.Config configPDV = Config.Get();
            IManager manager = Interface.CreateManager();
            entities.Pedido pedido = Get(numero);

            // ValidaLimiteNota returns the value limit for the filial's state as a string.
            // ToDecimal(0) is applied both for the test of whether a limit exists and for the
            // comparison with the total.
            string pValorNFFixada = ValidaLimiteNota(pedido.Filial.Endereco.Estado.Sigla);

            // The limit applies only on POS terminals without active SAT or SAT priority, when
            // gerarNFE is 0 or 1 and the close is not part of invoicing; any other combination
            // skips it.
            if (pValorNFFixada.ToDecimal(0) != 0 
                && !configPDV.Migrate.SAT.Ativo 
                && !configPDV.PrioridadeSAT 
                && (gerarNFE == 1 || gerarNFE == 0) 
                && faturarPedido == false
                && configPDV.UsaPOS)
            {
                // A total at or above the limit needs both a CPF/CNPJ argument and a client code.
                // For example, with a limit of 10000 and a total of 12000, an empty cpf blocks the
                // close. The message gets an extra paragraph when the client code is missing.
                if (pValorNFFixada.ToDecimal(0) <= pedido.Total && (string.IsNullOrEmpty(cpf) || string.IsNullOrWhiteSpace(pedido.Cliente.Codigo)))
                {
                    string avisoNOTAAcimValor = "Para vendas no estado de " + pedido.Filial.Endereco.Estado.Sigla + " com o valor superior ou igual a " + pValorNFFixada.ToDecimal(0).ToString("C") + " , é obrigatório cadastrar o cliente \"com endereço\" e informar o CPF/CNPJ para emitir a nota fiscal.";
                    if (string.IsNullOrWhiteSpace(pedido.Cliente.Codigo))
                    {
                        avisoNOTAAcimValor += "\r\n\r\nNão foi informado o cliente nesta venda. Reduza a quantidade de itens para ficar abaixo do valor limite, ou cancele e reinicie a venda com o cliente devidamente cadastrado.";
                    }
                    throw new System.ApplicationException(avisoNOTAAcimValor);
                }
            }

            // An order with no payment rows cannot close. Rows with zero value count for this
            // check, but only positive ones trigger the vale payment save.
            if (!pedido.Pagamentos.Any())
                throw new Exception("Pedido nao pode ser salvo sem pagamento!");

            IEnumerable<entities.Pagamento> posLine = pedido.Pagamentos.Where(a => a.Valor > 0);

            // Vale produto records are written only when the feature is on and UsaOMNI is 0. First
            // come the vale payments (when any payment is positive), then vales sold as items,
            // then vale refunds.
            if (configPDV.ValeProduto.Ativo && configPDV.UsaOMNI == 0)
            {

                if (posLine.Count() > 0)
                    ValeProduto.SavePedidoValePagamento(pedido, pedido.Pagamentos);

                ValeProduto.SavePedidoValeProduto(pedido);

                ValeProduto.SavePedidoDevolucaoValeProduto(pedido);
            }



            // CloseOrder acts on the manager's current order, so the order's number is used when
            // the manager has none; a different PedNumber already in the manager is not
            // overwritten.
            if ((manager.Pedido.PedNumber == null || manager.Pedido.PedNumber == string.Empty) && pedido.Numero != string.Empty && pedido.Numero != null)
                manager.Pedido.PedNumber = pedido.Numero;

            // After CloseOrder the order is reloaded, so the credit steps see the final payments
            // and subtotal. Change becomes client credit when troco is set, and a negative
            // subtotal also credits the client.
            manager.Pedido.CloseOrder(cpf);
            entities.Pedido result = Get(numero);

            if (troco)
                CreateCustomerCreditFromCashReturn(result);

            if (result.Subtotal < 0)
                CreateCustomerCredit(result);

            // RecreateConfig runs last, after CloseOrder and the credit steps, so those steps
            // still see the config of the sale being closed.
            manager.RecreateConfig();
            return result;
        }

        public static string ValidaLimiteNota(string uf)
        {
            IManager manager = Interface.CreateManager();
            return manager.Pedido.ValidaLimiteNota(uf);
        }

        public static void CreateCustomerCredit(entities.Pedido pedido)
        {
            _manager = Interface.CreateManager(HttpContext.Current);
            IPedido iPedido = Interface.CreatePedido();
            // Only payments whose type is marked Credito count; when there are none, nothing is
            // written.
            List<entities.Pagamento> pagamentos = pedido.Pagamentos.Where(a => a.Tipo.Credito).ToList();
            if (pagamentos.Count == 0)
                return;
            decimal valor = 0;

            // Credit payment values are negative, so negating and summing gives a positive credit:
            // -30 and -20 give 50. With LancamentoFidelidade on, each payment also gets its own
            // cash entry, whose amount CreateLancamento makes positive.
            foreach (entities.Pagamento p in pagamentos)
            {
                entities.LancamentoCaixa lancamento = new entities.LancamentoCaixa();
                
                if (_manager.Config.LancamentoFidelidade)
                    CreateLancamento(pedido, p.Valor, lancamento);

                valor += p.Valor * -1;
            }
            iPedido.CreateCustomerCredit(pedido, valor);
        }

        public static void CreateCustomerCreditFromCashReturn(entities.Pedido pedido)
        {
            _manager = Interface.CreateManager(HttpContext.Current);
            IPedido iPedido = Interface.CreatePedido();
            decimal valor = 0;
            entities.LancamentoCaixa l;
            // Change is summed across all payments, e.g. 5.00 and 2.50 give 7.50. Nothing is
            // recorded unless the sum is positive, and the cash entry is added only with
            // LancamentoFidelidade.
            foreach (entities.Pagamento pagameno in pedido.Pagamentos)
                valor += pagameno.Troco;

            l = new entities.LancamentoCaixa();

            if (_manager.Config.LancamentoFidelidade && valor > 0)
                CreateLancamento(pedido, valor, l);

            if (valor > 0)
                iPedido.CreateCustomerCredit(pedido, valor);
        }

        private static void CreateLancamento(entities.Pedido pedido, Decimal valor, entities.LancamentoCaixa lancamento)
        {
            ILancamentoCaixa iLancamentoCaixa = Interface.CreateLancamentoCaixa();
            _manager = Interface.CreateManager(HttpContext.Current);

            // Builds a cash withdrawal for the seller at the session's store and terminal, dated
            // now. The amount goes to Saida as an absolute value, so both negative payment values
            // and positive change become a positive outflow; for example, -30 becomes 30.
            lancamento.CaixaVendedor = pedido.Vendedor;
            lancamento.Emissao = DateTime.Now;
            lancamento.Divergente = false;
            lancamento.Saida = valor < 0 ? valor * -1 : valor;
            lancamento.Entrada = decimal.Zero;
            lancamento.Filial = new entities.Filial();
            lancamento.Filial.Codigo = _manager.Config.CodLoja;
            lancamento.Historico = "Crédito Fidelidade";
            lancamento.QuantidadeClientes = 0;
            lancamento.Terminal = new entities.Terminal();
            lancamento.Terminal.Codigo = _manager.Config.Terminal;
            lancamento.Tipo = new entities.TipoLancamentoCaixa();
            // The type code and movement direction are fixed, and every such entry gets the same
            // history text.
            lancamento.Tipo.Codigo = "03";
            lancamento.Tipo.TipoMovimentacao = IndicaTipoMovimentacao.Saida;

            LancamentoCaixa.Save(lancamento);
            iLancamentoCaixa.Save(lancamento);
        }


        /// <summary>
        /// Cancela o pedido.
        /// </summary>
        /// <param name="numero">Número do pedido.</param>
        /// <returns></returns>
        public static entities.Pedido Cancel(string numero)
        {
            IManager manager = Interface.CreateManager();
            // CancelOrder works on the manager's current order, so PedNumber is set first.
            // RecreateConfig then resets the manager's config, and the cancelled order is returned
            // as stored.
            manager.Pedido.PedNumber = numero;
            manager.Pedido.CancelOrder();
            manager.RecreateConfig();

            entities.Pedido entity = Get(numero);

            return entity;
        }

        public static entities.Pedido Cancel(string numero, entities.Vendedor gerente)
        {
            IManager manager = Interface.CreateManager();
            // This overload passes the number and the manager's full name to CancelOrder and,
            // unlike the one-argument overload, does not recreate the manager's config.
            manager.Pedido.PedNumber = numero;
            manager.Pedido.CancelOrder(numero, gerente.NomeCompleto);

            entities.Pedido entity = Get(numero);

            return entity;
        }

        /// <summary>
        /// Blanqueia o pedido e deixa pronto para processar emissão de um novo pedido - oriundo de um pedido do tipo Omni.
        /// </summary>
        /// <returns></returns>
        public static entities.Pedido NewItem()
        {
            IManager manager = Interface.CreateManager();

            // Clears the client, the order number and all payment-condition and parcel counters in
            // the session manager, so the next Save opens a new order. The returned order is
            // unsaved and has only an empty item list.
            manager.ClearClient();
            manager.Pedido.PedNumber = null;

            manager.Payment.CodPgto = string.Empty;
            manager.Payment.CurrentParcel = null;
            manager.Payment.Parcels = 0;
            manager.Payment.ParcCount = 0;
            manager.Payment.ParcTot = 0;

            entities.Pedido entity = new entities.Pedido();
            entity.Itens = new List<ItemPedido>();

            return entity;
        }

        /// <summary>
        /// Altera o cliente do pedido.
        /// </summary>
        /// <param name="cpf">cpf do cliente.</param>
        /// <param name="pedido">Númerodo pedido.</param>
        public static void AlteraClientePedido(string cpf, string pedido)
        {
            IManager manager = Interface.CreateManager();
            manager.Pedido.AlteraClientePedido(cpf, pedido);
        }

        public static entities.Pedido AddItemPedidoOMNI(entities.Pedido pedido, string produto, string cor, string tamanho, bool indicatroca)
        {
            // Resolves the barcode from product, colour and size, then delegates to the barcode
            // overload; when no barcode exists for the combination, a plain Exception is raised.
            CodigoBarra codigosBarras = Produto.GetCodigosBarras(tamanho, cor, produto);

            if (codigosBarras == null)
                throw new Exception("Codigo de barras nao encontrado!!");
            return AddItemPedidoOMNI(pedido, codigosBarras.Codigo, indicatroca);
        }

        public static entities.Pedido AddItemPedidoOMNI(entities.Pedido pedido, string codigoBarras, bool indicaTroca)
        {
            // An OMNI item needs both a seller and a client on the order before anything is looked
            // up or saved.
            if (pedido.Vendedor == null)
                throw new Exception("Selecione um vendedor antes de incluir um item!");
            if (pedido.Cliente == null)
                throw new Exception("Selecione um cliente antes de incluir um item!");

            CodigoBarra barCod = Produto.GetCodigoBarra(codigoBarras);
            entities.Pedido pedidoOld = Get(pedido.Numero);
            // The order-level discount percentage is captured before the item is inserted, because
            // the insertion changes the total that the same percentage must apply to.
            decimal percentDesconto = pedido.GetPercentualDesconto();
            // When the text is not a barcode but matches a product code, null is returned instead
            // of an order, so callers must handle a null result; matching neither raises
            // BusinessException.
            if (barCod == null)
            {
                var produtoRefFab = Produto.Get(codigoBarras);

                if (produtoRefFab != null)
                    return null;

                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarras));
            }

            IManager manager = Interface.CreateManager();

            // Save opens or reopens the order in the manager when the manager is not already on
            // it; otherwise only the seller is copied into the manager config.
            if (!manager.Pedido.OpenedPed || manager.Pedido.PedNumber != pedido.Numero)
                pedido = Save(pedido);
            else
            {
                manager.Config.CodVendedor = pedido.Vendedor.Codigo;
                manager.Config.NomeVendedor = pedido.Vendedor.Nome;
            }

            IPedidoProduto product = Interface.CreatePedidoProduto();

            // GetProdBipado loads the product data into product and must succeed before
            // InsertItemOMNI receives that object.
            if (!product.GetProdBipado(codigoBarras))
                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarras));

            manager.Pedido.InsertItemOMNI(product, indicaTroca);

            pedido.ApplyPercentualDesconto(percentDesconto);

            pedido = Get(pedido.Numero);

            return pedido;
            
        }

        public static void UpdateFilialDestino(string pedido, string filialdestino)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdateFilialDestino(pedido, filialdestino);
        }

        public static string GetFilialDestino(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetFilialDestino(pedido);
        }

        public static string GetFilialCriacaoPedido(string pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetFilialCriacaoPedido(pedido);
        }

        /// <summary>
        /// Adiciona um item ao pedido.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <param name="codigoBarras">Código de barras do item para inclusão no pedido.</param>
        /// <returns></returns>
        public static entities.Pedido AddItemPedido(entities.Pedido pedido, string produto, string cor, string tamanho, bool indicatroca)
        {
            CodigoBarra codigosBarras = Produto.GetCodigosBarras(tamanho, cor, produto);

            if (codigosBarras == null)
                throw new Exception("Codigo de barras nao encontrado!!");
            // Same barcode resolution as the OMNI overload, delegating to the barcode
            // AddItemPedido.
            return AddItemPedido(pedido, codigosBarras.Codigo, indicatroca);
        }

        public static RetornoPedido ProcessoTroca(entities.Pedido pedido, string ticketOrigem, string codFilial, string cpfCliente, string codBarra)
        {
            // Validation messages accumulate in msgErro and are thrown together at the end, so
            // every missing field is reported at once. TipoProcessoTroca sets the required fields:
            // type 3 waives filial and CPF, type 1 requires ticket and filial, and every type
            // other than 2 and 3 needs a CPF when the ticket is empty.
            bool valido = true;
            string msgErro = "";
            IManager manager = Interface.CreateManager();
            entities.Config config = Config.Get();
            ProcessoTrocaPedido trocaPedido = new ProcessoTrocaPedido();

            if (string.IsNullOrWhiteSpace(codFilial) && !(config.TipoProcessoTroca == 3))
            {
                msgErro = "Codigo da filial é obrigatório! \n";
                valido = false;
            }

            if ((string.IsNullOrWhiteSpace(ticketOrigem) || string.IsNullOrWhiteSpace(codFilial)) && config.TipoProcessoTroca == 1)
            {
                msgErro += "Ticket Origem é obrigatório! \n";
                valido = false;
            }


            if (string.IsNullOrWhiteSpace(cpfCliente) && string.IsNullOrWhiteSpace(ticketOrigem) && config.TipoProcessoTroca != 2 && !(config.TipoProcessoTroca == 3))
            {
                msgErro += "CPF é obrigatorio caso a informação de ticket esteja vazia! \n";
                valido = false;
            }

            // Filial.Get is called even with a blank code. A missing exchange filial is an error
            // except in type 3, where the sale's filial takes its place.
            entities.Filial filialTroca = Filial.Get(codFilial);
            entities.Filial filialVenda = Filial.Get(pedido.Filial.Codigo);

            if (filialTroca == null && !(config.TipoProcessoTroca == 3))
            {
                msgErro += "Filial não encontrada! \n";
                valido = false;
            }
            if (filialTroca == null)
                filialTroca = filialVenda;
            // With any exchange type above 0, the exchange and sale filiais must be in the same
            // state; when the sale filial stands in for a missing one, this check always passes.
            if (filialVenda.Endereco.Estado.Sigla != filialTroca.Endereco.Estado.Sigla && config.TipoProcessoTroca > 0)
            {
                msgErro += "Filial origem é de outro estado! \n";
                valido = false;
            }

            // The request carries the loyalty client key from config, together with ticket,
            // filial, barcode and CPF.
            trocaPedido.marca = config.Fidelidade.ChaveCliente;
            trocaPedido.Ticket = ticketOrigem;
            trocaPedido.CodigoFilial = codFilial;
            trocaPedido.codigoBarra = codBarra;
            trocaPedido.cpf = cpfCliente;

            if (valido)
            {
                RetornoPedido retornoPedido = new RetornoPedido();
                // The same filial uses the manager's local price lookup. Another filial goes to
                // ProcessoTroca.ConsultarPromocao, whose reference key is blanked when
                // BuscarNotaLocal is on.
                if (filialTroca.Codigo == filialVenda.Codigo)
                {
                    retornoPedido = manager.Pedido.GetPrecoChavePedido(trocaPedido.Ticket, trocaPedido.CodigoFilial, trocaPedido.codigoBarra, trocaPedido.cpf);
                }
                else
                {
                    retornoPedido = jalriren.biz.ProcessoTroca.ConsultarPromocao(trocaPedido);
                    retornoPedido.chaveReferencia = CheckParamentroReferenciaNota(retornoPedido.chaveReferencia);
                }
                
                // The first eight characters of a CNPJ are the root shared by a company's
                // branches, so a different root drops the invoice reference. Both CNPJs need at
                // least eight characters, or Substring throws.
                if (filialTroca.CNPJ.Substring(0, 8) != filialVenda.CNPJ.Substring(0, 8))
                    retornoPedido.chaveReferencia = "";
                // An empty price means no usable reference and is rejected unless the type is 3.
                if (string.IsNullOrWhiteSpace(retornoPedido.precoProduto) && !(config.TipoProcessoTroca == 3))
                {
                    throw new Exception("Chave de referencia nao encontrada ou ja utilizada em outra troca!");
                }
                return retornoPedido;
            }
            else
                throw new Exception(msgErro);
        }

        public static Tuple<entities.Pedido, bool> TrocarOperacaoVenda(entities.Pedido pedido, string codigoOperacaoVenda)
        {
            IPedido iPedido = Interface.CreatePedido();
            IManager iManager = Interface.CreateManager();

            // An empty operation code with GetOperacaoVendaOriginal false leaves everything
            // unchanged and returns false in the tuple; otherwise the operation is changed and
            // true is returned.
            if (string.IsNullOrEmpty(codigoOperacaoVenda) && !iPedido.GetOperacaoVendaOriginal(pedido.Numero))
                return new Tuple<entities.Pedido, bool>(pedido, false);

            iPedido.AlterarOperacaoVenda(codigoOperacaoVenda, pedido.Numero);

            // Each active item is repriced under the new operation. A failure on one item is
            // swallowed, so the remaining items are still repriced and the order totals still
            // updated.
            foreach (ItemPedido item in pedido.Itens.Where(a => a.Cancelado == false))
            {
                try
                {
                    iPedido.GetPrecoOperacao(codigoOperacaoVenda, item);
                }
                catch (Exception)
                {
                }
            }

            iPedido.UpdateTotOrder(false);
            pedido = Get(pedido.Numero);

            // The manager's config price table switches to the new operation's default table,
            // which PrepareNewItem reads.
            iManager.Config.TabPreco = pedido.OperacaoVenda.TabelaPadrao;

            return new Tuple<entities.Pedido, bool>(pedido, true);
        }

        public static entities.Pedido AddItemBrinde(entities.Pedido pedido, string codigoBarras)
        {
            CodigoBarra barCod = Produto.GetCodigoBarra(codigoBarras);
            entities.Config config = Config.Get();

            // A gift is added only when the barcode exists; otherwise the order comes back
            // unchanged. Once the product is loaded, its price is set to 0.01.
            if (barCod != null)
            {
                IPedidoProduto product = Interface.CreatePedidoProduto();

                if (product.GetProdBipado(codigoBarras))
                {
                    product.PrecoProduto = 0.01;
                }

                IManager manager = Interface.CreateManager();

                // With BloqueiaEstoque, one unit must be available, or DataAccessLayerException is
                // thrown before insertion.
                if (manager.Config.BloqueiaEstoque)
                {
                    if (!manager.Pedido.validEstoque(1, false, product))
                        throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
                }

                // InsertItem targets the manager's current order, so the caller must already have
                // this order open in the manager.
                manager.Pedido.InsertItem(product, false);

                pedido = Get(pedido.Numero);
            }

            return pedido;
        }

        public static bool ValidaEstoque(string codigoBarras, int quantidade)
        {
            var manager = Interface.CreateManager();

            // Without BloqueiaEstoque every quantity is accepted; otherwise the product is loaded
            // by barcode and validEstoque decides for the given quantity.
            if (!manager.Config.BloqueiaEstoque)
                return true;

            IPedidoProduto product = Interface.CreatePedidoProduto();
            product.GetProdBipado(codigoBarras);

            if (!manager.Pedido.validEstoque(quantidade, false, product))
                return false;
            
            return true;
        }



        /// <summary>
        /// Adiciona um item ao pedido.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <param name="codigoBarras">Código de barras do item para inclusão no pedido.</param>
        /// <returns></returns>
        public static entities.Pedido AddItemPedido(entities.Pedido pedido, string codigoBarras, bool indicaTroca)
        {
            CodigoBarra barCod = Produto.GetCodigoBarra(codigoBarras);
            // The caller's exchange data is set aside because pedido is replaced below by the
            // stored copy. It is put back before any exchange logic runs.
            ProcessoTrocaPedido troca = pedido.processoTroca;

            // A numbered order is replaced by its stored version, so discount and operation data
            // come from storage rather than from the caller's object.
            if (!string.IsNullOrWhiteSpace(pedido.Numero))
            {
                var pedidoOld = Get(pedido.Numero);
                if (pedidoOld != null)
                {
                    pedido = pedidoOld;
                    pedidoOld.processoTroca = pedido.processoTroca;
                }

            }

            entities.Config config = Config.Get();
            // The order-level discount percentage is taken now and reapplied after the insert, so
            // the percentage stays the same while the amount follows the new total.
            decimal percentDesconto = pedido.GetPercentualDesconto();

            // A code with no barcode is checked first as a product code and then as a manufacturer
            // reference. An inactive product raises BusinessException, a found product returns
            // null, and no match raises BusinessException.
            if (barCod == null)
            {
                var produtoRefFab = Produto.Get(codigoBarras);
                if (produtoRefFab != null && !produtoRefFab.Ativo)
                {
                    throw new BusinessException(string.Format("O produto '{0}' está inativo", codigoBarras));
                }
                if (produtoRefFab == null)
                {
                    produtoRefFab = Produto.GetByReferenciaFabricante(codigoBarras).FirstOrDefault();
                }
                if (produtoRefFab != null)
                    return null;

                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarras));
            }

            // An exchange item under any exchange type above 0 needs exchange data; without it, an
            // empty new Pedido is returned and nothing is inserted.
            if (indicaTroca && config.TipoProcessoTroca > 0 && pedido.processoTroca == null)
            {
                return new entities.Pedido();
            }

            IPedidoProduto product = Interface.CreatePedidoProduto();
            if (!product.GetProdBipado(codigoBarras))
                throw new BusinessException(string.Format("Código de barras '{0}' não encontrado.", codigoBarras));

            // A product whose loaded price is exactly zero cannot be sold.
            if (product.PrecoProduto == Convert.ToDouble(0))
                throw new BusinessException("Produto sem preço definido");

            IManager manager = Interface.CreateManager();

            // Stock is checked for one unit only on normal sales; exchange items go in without the
            // check.
            if (manager.Config.BloqueiaEstoque && !indicaTroca)
            {
                if (!manager.Pedido.validEstoque(1, false, product))
                    throw new DataAccessLayerException("Produto sem quantidade disponível para venda!");
            }

            RetornoPedido retornoPedido = new RetornoPedido();
            pedido.processoTroca = troca;
            // For an exchange, the filial is reset to the session's filial, and ProcessoTroca
            // supplies the price, origin ticket and invoice reference. The price text has '.'
            // replaced by ',' before double.Parse, which uses the current culture, so '59.90'
            // reads as 59.90 only under a comma-decimal culture.
            if (indicaTroca && config.TipoProcessoTroca > 0 && pedido.processoTroca != null)
            {
                pedido.Filial = Filial.Get();
                retornoPedido = ProcessoTroca(pedido, pedido.processoTroca.Ticket, pedido.processoTroca.CodigoFilial, pedido.processoTroca.cpf,codigoBarras);
                if (!string.IsNullOrWhiteSpace(retornoPedido.precoProduto))
                    product.PrecoProduto = double.Parse(retornoPedido.precoProduto.Replace('.',','));
                product.TicketTrocaOrigem = retornoPedido.ticketOrigem;
                product.FilialTrocaOrigem = pedido.processoTroca.CodigoFilial;
                product.REFNFE = retornoPedido.chaveReferencia;
            }


            // savedPedido records that this call opened or reopened the order; the client discount
            // rule below runs only in that case and only when the manager has a client.
            bool savedPedido = false;
            if (!manager.Pedido.OpenedPed || manager.Pedido.PedNumber != pedido.Numero)
            {
                pedido = Save(pedido);
                savedPedido = true;
            }
            else
            {
                manager.Config.CodVendedor = pedido.Vendedor.Codigo;
                manager.Config.NomeVendedor = pedido.Vendedor.Nome;
            }

            // The item is inserted into the manager's current order; the order is then reloaded
            // and the earlier percentage reapplied.
            manager.Pedido.InsertItem(product, indicaTroca);

            pedido = Get(pedido.Numero);
            pedido.ApplyPercentualDesconto(percentDesconto);

            if (savedPedido && manager.Cliente != null)
            {
                // GetRegraDesconto returns an anonymous object whose shape depends on the discount
                // mode, so its fields are read by reflection, and the names must match exactly.
                // Modes 'O' and 'M' use descontosugestar as the order's percentage discount when
                // it is above 0; for example, 5 makes PercentualDesconto 5. The order is then
                // updated and reloaded.
                var regra = GetRegraDesconto(pedido.Cliente.Tipo.Nome);

                var tipoDesconto = regra.GetType().GetProperty("tipo").GetValue(regra);
                if (tipoDesconto.ToString() == "O" || tipoDesconto.ToString() == "M") // Desconto pela Operacao ou comparação
                {
                    var descontoSugerido = regra.GetType().GetProperty("descontosugestar").GetValue(regra);
                    if (descontoSugerido != null && Convert.ToDecimal(descontoSugerido) > 0)
                    {
                        var desconto = Convert.ToDecimal(descontoSugerido);
                        pedido.PercentualDesconto = desconto;
                        UpdateDescontoNoPedido(pedido);
                        pedido = Get(pedido.Numero);
                    }
                }
                else
                {
                    var valorDesconto = regra.GetType().GetProperty("valordesconto");
                    if (tipoDesconto.ToString() == "C" && valorDesconto != null && Convert.ToDecimal(valorDesconto.GetValue(regra)) > 0)
                    {
                        var desconto = Convert.ToDecimal(valorDesconto.GetValue(regra));
                        pedido.PercentualDesconto = desconto;
                        UpdateDescontoNoPedido(pedido);
                        pedido = Get(pedido.Numero);
                    }

                }
            }

            // The order-level discount is written back through the data layer on every path that
            // inserted an item.
            UpdateDescontoPedido(pedido);
            return pedido;
        }

        /// <summary>
        /// Obtem os itens do pedido que tenham a referencia de foto do beneficiamento
        /// </summary>
        /// <param name="pedido">Numero do pedido de venda</param>
        /// <param name="filial">Filial de criação do pedido de venda</param>
        /// <returns></returns>
        public static List<ItemReferencia> GetItensComReferenciaTroca(string pedido, string filial)
        {
            IManager iManager = Interface.CreateManager();
            return iManager.Pedido.GetItensComReferenciaTroca(pedido, filial);
        }

        public static void SetMarcadoTroca(string pedido, string filial, string codigobarra)
        {
            IManager iManager = Interface.CreateManager();
            iManager.Pedido.SetMarcadoTroca(pedido, filial, codigobarra);
        }

        /// <summary>
        /// Adiciona um item ao pedido.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <param name="valeProduto">Vale produto a ser incluído no pedido.</param>
        /// <returns></returns>
        public static entities.Pedido AddValeProdutoPedido(entities.Pedido pedido, entities.ValeProduto valeProduto)
        {
            IManager iManager = Interface.CreateManager();
            // ValeProduto.VerificarUsoCartao checks the card before anything is opened or saved.
            ValeProduto.VerificarUsoCartao(valeProduto);

            if (!iManager.Pedido.OpenedPed || iManager.Pedido.PedNumber != pedido.Numero)
                pedido = Save(pedido);
            else
            {
                iManager.Config.CodVendedor = pedido.Vendedor.Codigo;
                iManager.Config.NomeVendedor = pedido.Vendedor.Nome;
            }

            // The vale is inserted as an item with no product code, a fixed description, the card
            // number, and the vale's original value as price.
            IPedidoProduto produtoPedido = Interface.CreatePedidoProduto();
            produtoPedido.PrecoProduto = valeProduto.ValorOriginal;
            produtoPedido.ValeProduto = true;
            produtoPedido.DescProd = "Vale Produto";
            produtoPedido.Produto = string.Empty;
            produtoPedido.NumeroCartao = valeProduto.NumeroCartao;

            iManager.Pedido.InsertValeProdutoItem(produtoPedido, false, false);

            pedido = Get(pedido.Numero);

            return pedido;
        }

        /// <summary>
        /// Altera um item do pedido.
        /// </summary>
        /// <param name="pedido"></param>
        /// <param name="itemPedido"></param>
        /// <returns></returns>
        public static entities.Pedido UpdateItemPedido(entities.Pedido pedido, int item, bool autenticado = false)
        {
            IManager manager = Interface.CreateManager();

            // The stored order before the change supplies the discount percentage to reapply and,
            // at the end, the old totals for the surcharge recalculation.
            entities.Pedido pedidoOld = Get(pedido.Numero);
            decimal percentDesconto = pedidoOld.GetPercentualDesconto();

            // Save only positions the manager on this order. Its returned copy is not used, so the
            // caller's pedido keeps the edited item.
            if (!manager.Pedido.OpenedPed || manager.Pedido.PedNumber != pedido.Numero)
                Save(pedido);

            // newitem is the edited copy from the caller and must exist: SingleOrDefault gives
            // null for a missing number and throws for duplicates. With DescontoNoItem off, any
            // unit or percentage discount on it is rejected.
            var newitem = pedido.Itens.SingleOrDefault(a => a.Item == item);
            if ((!manager.Config.DescontoNoItem) && (newitem.DescontoUnitario + (decimal)(newitem.PercentualDesconto)) != 0)
                    throw new BusinessException("Não está permitida a aplicação de desconto no item.");


            // oldIten is the stored version of the same item; every rule below compares the two to
            // find which field changed.
            var oldIten = GetItens(pedido.Numero).FirstOrDefault(a => a.Item == newitem.Item);

            if (oldIten == null)
                throw new BusinessException("Item do pedido não pôde ser encontrado para sua alteração.");

            // descAplicado and acresAplicado flag a stored discount or surcharge; with either
            // present, the liquid-price permission check below is skipped.
            var descAplicado = oldIten.DescontoUnitario > 0 || oldIten.PercentualDesconto>0;
            var acresAplicado = oldIten.AcrescimoUnitario > 0 || oldIten.PercentualAcrescimo > 0;

            // Operations that forbid changing the gross price or the discount both reject a new
            // PrecoOriginal, except on exchange items.
            if (!pedido.OperacaoVenda.PermiteAlterarPrecoBruto && newitem.PrecoOriginal != oldIten.PrecoOriginal  && !newitem.Troca)
                throw new BusinessException("Não está permitida a alteração de preço original.");
            if (!pedido.OperacaoVenda.PermiteAlterarDesconto && newitem.PrecoOriginal != oldIten.PrecoOriginal && !newitem.Troca)
                throw new BusinessException("Não está permitida a alteração de preço original.");
            if (!pedido.OperacaoVenda.PermiteAlterarPreco && newitem.PrecoLiquido != oldIten.PrecoLiquido && !acresAplicado && !descAplicado)
                throw new BusinessException("Não está permitida a alteração de preço líquido.");
            if (newitem.DescontoUnitario < 0 && newitem.PercentualDesconto < 0)
                throw new BusinessException("Não é permitida a aplicação de descontos negativos.");
            // Exchange items accept discounts only when DescontoItemTroca is enabled.
            if (newitem.Troca && (!manager.Config.DescontoItemTroca) && (newitem.DescontoUnitario > 0 || newitem.PercentualDesconto > 0))
                throw new BusinessException("Não é permitido aplicar desconto ao item de troca.");


            decimal valorAcrescido = 0;

            bool descontoAcrescimo = false;

            bool novoDescontoUnitario = newitem.DescontoUnitario > 0 || newitem.PercentualDesconto > 0;

            bool novoAcrescimoUnitario = newitem.AcrescimoUnitario > 0 || newitem.PercentualAcrescimo > 0;

            // A discount and a surcharge cannot both be set. Whichever one is present clears the
            // other's fields, so the later branches see only one kind.
            if (novoDescontoUnitario && novoAcrescimoUnitario)
                throw new BusinessException("Não é possível adicionar um desconto e um acréscimo ao item da venda.");

            if (novoDescontoUnitario)
            {
                newitem.AcrescimoUnitario = 0;
                newitem.PercentualAcrescimo = 0;
            }
            else if (novoAcrescimoUnitario)
            {
                newitem.DescontoUnitario = 0;
                newitem.PercentualDesconto = 0;
            }

            // A changed surcharge amount sets the percentage from the gross price: 10 on 100 gives
            // 10%. A changed percentage sets the amount from the stored gross minus the stored
            // discount: 5% of 100 gives 5. An unchanged positive amount is kept. descontoAcrescimo
            // marks that a new surcharge defines the final price.
            if (newitem.AcrescimoUnitario != oldIten.AcrescimoUnitario)
            {
                valorAcrescido = newitem.AcrescimoUnitario;
                newitem.PercentualAcrescimo = (double)(newitem.AcrescimoUnitario / newitem.PrecoOriginal * 100);
                descontoAcrescimo = true;
            }
            else if (newitem.PercentualAcrescimo != oldIten.PercentualAcrescimo)
            {
                valorAcrescido = (oldIten.PrecoOriginal - oldIten.DescontoUnitario) * ((decimal)newitem.PercentualAcrescimo / 100);
                newitem.AcrescimoUnitario = valorAcrescido;
                descontoAcrescimo = true;
            }
            else if (newitem.AcrescimoUnitario > 0)
            {
                valorAcrescido = newitem.AcrescimoUnitario;
            }

            // Only the first differing field is honoured, in this order: gross price, liquid
            // price, unit discount, percentage discount.
            if (newitem.PrecoOriginal != oldIten.PrecoOriginal)
            {
                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else if (newitem.PrecoLiquido != oldIten.PrecoLiquido)
            {
                // A liquid price above gross becomes a surcharge: gross 100 and liquid 110 give a
                // surcharge of 10 and 10%. A liquid price below gross becomes a discount: liquid
                // 90 gives a discount of 10 and 10%, and any pending surcharge is cancelled.
                newitem.DescontoUnitario = newitem.PrecoOriginal - newitem.PrecoLiquido;
                if (newitem.DescontoUnitario < 0)
                {
                    newitem.AcrescimoUnitario = newitem.DescontoUnitario * -1;
                    newitem.DescontoUnitario = 0;
                    newitem.PercentualDesconto = 0;
                    newitem.PercentualAcrescimo = (double)(newitem.AcrescimoUnitario / newitem.PrecoOriginal * 100);
                }
                else
                {
                    descontoAcrescimo = false;
                    valorAcrescido = 0;
                    newitem.AcrescimoUnitario = 0;
                    newitem.PercentualAcrescimo = 0;
                    newitem.PercentualDesconto = (double)(newitem.DescontoUnitario / newitem.PrecoOriginal * 100);
                
                    newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
                }
            }
            else if (newitem.DescontoUnitario != oldIten.DescontoUnitario)
            {
                // A unit discount cannot exceed the gross price. Its percentage is derived only
                // when the gross price is non-zero, which avoids dividing by zero.
                if (newitem.PrecoOriginal < newitem.DescontoUnitario)
                {
                    throw new BusinessException("Não é permitido desconto maior que o valor do item.");
                }
                if (newitem.PrecoOriginal != 0)
                {
                    newitem.PercentualDesconto = (double)(newitem.DescontoUnitario / newitem.PrecoOriginal * 100);
                }

                // Index 1 of Preco.GetDescontos is the price table's discount cap; 0 means no cap.
                List<double> descontos = Preco.GetDescontos(pedido.TabelaPreco.Codigo, newitem.Produto.Codigo, newitem.Cor);
                if (newitem.PercentualDesconto > descontos[1] && descontos[1] != 0)
                {
                    throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite para esta tabela de preços é de {1:N4}%.", newitem.PercentualDesconto, descontos[1]));
                }
                // Above the operation's item limit, the discount needs an authenticated manager
                // and must stay within the manager limit, where 0 means none. With limits 10 and
                // 20, 15% passes only when autenticado is true, and 25% always fails.
                if (newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItem && pedido.OperacaoVenda.LimiteDescontoItem != 0)
                {
                    if ((newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItemGerente && pedido.OperacaoVenda.LimiteDescontoItemGerente != 0) || !autenticado)
                    {
                        throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite de desconto de gerente para esta operação de vendas é de {1:N4}%.", newitem.PercentualDesconto, pedido.OperacaoVenda.LimiteDescontoItemGerente));
                    }
                }

                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else if (newitem.PercentualDesconto != oldIten.PercentualDesconto)
            {
                // A percentage over 100 is rejected, and the same table and operation limits
                // apply. The unit discount is then derived: 12.5% of 100 gives 12.50 and a liquid
                // price of 87.50.
                if (newitem.PercentualDesconto > 100)
                {
                    throw new BusinessException("Não é permitido desconto maior que o valor do item.");
                }
                List<double> descontos = Preco.GetDescontos(pedido.TabelaPreco.Codigo, newitem.Produto.Codigo, newitem.Cor);
                if (newitem.PercentualDesconto > descontos[1] && descontos[1] != 0)
                {
                    throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite para esta tabela de preços é de {1:N4}%.", newitem.PercentualDesconto, descontos[1]));
                }
                if (newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItem && pedido.OperacaoVenda.LimiteDescontoItem != 0)
                {
                    if ((newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItemGerente && pedido.OperacaoVenda.LimiteDescontoItemGerente != 0) || !autenticado)
                    {
                        throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite de desconto de gerente para esta operação de vendas é de {1:N4}%.", newitem.PercentualDesconto, pedido.OperacaoVenda.LimiteDescontoItemGerente));
                    }
                }


                newitem.DescontoUnitario = newitem.PrecoOriginal * (decimal)newitem.PercentualDesconto / 100;
                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else
            {
                // When no price field changed, an existing unit discount still recomputes the
                // liquid price from the gross price.
                if (newitem.DescontoUnitario > 0)
                    newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }

            // When a surcharge was set in this call, the liquid price is gross plus surcharge,
            // overriding the discount branches.
            if (descontoAcrescimo)
            {
                newitem.PrecoLiquido = newitem.PrecoOriginal + valorAcrescido;
            }

            // UpdateItem stores the item, and UpdateTotOrder recomputes the order totals before
            // the reload.
            manager.Pedido.UpdateItem(newitem);
            manager.Pedido.UpdateTotOrder(true);

            pedido = Get(pedido.Numero);
            pedido.ApplyPercentualDesconto(percentDesconto);

            // The order-level surcharge is recalculated against the old totals only when
            // Config.IsNativo is false.
            if (!Config.IsNativo)
                UpdateDescontoPedido(pedidoOld, pedido);

            return pedido;
        }
        public static entities.Pedido UpdateItemPedidoMotor(entities.Pedido pedido, int item, bool autenticado = false)
        {
            IManager manager = Interface.CreateManager();

            // Variant called by UpdateMotorPromocaoPedido. It skips the DescontoNoItem,
            // price-permission and exchange-discount checks and the missing-item message of
            // UpdateItemPedido.
            entities.Pedido pedidoOld = Get(pedido.Numero);
            decimal percentDesconto = pedidoOld.GetPercentualDesconto();

            if (!manager.Pedido.OpenedPed || manager.Pedido.PedNumber != pedido.Numero)
                    Save(pedido);


            var newitem = pedido.Itens.SingleOrDefault(a => a.Item == item);

            var oldIten = GetItens(pedido.Numero).FirstOrDefault(a => a.Item == newitem.Item);

            decimal valorAcrescido = 0;

            bool descontoAcrescimo = false;

            bool novoDescontoUnitario = newitem.DescontoUnitario > 0 || newitem.PercentualDesconto > 0;

            bool novoAcrescimoUnitario = newitem.AcrescimoUnitario > 0 || newitem.PercentualAcrescimo > 0;

            if (novoDescontoUnitario && novoAcrescimoUnitario)
                throw new BusinessException("Não é possível adicionar um desconto e um acréscimo ao item da venda.");

            if (novoDescontoUnitario)
            {
                newitem.AcrescimoUnitario = 0;
                newitem.PercentualAcrescimo = 0;
            }
            else if (novoAcrescimoUnitario)
            {
                newitem.DescontoUnitario = 0;
                newitem.PercentualDesconto = 0;
            }

            if (newitem.AcrescimoUnitario != oldIten.AcrescimoUnitario)
            {
                valorAcrescido = newitem.AcrescimoUnitario;
                newitem.PercentualAcrescimo = (double)(newitem.AcrescimoUnitario / newitem.PrecoOriginal * 100);
            }
            else if (newitem.PercentualAcrescimo != oldIten.PercentualAcrescimo)
            {
                valorAcrescido = (oldIten.PrecoOriginal - oldIten.DescontoUnitario) * ((decimal)newitem.PercentualAcrescimo / 100);
                newitem.AcrescimoUnitario = valorAcrescido;
            }
            else if (newitem.AcrescimoUnitario > 0)
            {
                valorAcrescido = newitem.AcrescimoUnitario;
            }

            if (newitem.PrecoOriginal != oldIten.PrecoOriginal)
            {
                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else if (newitem.PrecoLiquido != oldIten.PrecoLiquido)
            {
                // Here a changed liquid price only derives the unit discount, which can come out
                // negative; it is not turned into a surcharge.
                newitem.DescontoUnitario = newitem.PrecoOriginal - newitem.PrecoLiquido;
            }
            else if (newitem.DescontoUnitario != oldIten.DescontoUnitario)
            {
                if (newitem.PrecoOriginal < newitem.DescontoUnitario)
                {
                    throw new BusinessException("Não é permitido desconto maior que o valor do item.");
                }
                if (newitem.PrecoOriginal != 0)
                {
                    newitem.PercentualDesconto = (double)(newitem.DescontoUnitario / newitem.PrecoOriginal * 100);
                }

                List<double> descontos = Preco.GetDescontos(pedido.TabelaPreco.Codigo, newitem.Produto.Codigo, newitem.Cor);
                if (newitem.PercentualDesconto > descontos[1] && descontos[1] != 0)
                {
                    throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite para esta tabela de preços é de {1:N4}%.", newitem.PercentualDesconto, descontos[1]));
                }
                // The operation item limits are checked only when autenticado is true. The
                // promotion engine passes false, so its discounts are capped only by the price
                // table.
                if ((newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItem && pedido.OperacaoVenda.LimiteDescontoItem != 0) && autenticado)
                {
                    if (newitem.PercentualDesconto > pedido.OperacaoVenda.LimiteDescontoItemGerente && pedido.OperacaoVenda.LimiteDescontoItemGerente != 0)
                    {
                        throw new BusinessException(string.Format("Não é possível aplicar o desconto de {0:N4}%, porque o limite de desconto de gerente para esta operação de vendas é de {1:N4}%.", newitem.PercentualDesconto, pedido.OperacaoVenda.LimiteDescontoItemGerente));
                    }
                }

                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else if (newitem.PercentualDesconto != oldIten.PercentualDesconto)
            {
                var descontos= Preco.GetDescontos(pedido.TabelaPreco.Codigo, newitem.Produto.Codigo, newitem.Cor);

                // A changed percentage is applied without the 100% or limit checks: the unit
                // discount is gross × percentage / 100.
                newitem.DescontoUnitario = newitem.PrecoOriginal * (decimal)newitem.PercentualDesconto / 100;
                newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }
            else
            {
                    newitem.PrecoLiquido = newitem.PrecoOriginal - newitem.DescontoUnitario;
            }

            // The surcharge amount is added to the liquid price after the discount has been taken
            // off; since both cannot be set together, one of the two is 0.
            newitem.PrecoLiquido = newitem.PrecoLiquido + valorAcrescido;


            manager.Pedido.UpdateItem(newitem);
            manager.Pedido.UpdateTotOrder(true);

            pedido = Get(pedido.Numero);
            pedido.ApplyPercentualDesconto(percentDesconto);

            // The order-level surcharge is always resynchronised here, whatever Config.IsNativo
            // says.
            UpdateDescontoPedido(pedidoOld, pedido);

            return pedido;
        }

        /// <summary>
        /// Cancela um item do pedido.
        /// </summary>
        /// <param name="pedido">Número do pedido.</param>
        /// <param name="item">Número do item no pedido.</param>
        /// <returns></returns>
        public static entities.Pedido CancelItemPedido(entities.Pedido pedido, int item)
        {
            IManager manager = Interface.CreateManager();

            entities.Pedido pedidoOld = Get(pedido.Numero);
            // The percentage comes from the caller's order, while pedidoOld from storage supplies
            // the old totals. The item number is passed to the manager's Cancel as text, and the
            // percentage is reapplied to the reduced total.
            decimal percentDesconto = pedido.GetPercentualDesconto();

            if (!manager.Pedido.OpenedPed || manager.Pedido.PedNumber != pedido.Numero)
                pedido = Save(pedido);
            manager.Pedido.Cancel(item.ToString());

            pedido = Get(pedido.Numero);
            pedido.ApplyPercentualDesconto(percentDesconto);

            UpdateDescontoPedido(pedidoOld, pedido);

            return pedido;
        }

        public static double GetItemPedidoDescontoTabelaPreco(entities.Pedido pedido, int item)
        {
            // Looks only at non-OMNI items, and the item must match exactly once. The table limit
            // is index 1 of GetDescontos; 0 is returned when the list has no such entry.
            var oldIten = pedido.Itens.SingleOrDefault(a => a.Item == item && a.ItemOMNI == false);
            List<double> descontos = Preco.GetDescontos(pedido.TabelaPreco.Codigo, oldIten.Produto.Codigo, oldIten.Cor);
            double descontoTab = 0;
            try
            {
                descontoTab = descontos[1];
            }
            catch
            {
                descontoTab = 0;
            }

            return descontoTab;
        }

        public static List<entities.Pedido> GetVendedorPedido(string codigoTerminal)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetVendedorPedido(codigoTerminal);
        }

        public static List<entities.Pedido> GetVendedorPedidoPersonalizado(string codigoTerminal, DateTime dtInicio, DateTime dtFIm)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.GetVendedorPedidoPersonalizado(codigoTerminal, dtInicio, dtFIm);
        }


        public static entities.Pedido PrepareNewItem(entities.Pedido pedido, string codigoProduto)
        {
            IManager manager = Interface.CreateManager();
            // Builds an unsaved order with one item per colour of the product, as a size grid,
            // replacing the caller's item list. Prices come from the manager's current price
            // table, which must be set.
            entities.TabelaPreco tabelaPreco = manager.Config.TabPreco;

            if (tabelaPreco == null)
                throw new ApplicationException("Não foi possível determinar a tabela de preços.");

            entities.Produto iProduto = Produto.Get(codigoProduto);

            if (iProduto == null)
                throw new BusinessException("Produto não pôde ser encontrado.");

            // Percorre as cores do produto.
            pedido.Itens = new List<ItemPedido>();
            var cores = iProduto.CoresProdutos;

            // For products priced per colour, colours with no price in the table are left out of
            // the grid.
            if (iProduto.PrecoPorCor)
            {
                var comprecos = Preco.GetCoresComPreco(tabelaPreco.Codigo, codigoProduto);

                cores = cores.Where(c => comprecos.Contains(c.Codigo)).ToList();
            }

            foreach (CorProduto corProduto in cores)
            {
                // Obtém os preços.
                var precos = Preco.GetPrecos(tabelaPreco.Codigo, codigoProduto, corProduto.Codigo);

                // Cria o novo item.
                var newItem = new entities.ItemPedido()
                {
                    PedidoNumero = pedido.Numero,
                    Produto = iProduto,
                    Cor = corProduto.Codigo,
                    DescricaoCor = corProduto.Nome,
                    PrecoLiquido = precos[0],
                    Tamanhos = new List<TamanhoPedido>(),
                };

                // Percorre os tamanhos do produto.
                if (newItem.Tamanhos.Count == 0)
                {
                    foreach (Tamanho tam in iProduto.Grade.Tamanhos)
                    {
                        var codBarra = Produto.GetCodigosBarras(tam.Posicao.ToString(), newItem.Cor, newItem.Produto.Codigo);

                        var item = pedido.Itens.FirstOrDefault(a => a.Produto.Codigo == codigoProduto && a.Cor == corProduto.Codigo && a.Grade == tam.Nome);
                        var qtd = item == null ? 0 : item.Quantidade;
                        var tamanho = new entities.TamanhoPedido() { Tamanho = tam, Quantidade = qtd };

                        if (codBarra != null)
                            tamanho.CodigoBarra = codBarra.Codigo;

                        newItem.Tamanhos.Add(tamanho);
                    }
                }

                pedido.Itens.Add(newItem);

            }

            entities.Pedido pedidoreturn = pedido;

            return pedidoreturn;
        }

        public static entities.Pedido PrepareNewValeItem(entities.Pedido pedido, entities.ValeProduto valeProduto)
        {
            // Rejects a null vale, an empty card number or a zero value, then card numbers longer
            // than 15 characters. The vale is appended as a one-unit item whose Total is the vale
            // value; nothing is saved.
            if (valeProduto == null || valeProduto.NumeroCartao == string.Empty || valeProduto.ValorOriginal == 0)
                throw new BusinessException("Atenção os campos número do cartão e o valor não podem ser vazios");
            if (valeProduto.NumeroCartao.Length > 15)
                throw new BusinessException("O número do cartão deve conter até 15 caracteres");

            if (pedido.Itens == null)
                pedido.Itens = new List<ItemPedido>();

            ItemPedido newItem = new ItemPedido();

            newItem.ValeProduto = true;
            newItem.Total = (decimal)valeProduto.ValorOriginal;
            newItem.Quantidade = 1;

            pedido.Itens.Add(newItem);

            return pedido;
        }

        public static void InsertPagamentoOMNI(entities.Pedido pedido, Frete frete)
        {
            // Payments are cleared twice: once in the session manager, then for this order, which
            // also fails when TEF or digital-wallet payments exist. A vale parcel with code 'R' is
            // then prepared and confirmed.
            ClearPagamento();
            entities.Pedido pedidoOld = ClearPagamento(pedido);

            var valePagamento = new entities.TipoPagamento() { Nome = "VALE PRODUTO", Codigo = "R", Devolucao = 2 };
            pedidoOld = PrepareNewPagamento(pedidoOld, valePagamento, false, false);
            var valePedido = pedidoOld.Pagamentos.FirstOrDefault(a => a.Tipo.Codigo == "R");
            var filialPedido = GetFilialCriacaoPedido(pedido.Numero);
            // Without a creation filial, the vale covers the OMNI total plus freight as a negative
            // value: 200 and 15 give -215. Otherwise it is the sum of liquid price × quantity over
            // the OMNI items.
            if (string.IsNullOrWhiteSpace(filialPedido))
                valePedido.Valor = (pedido.ValorTotalOMNI + frete.ValorFrete) * -1;
            else
                valePedido.Valor = valePedido.Valor = pedido.Itens.Where(a => a.ItemOMNI == true).Sum(a => a.PrecoLiquido * a.Quantidade);

            ConfirmPagamento(pedidoOld);
        }

        public static void InsertPagamentoVale(entities.Pedido pedido)
        {
            ClearPagamento();
            entities.Pedido pedidoOld = ClearPagamento(pedido);
            // Only orders with returned items (negative quantities) get a vale parcel. Its value
            // is the sum of liquid price × quantity over those items, e.g. one item at 50 with
            // quantity -1 gives -50, and it is confirmed only when negative.
            if (pedido.Itens.Any(a=>a.Quantidade < 0))
            {
                pedidoOld.CondicaoPagamento.Codigo = "##";
                var valePagamento = new entities.TipoPagamento() { Nome = "VALE PRODUTO", Codigo = "R", Devolucao = 2 };
                pedidoOld = PrepareNewPagamento(pedidoOld, valePagamento, false, false);
                var valePedido = pedidoOld.Pagamentos.FirstOrDefault(a => a.Tipo.Codigo == "R");
                valePedido.Valor = pedido.Itens.Where(a => a.Quantidade < 0 ).Sum(a => a.PrecoLiquido * a.Quantidade);
                if (valePedido.Valor < 0)
                    ConfirmPagamento(pedidoOld);
            }
        }

        /// <summary>
        /// Prepara um pedido para que a condição de pagamento seja alterada.
        /// </summary>
        /// <param name="pedido">Pedido a ser preparado.</param>
        /// <returns></returns>
        public static entities.Pedido PrepareNewPagamento(entities.Pedido pedido, entities.TipoPagamento tipoPagamentoLivre, bool checkoutoficial, bool checkoutabatido)
        {
            IManager manager = Interface.CreateManager();
            // Reopens the stored order in the manager and builds, without saving, the next
            // Pagamento row; ConfirmPagamento stores such a row later.
            manager.Pedido.ReOpenOrder(pedido.Numero, false);
            IPagamento iPagamento = manager.Payment;

            if (manager.Pedido.PedNumber == null)
                manager.Pedido.PedNumber = pedido.Numero;

            bool pagamentoDesabilitado = false;

            // A free payment type fixes the current parcel's type and value from
            // CreatePriceDiscount; codes 'E' and '4' also force a single parcel and clear approval
            // and title.
            if (tipoPagamentoLivre != null)
            {
                if (iPagamento.CurrentParcel == null)
                    iPagamento.CurrentParcel = Interface.CreateParcela();
                iPagamento.CurrentParcel.Type = tipoPagamentoLivre.Codigo;
                if (tipoPagamentoLivre.Codigo == "E" || tipoPagamentoLivre.Codigo == "4")
                {
                    iPagamento.CurrentParcel.ParcelNum = "1";
                    iPagamento.CurrentParcel.Approve = "";
                    iPagamento.CurrentParcel.Title = "";
                }
                manager.Payment.CurrentParcel.Value = (double)manager.Pedido.CreatePriceDiscount();
            }

            // Totals are reset and given the order's own surcharge and discount before parcels are
            // computed.
            manager.Pedido.TotPed.SetTotPed();
            manager.Pedido.TotPed.ValorAcresOper = (double)pedido.Acrescimo;
            manager.Pedido.TotPed.ValorDescOper = (double)pedido.Desconto;

            // Parcels are rebuilt only when the payment condition differs from the manager's
            // current one; an unchanged condition keeps the parcel state already in the manager.
            if (pedido.CondicaoPagamento.Codigo != manager.Payment.CodPgto)
                iPagamento.SetParcels(pedido.CondicaoPagamento.Codigo);

            // The free type and value are applied again after SetParcels, so they hold even when
            // the parcels were just rebuilt.
            if (tipoPagamentoLivre != null)
            {
                if (iPagamento.CurrentParcel == null)
                    iPagamento.CurrentParcel = Interface.CreateParcela();
                iPagamento.CurrentParcel.Type = tipoPagamentoLivre.Codigo;
                manager.Payment.CurrentParcel.Value = (double)manager.Pedido.CreatePriceDiscount();
            }
            manager.Pedido.UpdateTotOrder(true);

            entities.Pedido result = Get(pedido.Numero);

            // The official and deducted checkouts split the total by percentualConversao when the
            // order's two totals no longer add up to the stored total. With a total of 200 and 70,
            // TotalOficial becomes 140 in the official checkout, and TotalAbatido becomes 60 in
            // the deducted one, each rounded to two decimals.
            if (checkoutoficial || checkoutabatido)
            {
                result.SubtotalOficial = pedido.SubtotalOficial;
                result.SubtotalAbatido = pedido.SubtotalAbatido;
                if (pedido.TotalAbatido + pedido.TotalOficial != result.Total)
                {
                    int conversaoabatido = 100 - pedido.percentualConversao;
                    if (checkoutoficial)
                    {
                        result.TotalOficial = result.Total * pedido.percentualConversao / 100;
                        result.TotalOficial = Math.Round(result.TotalOficial, 2);
                    }
                    else if (checkoutabatido)
                    {
                        result.TotalAbatido = result.Total * conversaoabatido / 100;
                        result.TotalAbatido = Math.Round(result.TotalAbatido, 2);
                    }
                }
            }

            if (result.Pagamentos == null)
                result.Pagamentos = new List<entities.Pagamento>();

            // A row is added only when NextParcel reports a parcel left to pay; otherwise the
            // result has just the stored payments.
            if (iPagamento.NextParcel())
            {
                // The amount for the minimum-value test is the current parcel value when the
                // caller's order has a payment list; otherwise it is the order total minus the
                // payment-form discount.
                decimal valorTotalPed = pedido.Pagamentos != null ? (decimal)manager.Payment.CurrentParcel.Value : pedido.Total - (decimal)manager.Pedido.TotPed.ValorDescForma;
                string tipoPagto = iPagamento.CurrentParcel.Type;
                decimal valorPagtoMinimo = 0;

                // With UtilizaMinimoParcelasCartao on, a parcel whose amount is below the
                // configured minimum comes back disabled, with that minimum in ValorParcelaMinima,
                // instead of raising an error.
                if (manager.Config.UtilizaMinimoParcelasCartao && iPagamento.CurrentParcel != null && valorTotalPed > 0)
                {
                    tipoPagto = pedido.Pagamentos != null && pedido.Pagamentos.Count > 0 ? pedido.Pagamentos[pedido.Pagamentos.Count - 1].Tipo.Codigo : iPagamento.CurrentParcel.Type;
                    valorPagtoMinimo = DisabledMinPayment(pedido.CondicaoPagamento.Codigo, iPagamento.CurrentParcel.Type, valorTotalPed);
                    pagamentoDesabilitado = valorPagtoMinimo > 0;
                }

                // The due date is today plus the parcel's Period in days.
                DateTime date = DateTime.Today.AddDays((double)iPagamento.CurrentParcel.Period);
                bool aVista = false;

                if (tipoPagamentoLivre != null)
                    aVista = tipoPagamentoLivre.AVista;
                else
                    aVista = iPagamento.CurrentParcel.AVista;


                // Parcels of type '0' have card administradora, approval, parcel number and title
                // cleared before the row is built.
                if (iPagamento.CurrentParcel.Type == "0")
                {
                    iPagamento.CurrentParcel.AdminCard = "";
                    iPagamento.CurrentParcel.Approve = "";
                    iPagamento.CurrentParcel.ParcelNum = "";
                    iPagamento.CurrentParcel.Title = "";

                }

                // Parcela is the manager's parcel counter padded to two digits, so 3 becomes '03';
                // the card parcel count is parsed with ToInt32(1).
                entities.Pagamento pag = new entities.Pagamento
                {
                    Parcela = (iPagamento.ParcCount).ToString().PadLeft(2, '0'),
                    Tipo = new entities.TipoPagamento
                    {
                        Codigo = iPagamento.CurrentParcel.Type,
                        AVista = aVista,
                        Nome = iPagamento.CurrentParcel.TypeDesc,
                        Credito = iPagamento.Credito,
                        Devolucao = iPagamento.Devolucao,
                        QtdeParcelas = iPagamento.CurrentParcel.QtdParcels,
                        TipoParcela = iPagamento.CodPgto,

                    },
                    CarteiraDigital = new CarteiraDigital(),
                    Cartao = new CartaoPagamento
                    {
                        Codigo = iPagamento.CurrentParcel.Title,
                        Administradora = new entities.Administradora
                        {
                            Codigo = iPagamento.CurrentParcel.AdminCard
                        },
                        Autorizacao = iPagamento.CurrentParcel.Approve,
                        NumeroParcelas = iPagamento.CurrentParcel.ParcelNum.ToInt32(1)
                    },
                    Cheque = new ChequePagamento
                    {
                        Agencia = iPagamento.CurrentParcel.Agency,
                        Banco = iPagamento.CurrentParcel.Bank,
                        CMC7 = iPagamento.CurrentParcel.CodCmc7,
                        ContaCorrente = iPagamento.CurrentParcel.Account,
                        Numero = iPagamento.CurrentParcel.Title
                    },
                    Duplicata = new DuplicataPagamento
                    {
                        Numero = iPagamento.CurrentParcel.Title,
                        InformacoesAdicionais = iPagamento.CurrentParcel.Account
                    },
                    Titulo = new TituloPagamento
                    {
                        Numero = iPagamento.CurrentParcel.Title
                    },
                    Valor = iPagamento.CurrentParcel.Value.ToDecimal(0),
                    ValorCancelado = 0,
                    Vencimento = date,
                    Confirmado = false
                };

                pag.DisableParcel = pagamentoDesabilitado;
                
                pag.ValorParcelaMinima = valorPagtoMinimo;

                result.Pagamentos.Add(pag);
            }
            return result;
        }

        private static decimal DisabledMinPayment(string codPgto, string tipoPgto, decimal total)
        {
            IManager manager = Interface.CreateManager();
            IPedido pedido = Interface.CreatePedido();
            // Returns the minimum only when it is positive and above the amount: a minimum of 50
            // gives 50 for an amount of 30 and 0 for 60. A result of 0 means the parcel is
            // allowed.
            decimal valorMinimoTipoPagto = pedido.GetMinPayment(codPgto, tipoPgto);

            if (valorMinimoTipoPagto > total && valorMinimoTipoPagto > 0)
                return valorMinimoTipoPagto;

            return 0;
        }

        public static List<RegraPagamento> GetRegraPagamento(string tipo, string codigoAdm)
        {
            IManager manager = Interface.CreateManager();
            IPedido pedido = Interface.CreatePedido();
            return pedido.GetRegraPagamento(tipo, codigoAdm);

        }
        private static void ValidateMinPayment(string codPgto, string tipoPgto, decimal total)
        {
            IManager manager = Interface.CreateManager();
            IPedido pedido = Interface.CreatePedido();

            // Same test as DisabledMinPayment, but an amount below the minimum throws, with the
            // minimum formatted to two decimals.
            decimal valorMinimoTipoPagto = pedido.GetMinPayment(codPgto, tipoPgto);

            if (valorMinimoTipoPagto > total && valorMinimoTipoPagto > 0)
                throw new Exception(string.Format("Esta forma de pagamento só pode ser utilizada com valor acima de {0} reais", valorMinimoTipoPagto.ToString("F2")));
        }

        public static entities.Pedido ConfirmPagamento(entities.Pedido pedido)
        {
            IManager manager = Interface.CreateManager();
            IPagamento iPagamento = manager.Payment;
            IPedido iPedido = Interface.CreatePedido();
            // The parcel to confirm is the last one by two-digit padded number, so '10' sorts
            // after '9'; an order with no payments fails.
            entities.Pagamento parcela = pedido.Pagamentos.OrderBy(a => a.Parcela.PadLeft(2, '0')).LastOrDefault();

            if (parcela == null)
                throw new BusinessException("Parcela não encontrada.");

            // With LimitaParc, the card's parcel count may not exceed the administradora's
            // Limite_Parcelas when that limit is positive.
            if (parcela.Cartao.NumeroParcelas > parcela.Cartao.Administradora.Limite_Parcelas && parcela.Cartao.Administradora.Limite_Parcelas > 0 && manager.Config.LimitaParc)
            {
                throw new Exception(string.Format("O número de parcelas digitadas está ultrapassando o limite de parcelamento da administradora do cartão."));
            }

            if (!string.IsNullOrWhiteSpace(parcela.Tipo?.Codigo)
                && !string.IsNullOrWhiteSpace(parcela.Cartao?.Administradora?.Codigo)
                && manager.Config.ValidaRegraLimiteParcela)
            {
                // Among the rules for this type and administradora, the one with the highest
                // ValorMinimo not above the parcel value applies. With rules at 0, 100 and 500 and
                // a value of 300, the 100 rule and its MaximoParcelas apply. A value below every
                // minimum throws with the smallest minimum.
                var listRegras = iPedido.GetRegraPagamento(parcela.Tipo.Codigo, parcela.Cartao.Administradora.Codigo);
                if (listRegras != null && listRegras.Any())
                {
                    var regra = listRegras
                                .Where(a => a.ValorMinimo <= parcela.Valor)
                                .OrderBy(a => a.ValorMinimo)
                                .LastOrDefault();

                    if (regra != null)
                    {
                        if (parcela.Cartao.NumeroParcelas > regra.MaximoParcelas)
                        {
                            throw new BusinessException(string.Format("Quantidade de parcelas excedeu o limite permitido para este valor, o limite é de  {0}", regra.MaximoParcelas));
                        }
                    }
                    else
                        throw new BusinessException(string.Format("O valor Minimo para este tipo de pagamento é de {0}", listRegras.Min(a => a.ValorMinimo)));
                }
            }




            if (manager.Config.UtilizaMinimoParcelasCartao)
                ValidateMinPayment(pedido.CondicaoPagamento.Codigo, parcela.Tipo.Codigo, parcela.Valor);

            // Vale balances are checked only for orders without OMNI items and with a non-negative
            // total.
            if (!pedido.Itens.Any(a => a.ItemOMNI) && pedido.Total >= 0)
                ValidateValePagamento(pedido);

            // A parcel may not exceed what is left to pay, except for types 'D' and '0'; with a
            // total of 100, 60 paid and a parcel of 50, the parcel is rejected.
            if (parcela.Valor > pedido.Total - pedido.Pago && (parcela.Tipo.Codigo != "D" && parcela.Tipo.Codigo != "0"))
                throw new BusinessException("O valor da parcela não pode ser maior que o valor da venda.");

            if (pedido.ValorTotalOMNI <= 0)
                if (pedido.Total < 0 && "R6".Contains(parcela.Tipo.Codigo))
                {
                    var valeProduto = new entities.ValeProduto(pedido.Numero, parcela.Titulo.Numero, (double)parcela.Valor - pedido.Troco);
                }

            // For OMNI orders, a parcel whose code is in 'R6' and whose number is 1 or below
            // counts as parcel 1; every other parcel uses its own number.
            if (pedido.ValorTotalOMNI > 0)
                iPagamento.ParcCount = parcela.Parcela.ToInt32(1) > 1 || !"R6".Contains(parcela.Tipo.Codigo) ? parcela.Parcela.ToInt32(1) : 1;
            else
                iPagamento.ParcCount = parcela.Parcela.ToInt32(1);

            // Which fields reach the manager's current parcel depends on which code group contains
            // the type. Membership is tested with string.Contains on the listed characters, and
            // unmatched codes copy only the title number.
            iPagamento.CurrentParcel.Type = parcela.Tipo.Codigo;
            //CAMPO ADMINISTRADORA E COD.AUTORIZ
            if ("AEIBK¨34".Contains(parcela.Tipo.Codigo))
            {
                iPagamento.CurrentParcel.Title = parcela.Cartao.Codigo;
                iPagamento.CurrentParcel.AdminCard = parcela.Cartao.Administradora.Codigo;
                iPagamento.CurrentParcel.Approve = parcela.Cartao.Autorizacao;
                iPagamento.CurrentParcel.ParcelNum = parcela.Cartao.NumeroParcelas.ToString();
            }
            else if ("CP12".Contains(parcela.Tipo.Codigo))
            {
                iPagamento.CurrentParcel.Agency = parcela.Cheque.Agencia;
                iPagamento.CurrentParcel.Bank = parcela.Cheque.Banco;
                iPagamento.CurrentParcel.CodCmc7 = parcela.Cheque.CMC7;
                iPagamento.CurrentParcel.Account = parcela.Cheque.ContaCorrente;
                iPagamento.CurrentParcel.Title = parcela.Cheque.Numero;
            }
            else if ("R6".Contains(parcela.Tipo.Codigo))
            {
                iPagamento.CurrentParcel.Title = parcela.Titulo.Numero;
                iPagamento.CurrentParcel.Key = parcela.Titulo.Identificador;
            }
            else if ("J5".Contains(parcela.Tipo.Codigo))
            {
                iPagamento.CurrentParcel.Title = parcela.Duplicata.Numero;
            }
            else
            {
                iPagamento.CurrentParcel.Title = parcela.Titulo.Numero;
            }
            // Change is stored separately and taken off the parcel value: 100 tendered with 20
            // change records a value of 80.
            iPagamento.CurrentParcel.ReturnMoney = pedido.Troco;
            iPagamento.CurrentParcel.Value = Convert.ToDouble(parcela.Valor) - pedido.Troco;
            iPagamento.CurrentParcel.Date = parcela.Vencimento;
            iPagamento.Credito = parcela.Tipo.Credito;
            iPagamento.Devolucao = parcela.Tipo.Devolucao;
            // Type '+' always uses the card administradora from AdmCartaoPIX in config and a
            // single parcel, overriding anything set above.
            if ("+".Contains(parcela.Tipo.Codigo))
            {
                iPagamento.CurrentParcel.AdminCard = manager.Config.AdmCartaoPIX;
                iPagamento.CurrentParcel.ParcelNum = "1";
            }
            // InsertParcela stores the assembled parcel; the order is then reloaded so that Pago
            // and the payment list reflect it.
            iPagamento.InsertParcela();

            entities.Pedido result = Get(pedido.Numero);

            return result;
        }

        public static void SaveAdministradoraTEF(entities.Pagamento pagamento)
        {
            // Both TEF helpers address the transaction by TEFID as text. The due date is passed
            // through DateTime.ToString, so its format follows the current culture.
            TEF.SaveTEFAdministradora(pagamento.TEFID.ToString(), pagamento.Cartao.Administradora.Codigo);
        }
        public static void SaveVencimentoTEF(entities.Pagamento pagamento)
        {
            TEF.SaveTEFVencimento(pagamento.TEFID.ToString(), pagamento.Vencimento.ToString());
        }


        private static void ValidateValePagamento(entities.Pedido pedido)
        {
            entities.Config config = Config.Get();

            if (!config.ValeProduto.Ativo)
                return;

            // Vale payments (codes in 'R6') are grouped by trimmed card identifier and summed, so
            // payments of 30 and 20 on one card are checked as 50 against its balance.
            IEnumerable<entities.Pagamento> agroups = pedido.Pagamentos.Where(c => "R6".Contains(c.Tipo.Codigo))
                                                              .GroupBy(a => a.Titulo.Identificador.Trim())
                                                              .Select(a => new entities.Pagamento
                                                              {
                                                                  Valor = a.Sum(s => s.Valor),
                                                                  Titulo = new TituloPagamento
                                                                  {
                                                                      Identificador = a.Select(s => s.Titulo.Identificador).First(),
                                                                      Numero = a.Select(s => s.Titulo.Numero).First()
                                                                  }
                                                              });

            _manager = Interface.CreateManager();

            foreach (entities.Pagamento vale in agroups)
            {
                vale.Titulo.Identificador = vale.Titulo.Identificador;
                entities.ValeProduto valeProdCartao = new entities.ValeProduto();

                try
                {
                    // Each card's balance is read from the vale service. An exception whose
                    // message is exactly the 404 text is reported as the service being down; any
                    // other exception is wrapped with its message.
                    valeProdCartao = ValeProduto.ConsultarCartao(vale.Titulo.Identificador, vale.Titulo.Numero);
                }
                catch (Exception ex)
                {
                    if (ex.Message == "O servidor remoto retornou um erro: (404) Não Localizado.")
                    {
                        throw new Exception("Não é possível efetuar uma venda com vale presente no momento." +
                                " O servidor está fora do ar");
                    }
                    else
                    {
                        throw new Exception("O serviço de vale presente retornou: " + ex.Message);
                    }
                }

                // The grouped amount for a card must not exceed its ValorEmAberto.
                if (vale.Valor > (decimal)valeProdCartao.ValorEmAberto)
                    throw new Exception(string.Format("Saldo Insuficiente: O vale produto "
                                        + "{0} tem apenas {1} reais de crédito", vale.Titulo.Numero, valeProdCartao.ValorEmAberto));
            }
        }

        public static void ClearPagamento()
        {
            IManager manager = Interface.CreateManager();
            IPagamento iPagamento = manager.Payment;
            // Clears the payments held by the session manager, passing an empty order number.
            iPagamento.CleanPayments("");
        }

        public static entities.Pedido ClearPagamento(entities.Pedido pedido)
        {
            IManager manager = Interface.CreateManager();
            // Clearing is refused while a TEF payment or a digital-wallet payment exists for the
            // order. Otherwise, OMNI orders use CleanPaymentsOMNI and all others CleanPayments by
            // number.
            bool existePagtoTEF = manager.Payment.VerifyTefPayment();

            if (existePagtoTEF)
            {
                throw new Exception("Impossível realizar operação. Os pagamentos de TEF devem ser cancelados!");
            }

            IShipay shipay = Interface.CreateShipay();
            bool existeShiPayPayment = shipay.ChecksShiPayPayment(pedido.Numero, pedido.Filial.Codigo);
            if (existeShiPayPayment)
                throw new Exception("Existe pagamentos realizado com carteira digital para esse pedido... ");


            IPagamento iPagamento = manager.Payment;
            if (pedido.ValorTotalOMNI > 0)
                iPagamento.CleanPaymentsOMNI();
            else
                iPagamento.CleanPayments(pedido.Numero);
            // The payment-form discount is zeroed and the parcels rebuilt from the order's
            // condition before the reload.
            manager.Payment.DiscountPgto = 0;
            iPagamento.SetParcels(pedido.CondicaoPagamento.Codigo);

            entities.Pedido result = Get(pedido.Numero);

            return result;
        }

        public static entities.Pedido ClearItemPagamento(entities.Pedido pedido)
        {
            IManager manager = Interface.CreateManager();
            IPagamento iPagamento = manager.Payment;
            // Removes only the first payment in the list, identified by its parcel and its value,
            // or by ValorCancelado when the value is 0.
            var valor = pedido.Pagamentos[0].Valor == 0 ? pedido.Pagamentos[0].ValorCancelado : pedido.Pagamentos[0].Valor;
            iPagamento.CleanPayments(pedido.Pagamentos[0].Parcela, valor);
            iPagamento.SetParcels(pedido.CondicaoPagamento.Codigo);

            entities.Pedido result = Get(pedido.Numero);

            return result;
        }

        public static List<entities.Pedido> GetVendasSuspensas()
        {
            IPedido iPedido = Interface.CreatePedido();
            List<entities.Pedido> result = iPedido.GetVendasSuspensas();

            return result;
        }

        public static entities.Pedido GenerateTicket(entities.Pedido pedido,string ticketPersonalizado, int emiteNFE, bool indicaPresencial)
        {
            entities.Config configPDV = Config.Get();

            // Guards run in this order: pre-sale conversion must be allowed, the emission date
            // must not be before today, and a terminal must be configured.
            if (configPDV.NaoConverterPreVenda)
                throw new BusinessException("Sistema configurado para não permitir faturar pré-vendas.");
            if (pedido.Emissao < DateTime.Today)
                throw new BusinessException("Não é possível faturar uma pré-venda retroativa neste módulo.");
            if (string.IsNullOrWhiteSpace(configPDV.Terminal.Codigo))
                throw new BusinessException("Não foi possível identificar o terminal utilizado. Certifique-se de que a configuração de terminais está correta em Gestão > Configuração > Terminais.");

            string terminal = configPDV.Terminal.Codigo;

            // A closed cash box blocks billing when AbreCaixa is set; otherwise the box is opened
            // here for the order's seller.
            if (!LancamentoCaixa.CheckCaixaAberto(terminal, null))
            {
                if (configPDV.AbreCaixa)
                    throw new BusinessException(String.Format("Não é possível faturar a pré-venda, porque o caixa está fechado. Abra o caixa para faturar a pré-venda", configPDV.Terminal.Codigo));
                else
                    LancamentoCaixa.Open(terminal, null, pedido.Vendedor);
            }

            IPedido iPedido = Interface.CreatePedido();

            // Sequential orders let the data layer assign the ticket; all others pass the order
            // number as the ticket.
            if (pedido.Sequencial)
                iPedido.GenerateTicket(pedido.Numero, pedido.Terminal, emiteNFE, pedido.Transportadora?.Nome, pedido.Volume, pedido.Peso, pedido.TipoFrete, pedido.InformacaoAdicional, indicaPresencial, pedido.Frete);
            else
                iPedido.GenerateTicket(pedido.Numero, pedido.Terminal, pedido.Numero, emiteNFE, pedido.Transportadora?.Nome, pedido.Volume, pedido.Peso, pedido.TipoFrete, pedido.InformacaoAdicional, indicaPresencial, pedido.Frete);

            // With NFCeSocket active, the NFCe is sent, only when Migrate is active, to the
            // terminal's IP, or to the print server's IP when UtilizaServidorImpressao is set.
            if (configPDV.NFCeSocket.Ativo)
            {
                string IPServidor = configPDV.Terminal.IP;
                if (configPDV.UtilizaServidorImpressao) IPServidor = configPDV.IPServidorImpressao;
                if (configPDV.Migrate.Ativo) comm.Migrate.SendNFCeBySocket(IPServidor, configPDV.NFCeSocket.PortaServidor, pedido.Numero);
            }

            // The operator is stored and the order reloaded, so that Venda.Ticket is available for
            // the exchange queue update when SlipTrocaPrevenda is off.
            iPedido.SetOperator(pedido.Numero, pedido.CodigoOperador);
            pedido = Get(pedido.Numero);
            if (!configPDV.SlipTrocaPrevenda)
            {
                IFilaTicketsTroca filatroca = Interface.CreateFilaTicketTroca();
                filatroca.AtualizarTroca(pedido.Venda.Ticket, 0);
            }
            return pedido;
        }

        public static void UpdateStatusPedido(entities.Pedido pedidoOrigem)
        {
            entities.Config configPDV = Config.Get();
            IPedido iPedido = Interface.CreatePedido();

            iPedido.UpdateStatusPedido(pedidoOrigem);
        }
        public static void UpdateStatusPedidoItemOmni(entities.Pedido pedidoOrigem)
        {
            entities.Config configPDV = Config.Get();
            IPedido iPedido = Interface.CreatePedido();

            iPedido.UpdateStatusPedidoItemOmni(pedidoOrigem);
        }

        public static void UpdateStatus(string pedido, StatusPedido statuspedido)
        {
            entities.Config configPDV = Config.Get();
            IPedido iPedido = Interface.CreatePedido();

            // Cancelling zeroes the manager's operation surcharge and discount before its totals
            // are recomputed.
            if (statuspedido == StatusPedido.Cancelado)
            {
                IManager manager = Interface.CreateManager();
                manager.Pedido.TotPed.ValorAcresOper = 0;
                manager.Pedido.TotPed.ValorDescOper = 0;
                manager.Pedido.TotPed.SetTotPed();
            }

            iPedido.UpdateStatus(pedido, statuspedido);

            // With ImportarPreVenda, a cancelled order is turned back into a pre-sale, its number
            // converted with ToInt32(0).
            if (configPDV.ImportarPreVenda && statuspedido == StatusPedido.Cancelado)
                iPedido.TransformaPedidoEmPreVenda(pedido.ToInt32(0));

           
            // The exchange queue and slip updates run on every status change; SlipTrocaPrevenda
            // and SlipTrocaCustom control them.
            if (!configPDV.SlipTrocaPrevenda)
            {
                IFilaTicketsTroca filatroca = Interface.CreateFilaTicketTroca();
                filatroca.AtualizarTroca(pedido, 0);
            }

            if (configPDV.SlipTrocaCustom)
            {
                IFilaSlipPreVenda slip = Interface.CreateFilaSlipPreVenda();
                slip.AtualizarSuspenso(pedido, 0);
            }

        }

        public static void UpdateDescontoPedido(entities.Pedido Pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdateDescontoPedido(Pedido);
        }
        public static void UpdateDescontoPedido(entities.Pedido oldOrder, entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();

            // A null old order is replaced by an empty one. totalOld rebuilds the old base before
            // order-level adjustments: a total of 110, discount 0 and surcharge 10 give a base of
            // 100 and a surcharge of 10%.
            if (oldOrder == null)
                oldOrder = new entities.Pedido();
            var totalOld = oldOrder.Total + oldOrder.Desconto - oldOrder.Acrescimo;
            if (totalOld > 0)
                oldOrder.PercentualAcrescimo = oldOrder.Acrescimo / totalOld * 100;

            // When the surcharge amount changed, the old percentage is applied to the new total:
            // 10% on 150 adds 15, and the total becomes 165.
            if (oldOrder.Acrescimo != pedido.Acrescimo)
            {
                pedido.Acrescimo = (oldOrder.PercentualAcrescimo / 100 * pedido.Total);
                pedido.Total = pedido.Total + pedido.Acrescimo;
            }
            // When the percentages differ at two decimals, the surcharge is recomputed from the
            // new order's percentage over the old base.
            if (System.Math.Round(oldOrder.PercentualAcrescimo, 2) != System.Math.Round(pedido.PercentualAcrescimo, 2))
            {
                if (totalOld > 0)
                    pedido.Acrescimo = (pedido.PercentualAcrescimo / 100 * totalOld);
                pedido.Total = totalOld;
            }

            iPedido.UpdateDescontoPedido(pedido);
        }
        public static void UpdateDescontoNoPedido(entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Percentages and amounts are synchronised against the stored order's base, Subtotal
            // minus ValorTroca. Comparisons are rounded to two decimals, so tiny rounding
            // differences do not trigger a recalculation.
            entities.Pedido pOld = iPedido.Get(pedido.Numero);
            if (pOld.Subtotal > 0)
            {
                // For the surcharge, a changed percentage sets the amount, so 5% of a base of 200
                // gives 10; otherwise a changed amount sets the percentage.
                if (System.Math.Round(pedido.PercentualAcrescimo, 2) != System.Math.Round(pOld.PercentualAcrescimo, 2))
                {
                    pedido.Acrescimo = (pedido.PercentualAcrescimo * (pOld.Subtotal - pOld.ValorTroca)) / 100;
                }
                else if (System.Math.Round(pedido.Acrescimo, 2) != System.Math.Round(pOld.Acrescimo, 2))
                {
                    pedido.PercentualAcrescimo = (pedido.Acrescimo / (pOld.Subtotal - pOld.ValorTroca)) * 100;
                }
                // For the discount, a changed amount sets the percentage, excluding the loyalty
                // discount. Otherwise a changed percentage sets the amount and adds back the
                // stored loyalty discount, which has no percentage.
                if (System.Math.Round(pedido.Desconto, 2) != System.Math.Round(pOld.Desconto, 2))
                {
                    pedido.PercentualDesconto = ((pedido.Desconto - pedido.DescontoFidelidade) / (pOld.Subtotal - pOld.ValorTroca)) * 100;
                }
                else if (System.Math.Round(pedido.PercentualDesconto, 2) != System.Math.Round(pOld.PercentualDesconto, 2))
                {
                    pedido.Desconto = (pedido.PercentualDesconto * System.Math.Abs(pOld.Subtotal - pOld.ValorTroca) / 100) + pOld.DescontoFidelidade; //Fidelidade não tem percentual
                }
            }
            // The total is always recomputed, even when the subtotal is 0 or negative, as base
            // minus discount plus surcharge: 200 - 10 + 0 = 190.
            pedido.Total = (pOld.Subtotal - pOld.ValorTroca) - pedido.Desconto + pedido.Acrescimo;
            iPedido.UpdateDescontoPedido(pedido);
        }
        public static void UpdateDescontoFidelidadePedido(entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdateDescontoFidelidadePedido(pedido);
        }

        public static void UpdateSlipDesconto(entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdateSlipDesconto(pedido);
        }
        public static void UpdateCPF(entities.Pedido pedido, string cpf)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdateCPF(pedido, cpf);

        }

        public static void UpdateTipoLojaPedido(string numeroPedido)
        {
            var iPedido = Interface.CreatePedido();
            iPedido.UpdateTipoLojaPedido(numeroPedido);
        }

        public static void UpdateMotorPromocaoPedido(entities.Pedido pedido, RetornoMotorPromocao motorpromocao)
        {
            var iPedido = Interface.CreatePedido();
            var iPedido2 = Interface.CreatePedido();
            // pedidoOld is captured before any promotion is applied, so the surcharge resync at
            // the end compares against the order as it was before the engine ran.
            var pedidoOld = Get(pedido.Numero);
            var promoProdutos = new MotorPromocaoDados();
            promoProdutos.Produtos = new List<MotorPromocaoDadosProduto>();

            if (!String.IsNullOrWhiteSpace(motorpromocao.Brinde))
            {
                // Gift barcodes arrive as one '|'-separated string; each one is added at 0.01
                // through AddItemBrinde, which returns the refreshed order.
                foreach (string produtoCodigo in motorpromocao.Brinde.Split(new[] { "|" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    pedido = AddItemBrinde(pedido, produtoCodigo);
                }
            }

            if (motorpromocao.DescontoProdutos != null)
            {
                foreach (var descProd in motorpromocao.DescontoProdutos)
                {
                    var promoDadosProduto = new MotorPromocaoDadosProduto();
                    var codigoBarra = descProd.Produto;
                    var valor = descProd.Valor;
                    // A value ending in '%' is a percentage; anything else is an amount per unit.
                    // '.' is swapped for ',' before parsing, so '10.5%' reads as 10.5 only under a
                    // comma-decimal culture. Every non-exchange item with the barcode is updated
                    // through UpdateItemPedidoMotor without manager authentication.
                    bool percentual = valor.EndsWith("%");
                    foreach (var itemPedido in pedido.Itens.Where(a => a.CodigoBarras == codigoBarra && a.Troca == false))
                    {
                        if (percentual)
                        {
                            itemPedido.PercentualDesconto = valor.Replace("%", "").Replace(".", ",").ToDouble(0);
                            promoDadosProduto.Desconto = (itemPedido.Total / 100) * (decimal)itemPedido.PercentualDesconto;
                        }
                        else
                        {
                            itemPedido.DescontoUnitario = valor.Replace("%", "").Replace(".", ",").ToDecimal(0);
                            promoDadosProduto.Desconto = valor.Replace("%", "").Replace(".", ",").ToDecimal(0);
                        }

                        UpdateItemPedidoMotor(pedido, itemPedido.Item, false);
                        promoDadosProduto.IDPromocao = descProd.idPromocao;
                        promoDadosProduto.CodigoBarra = itemPedido.CodigoBarras;
                        promoProdutos.Produtos.Add(promoDadosProduto);
                    }
                }
                pedido = Get(pedido.Numero);
            }

            // The strings '0.00' and '0.00%' mean no order discount. A percentage is taken of the
            // current total and replaces the order discount, so '10%' on 500 gives 50; an amount
            // is added to the existing discount instead.
            if (motorpromocao.DescontoPedido != null && motorpromocao.DescontoPedido != "0.00" && motorpromocao.DescontoPedido != "0.00%")
            {
                if (motorpromocao.DescontoPedido.EndsWith("%"))
                {
                    decimal desconto = pedido.Total * motorpromocao.DescontoPedido.Replace("%", "").Replace(".", ",").ToDecimal(0) / 100;
                    decimal AdicionarDesconto = desconto - pedido.Desconto;
                    pedido.Desconto = desconto;
                    pedido.Total = pedido.Total - pedido.Desconto;

                    promoProdutos.Desconto = desconto;
                }
                else
                {
                    var descontoFinal = (pedido.Desconto + motorpromocao.DescontoPedido.Replace("%", "").Replace(".", ",").ToDecimal(0));
                    var tirardesconto = descontoFinal - pedido.Desconto;
                    pedido.Desconto = descontoFinal;
                    pedido.Total = pedido.Total - tirardesconto;

                    promoProdutos.Desconto = descontoFinal;
                }
                promoProdutos.IDPromocao = motorpromocao.idPromocao;
            }

            if (!String.IsNullOrWhiteSpace(motorpromocao.Acrescimo) && motorpromocao.Acrescimo != "0.00")
            { 
                var acrescimo = (pedido.Desconto + motorpromocao.Acrescimo.Replace("%", "").Replace(".", ",").ToDecimal(0));
                pedido.Desconto = acrescimo;
                pedido.Total = pedido.Total - acrescimo;
            }

            // After the adjustments, the order surcharge is resynced and the promotion data saved
            // with order and filial. The slip text is then built from the engine descriptions, the
            // order discount string and one line per product discount.
            UpdateDescontoPedido(pedidoOld, pedido);
            promoProdutos.Pedido = pedido.Numero;
            promoProdutos.CodigoFilial = pedido.Filial.Codigo;
            MotorPromocao.SaveDados(promoProdutos);


            string slip = string.Join("\n", motorpromocao.Descricoes);
            slip += "\n\n Desconto no pedido: " + motorpromocao.DescontoPedido + "\n";

            if (motorpromocao.DescontoProdutos != null)
            {
                for (int i = 0; i < motorpromocao.DescontoProdutos.Count; i++)
                {
                    var middle = motorpromocao.DescontoProdutos[i];
                    slip += "\n Produto: " + middle.Produto + " Valor Desconto: " + middle.Valor;
                }
            }
            pedido.SlipDesconto = slip;
            UpdateSlipDesconto(pedido);
        }

        public static void UpdateDescontoPinCode(entities.Pedido pedido, RetornoPinCode retornoPinCode)
        {
            IPedido iPedido = Interface.CreatePedido();
            var iPedido2 = Interface.CreatePedido();
            entities.Pedido pedidoOld = Get(pedido.Numero);

            // A positive pin-code discount with tipoDesconto 0 is a percentage of the current
            // total added to the existing discount, so 10% of 200 adds 20 and leaves 180; any
            // other type adds the amount as is. The pin code is stored after the surcharge resync.
            if (retornoPinCode.Desconto > 0)
            {
                if (retornoPinCode.tipoDesconto == 0)
                {
                    decimal descontofinal = pedido.Total * retornoPinCode.Desconto / 100;
                    pedido.Desconto = pedido.Desconto + descontofinal;
                    pedido.Total = pedido.Total - descontofinal;
                }
                else
                {
                    var descontoFinal = (pedido.Desconto + retornoPinCode.Desconto);
                    pedido.Desconto = descontoFinal;
                    pedido.Total = pedido.Total - descontoFinal;
                }
            }

            UpdateDescontoPedido(pedidoOld, pedido);

            pedido.PinCode = retornoPinCode.PinCode;

            iPedido.UpdatePinCode(pedido);
        }
        public static void UpdatePinCodeImpresso(entities.Pedido pedido, string pincode)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.UpdatePinCodeImpressa(pedido, pincode);
        }

        public static void UpdateTerminal(string numero)
        {
            var iPedido = Interface.CreatePedido();
            iPedido.AlteraTerminal(numero);
        }

        public static object GetRegraDesconto(string tipovarejo)
        {
            entities.Config config = Config.Get();

            // Returns an anonymous object whose fields depend on TipoDescontoOperacao and are read
            // by name in AddItemPedido, so renaming a field changes what is applied there. Mode
            // 'N' carries only the permission flag, and an unknown mode gives null.
            bool aliberardesconto = config.OperacaoVenda.PermiteAlterarDesconto;
            IPedido iPedido = Interface.CreatePedido();
            switch (config.TipoDescontoOperacao)
            {
                case TipoDesconto.Cliente:
                    // Client mode uses the discount of the store operation for this retail type;
                    // when no such operation exists, it falls through to operation mode via goto.
                    var operacaolojacliente = iPedido.GetLojaOperacaoCliente(tipovarejo);

                    if (operacaolojacliente != null)
                    {
                        return new
                        {
                            aliberardesconto,
                            tipo = "C",
                            descontosugestar = operacaolojacliente.DescontoVenda
                        };
                    }
                    goto case TipoDesconto.Operacao;
                case TipoDesconto.Operacao:
                    var descontomaximo = config.DescontoMaximo;
                    var descontomaximo2 = config.OperacaoVenda.LimiteDesconto;
                    var descontomaximogerente = config.OperacaoVenda.LimiteDescontoGerente;
                    var descontosugestar = config.OperacaoVenda.Desconto;
                    var descontoitem = config.OperacaoVenda.LimiteDescontoItem;
                    var descontoitemgerente = config.OperacaoVenda.LimiteDescontoItemGerente;

                    return new
                    {
                        aliberardesconto,
                        tipo = "O",
                        descontosugestar,
                        descontomaximo,
                        descontomaximo2,
                        descontomaximogerente,
                        descontoitem,
                        descontoitemgerente
                    };
                case TipoDesconto.ComparacaoMaior:
                    var operacaoCliente = iPedido.GetLojaOperacaoCliente(tipovarejo);
                    var operacao = OperacaoVenda.Get(config.OperacaoVenda.Codigo);
                    var descontoMaximo = config.DescontoMaximo;
                    var descontosugestarOperacao = operacao.Desconto;
                    var descontomaximogerenteOperacaoCliente = config.OperacaoVenda.LimiteDescontoGerente;
                    var descontomaximoOperacaoCliente = config.OperacaoVenda.LimiteDesconto;

                    double descontoOperacao;
                    if (operacaoCliente != null)
                        descontoOperacao = operacaoCliente.DescontoVenda;
                    else
                        descontoOperacao = 0;


                    // Comparison mode suggests the larger of the client operation discount (0 when
                    // none) and the configured operation's discount, so 5 and 8 suggest 8.
                    double descontosugestarComparacao = Math.Max(descontoOperacao, descontosugestarOperacao);
                    var descontomaximoOperacao = config.DescontoMaximo;
                    var descontomaximoOperacao2 = config.OperacaoVenda.LimiteDesconto;
                    var descontomaximogerenteOperacao = config.OperacaoVenda.LimiteDescontoGerente;
                    var descontomaxgerente =
                        descontomaximogerenteOperacao == 0 ? descontomaximogerenteOperacaoCliente : descontomaximogerenteOperacao;
                    var descontomax = descontomaximoOperacao == 0 ? descontomaximoOperacaoCliente : descontomaximoOperacao;
                    return new
                    {
                        aliberardesconto,
                        tipo = "M",
                        descontosugestar = descontosugestarComparacao,
                        descontomaximo = descontomaximoOperacao,
                        descontomaximo2 = descontomaximoOperacao2,
                        descontomaximogerente = descontomaxgerente
                    };
                case TipoDesconto.NaoSugerirValor:
                    return new { aliberardesconto, tipo = "N" };
                default:
                    return null;
            }
        }

        public static string TransformaPedidoEmPreVenda(int id)
        {
            IPedido iPedido = Interface.CreatePedido();
            return iPedido.TransformaPedidoEmPreVenda(id);

        }

        private static string CheckParamentroTerminal(string codigoTerminal)
        {
            _manager = Interface.CreateManager(HttpContext.Current);
            var configPDV = Config.Get();

            // Non-managers are held to the session terminal when TerminalVenda is set, and
            // managers when GerenteVendaTerminal is set; otherwise the caller's terminal filter is
            // kept, null included.
            if (!_manager.IsGerente)
                codigoTerminal = configPDV.TerminalVenda ? _manager.Config.Terminal : codigoTerminal;
            else
                codigoTerminal = configPDV.GerenteVendaTerminal ? _manager.Config.Terminal : codigoTerminal;

            return codigoTerminal;
        }

        private static string CheckParamentroReferenciaNota(string referencia)
        {
            _manager = Interface.CreateManager(HttpContext.Current);
            var configPDV = Config.Get();

            // With BuscarNotaLocal on, the invoice reference obtained from another filial is
            // discarded.
            return configPDV.BuscarNotaLocal ? "" : referencia;
        }

        private static DateTime? CheckParamentroVendasDiaInicio(DateTime? date)
        {
            IManager manager = Interface.CreateManager(HttpContext.Current);
            var configPDV = Config.Get();

            // With VisualizaVendasDia on, the start becomes today's date here and the end becomes
            // null in the next method, so listings cover today onwards.
            return configPDV.VisualizaVendasDia ? DateTime.Now.Date : date;
        }
        private static DateTime? CheckParamentroVendasDiaFim(DateTime? date)
        {
            var configPDV = Config.Get();

            return configPDV.VisualizaVendasDia ? (DateTime?)null :  date;
        }

        public static void ChangeVendorsPedido(entities.Pedido pedido, entities.Vendedor vendedor)
        {
            IPedido iPedido = Interface.CreatePedido();
            iPedido.ChangeVendorsPedido(pedido, vendedor);
        }

        public static void ChangeVendors(entities.Pedido pedido)
        {
            IPedido iPedido = Interface.CreatePedido();
            // Item vendor links are removed before each item's vendor is written again, both to
            // the order and to the item.
            iPedido.RemoveVendorItem(pedido);
            foreach (var item in pedido.Itens)
            {
                iPedido.ChangeVendor(pedido, item.Vendedor);
                iPedido.ChangeVendorItem(pedido, item, item.Vendedor);
            }
        }

        public static void ReOpenOrder (entities.Pedido pedido)
        {
            IManager iManager = Interface.CreateManager();

            // The manager config is recreated before reopening. Afterwards ParcTot holds what was
            // paid and the current parcel holds the remainder: a total of 150 with 100 paid leaves
            // 50.
            iManager.RecreateConfig();

            iManager.Pedido.ReOpenOrder(pedido.Numero, false);

            iManager.Payment.SetParcels(pedido.CondicaoPagamento.Codigo);
            iManager.Payment.ParcTot = (double)pedido.Pago;
            iManager.Payment.CurrentParcel.Value = (double)pedido.Total - (double)pedido.Pago;
        }

        public static entities.Pedido CheckOutPedidos(entities.Pedido pedido)
        {
            var configconversao = 100 - pedido.percentualConversao;
            foreach (var item in pedido.Itens)
            {
                pedido.SubtotalOficial = item.PrecoLiquido * pedido.percentualConversao / 100;
            }
            pedido.SubtotalOficial = Math.Round(pedido.SubtotalOficial);
            foreach (var item in pedido.Itens)
            {
                pedido.SubtotalAbatido = item.PrecoLiquido * configconversao / 100;
            }
            pedido.SubtotalAbatido = Math.Round(pedido.SubtotalAbatido);

            // If the rounded official and deducted subtotals do not add up to Subtotal, the
            // difference is taken off SubtotalOficial so that the two always sum to Subtotal; 61
            // and 40 against 100 become 60 and 40.
            decimal total = 0;
            decimal valordeflexao = pedido.SubtotalOficial + pedido.SubtotalAbatido;
            if (valordeflexao != pedido.Subtotal)
            {
                total = valordeflexao - pedido.Subtotal;
                pedido.SubtotalOficial = pedido.SubtotalOficial - total;
            }
            pedido.TotalOficial = pedido.SubtotalOficial;
            pedido.TotalAbatido = pedido.SubtotalAbatido;
            return pedido;
        }
    }

}
