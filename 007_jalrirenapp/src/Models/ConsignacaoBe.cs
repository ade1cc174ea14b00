/*
 * Consignment screens (IConsignacao): the list with its totals, one consignment with its items and
 * its event log (the OBS text the data layer appends to), building and saving it, closing it,
 * converting it to a sale, the shipment/return invoices and the receipts queued for printing.
 * Each operation answers a ConsignacaoResult (IsValid, the consignment as stored, its items, or
 * the error message).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using Consignacao = jalriren.entities.Consignacao;

namespace jalriren.app.Models
{
    /// <summary>Kind of event written to a consignment's log.</summary>
    public enum TipoEvento
    {
        MOVIMENTACAO
    }

    /// <summary>
    /// Each operation fills only some fields. A failure carries just IsValid false and
    /// ErrorMessage. A reload fills Codigo, Consignacao and ConsignacoesItens. AddItem also sets
    /// ActiveItemCodigo, and SaveEvent sets Logs while leaving the items null.
    /// </summary>
    public class ConsignacaoResult
    {
        public bool IsValid { get; set; }
        public string ErrorMessage { get; set; }
        public string Codigo { get; set; }
        public Consignacao Consignacao { get; set; }
        public List<ConsignacaoItem> ConsignacoesItens { get; set; }
        public string ActiveItemCodigo { get; set; }
        public string Logs { get; set; }
    }

    public class ConsignacaoBe
    {
        /// <summary>The consignments the filters select and their totals (count, pieces, value); null when the query fails.</summary>
        public Tuple<List<Consignacao>, object> GetConsignacoes(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte,
            decimal? valorTotalDe, decimal? valorTotalAte, int status)
        {
            // Any exception, whether from the query or from the sums, is swallowed and the method
            // answers null, so callers must test for null; the exception message is not passed on.
            try
            {
                var lista = jalriren.biz.Interface.CreateConsignacao().GetConsignacao(chaves, codigo, cliente, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, status);
                // The totals cover the whole returned list. For example, two consignments of 3 and
                // 5 pieces worth 100 and 50 give quantidade 2, pecas 8 and valor 150. Because the
                // object is anonymous and typed as object in the tuple, its properties can only be
                // read through reflection or serialization.
                var totalizadores = new
                {
                    quantidade = lista.Count,
                    pecas = lista.Sum(c => c.QuantidadeTotal),
                    valor = lista.Sum(c => c.ValorTotal)
                };
                return Tuple.Create(lista, (object)totalizadores);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The consignment, its items and its event log.</summary>
        public Tuple<Consignacao, List<ConsignacaoItem>, string> GetConsignacao(string codigo)
        {
            // There is no try here, so data-layer exceptions reach the caller.
            var consignacao = jalriren.biz.Interface.CreateConsignacao().Get(codigo);
            // When Get answers null, the tuple holds three nulls instead of throwing. Item3 is the
            // event log kept in Observacao, which SaveEvent rereads when the data layer answers no
            // log.
            return Tuple.Create(consignacao, consignacao?.Itens, consignacao?.Observacao);
        }

        public ConsignacaoResult AddItem(Consignacao consignacao, string codigoProduto)
        {
            try
            {
                // The data layer answers the full item list after the addition, not just the new
                // item.
                var itens = jalriren.biz.Interface.CreateConsignacao().AddItem(consignacao, codigoProduto);
                // The list is written back onto the caller's consignment, so that object and the
                // result's Consignacao show the same items.
                consignacao.Itens = itens;
                return new ConsignacaoResult { IsValid = true, Consignacao = consignacao, ConsignacoesItens = itens, ActiveItemCodigo = codigoProduto };
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>The items repriced by the consignment's (new) price table.</summary>
        public List<ConsignacaoItem> TrocarTabelaPreco(Consignacao consignacao, string codigoProduto)
        {
            // Unlike the methods that answer a ConsignacaoResult, this one catches nothing, so
            // failures surface as exceptions.
            return jalriren.biz.Interface.CreateConsignacao().TrocarTabelaPreco(consignacao, codigoProduto);
        }

        public List<TipoConsignacao> GetAllTiposConsignacao()
        {
            return jalriren.biz.Interface.CreateConsignacao().GetAllTiposConsignacao();
        }

        public ConsignacaoResult Save(Consignacao consignacao)
        {
            try
            {
                var salva = jalriren.biz.Interface.CreateConsignacao().SaveConsignacao(consignacao);
                // The stored consignment is reread by the saved code, or by the passed code when
                // the data layer answers null or a null code, so the result reflects what was
                // stored, for example a code assigned on first save.
                return Recarregar(salva?.Codigo ?? consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>Appends the event to the consignment's log and answers the whole log.</summary>
        public ConsignacaoResult SaveEvent(Consignacao consignacao, TipoEvento tipo, string textoEvento)
        {
            try
            {
                // Failing here gives the readable message in ErrorMessage, instead of the
                // NullReferenceException message that reading Codigo on null would produce.
                if (consignacao == null)
                    throw new Exception("Consignação não encontrada");
                var logs = jalriren.biz.Interface.CreateConsignacao().SaveEvent(consignacao.Codigo, textoEvento);
                // When the data layer answers a null or empty log, the log is reread from the
                // stored consignment's Observacao, which costs a second data-layer call.
                if (string.IsNullOrEmpty(logs))
                    logs = GetConsignacao(consignacao.Codigo).Item3;
                // The caller's object is answered as passed, not reread, so its other fields may
                // lag behind the store.
                return new ConsignacaoResult { IsValid = true, Codigo = consignacao.Codigo, Consignacao = consignacao, Logs = logs };
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        public ConsignacaoResult EncerrarConsignacao(Consignacao consignacao)
        {
            try
            {
                jalriren.biz.Interface.CreateConsignacao().EncerrarConsignacao(consignacao);
                // The consignment is reread after closing so the answer carries its stored state
                // and items.
                return Recarregar(consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>Turns the sold items into a pre-sale (order) and closes the consignment.</summary>
        public ConsignacaoResult EncerrarConsignacaoGerarVenda(Consignacao consignacao, List<ConsignacaoItem> listaprevenda)
        {
            try
            {
                // A null list is replaced by an empty one, so the conversion still runs, with no
                // items.
                jalriren.biz.Interface.CreateConsignacao().ConverterConsignacao(consignacao, listaprevenda ?? new List<ConsignacaoItem>());
                return Recarregar(consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>Converts the sold items into a pre-sale, closes the consignment and issues the return invoice.</summary>
        public ConsignacaoResult EncerrarConsignacaoGerarNotaEntrada(Consignacao consignacao, List<ConsignacaoItem> listaprevenda, NaturezaOperacao naturezaoperacao,
            SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete)
        {
            try
            {
                // One data-layer instance serves both steps.
                var dal = jalriren.biz.Interface.CreateConsignacao();
                // The conversion runs first. If the return invoice then throws, this method does
                // not undo the conversion; it only answers a failure.
                dal.ConverterConsignacao(consignacao, listaprevenda ?? new List<ConsignacaoItem>());
                dal.GerarNotaFiscalRetorno(consignacao, naturezaoperacao, serie, volumes, transportadora, peso, frete);
                return Recarregar(consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        public ConsignacaoResult GerarNotaFiscalSaida(Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete)
        {
            try
            {
                jalriren.biz.Interface.CreateConsignacao().GerarNotaFiscalSaida(consignacao, naturezaoperacao, serie, volumes, transportadora, peso, tipofrete);
                // The consignment is reread so the answer reflects what the invoice step stored.
                return Recarregar(consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        public ConsignacaoResult GerarNotaFiscalRetorno(Consignacao consignacao, NaturezaOperacao naturezaoperacao, SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete)
        {
            try
            {
                jalriren.biz.Interface.CreateConsignacao().GerarNotaFiscalRetorno(consignacao, naturezaoperacao, serie, volumes, transportadora, peso, frete);
                // Same as the shipment invoice: issue the invoice, then reread; any exception
                // becomes a failure result with only its message.
                return Recarregar(consignacao.Codigo);
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>Queues the shipment receipt for the printer.</summary>
        public ConsignacaoResult ImprimirComprovanteRemessa(Consignacao consignacao)
        {
            try
            {
                jalriren.biz.Interface.CreateConsignacao().ImprimirComprovanteRemessa(consignacao);
                // Nothing is reread after queueing; the answer is the caller's object as passed.
                return new ConsignacaoResult { IsValid = true, Codigo = consignacao.Codigo, Consignacao = consignacao };
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>Queues the return receipt for the printer.</summary>
        public ConsignacaoResult ImprimirComprovanteRetorno(Consignacao consignacao)
        {
            try
            {
                jalriren.biz.Interface.CreateConsignacao().ImprimirComprovanteRetorno(consignacao);
                // As with the shipment receipt, the answer echoes the caller's object without
                // rereading it.
                return new ConsignacaoResult { IsValid = true, Codigo = consignacao.Codigo, Consignacao = consignacao };
            }
            catch (Exception ex)
            {
                return Falha(ex);
            }
        }

        /// <summary>
        /// The answer is always marked valid, even when Get finds nothing; Consignacao and
        /// ConsignacoesItens are then null.
        /// </summary>
        ConsignacaoResult Recarregar(string codigo)
        {
            var consignacao = jalriren.biz.Interface.CreateConsignacao().Get(codigo);
            return new ConsignacaoResult { IsValid = true, Codigo = codigo, Consignacao = consignacao, ConsignacoesItens = consignacao?.Itens };
        }

        static ConsignacaoResult Falha(Exception ex)
        {
            // Only the message is kept; the exception type and stack trace are dropped.
            return new ConsignacaoResult { IsValid = false, ErrorMessage = ex.Message };
        }
    }
}
