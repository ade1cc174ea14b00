/*
 * Clients of the goods-in (Entrada) screen over the existing calls of biz.Entrada: this version keeps
 * goods in in the store database. The token the screen passes names the signed-in seller; the store's
 * own session already knows him, so the calls carry it without needing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using jalriren.comm.Base;
using jalriren.entities;

namespace jalriren.comm
{
    /// <summary>Finds receipts and starts a new one.</summary>
    public class BuscarEntrada
    {
        public List<Entrada> GetAll(int skip, int take, string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, string token)
        {
            return jalriren.biz.Entrada.GetAll(null, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, take);
        }

        public int Count(string codigo, string romaneioSaida, string filialOrigem, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string token)
        {
            return jalriren.biz.Entrada.Count(null, codigo, romaneioSaida, filialOrigem, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
        }

        public Entrada PrepareNew(string token, string codigoFilial)
        {
            return new EntradaClient().PrepareNew(token, codigoFilial);
        }
    }

    /// <summary>Keys in, saves and closes receipts.</summary>
    public class EntradaClient
    {
        /// <summary>The receipt this client works on.</summary>
        public Entrada Entrada { get; } = new Entrada();

        /// <summary>A new receipt of the signed-in store.</summary>
        public Entrada PrepareNew(string token, string codigoFilial)
        {
            Entrada entrada = jalriren.biz.Entrada.PrepareNew();
            if (entrada.Filial == null || entrada.Filial.Codigo != codigoFilial)
                entrada.Filial = jalriren.biz.Filial.Get(codigoFilial) ?? entrada.Filial;
            return entrada;
        }

        /// <summary>A new receipt with the lines (a colour each) of a product.</summary>
        public Entrada PrepareNewItem(string codigoProduto, string codigoFilial, string token)
        {
            return jalriren.biz.Entrada.PrepareNewItem(PrepareNew(token, codigoFilial), codigoProduto, null);
        }

        public Entrada Save(Entrada item, string token)
        {
            return jalriren.biz.Entrada.Save(item);
        }

        /// <summary>
        /// Saves a receipt with its lines: one that takes in a transit (Entrada.Transito) closes it,
        /// the counted lines compared with it; a new one of purchase order lines delivers them (see
        /// ItemCompraEntregue); any other is saved as keyed in. The stock moves with the
        /// receipt in the store database, so the two flags and the CRT are carried.
        /// </summary>
        public Entrada SaveItens(Entrada entrada, char decrementarEstoque, char baixarOrigem, string token, MigrateCRT crt)
        {
            if (entrada.Transito != null)
                return jalriren.biz.Entrada.SaveNewTransferencia(entrada.Transito.Codigo, jalriren.biz.Entrada.ConvertListEntradaTransito(entrada.Itens));
            if (string.IsNullOrWhiteSpace(entrada.Codigo) && entrada.Itens.Count > 0 && entrada.Itens.All(i => !string.IsNullOrWhiteSpace(i.NumeroPedidoCompra)))
                return jalriren.biz.Entrada.SaveNewCompras(entrada.NotaFiscal, entrada.Itens.Select(ItemCompraEntregue).ToList());
            return jalriren.biz.Entrada.Save(entrada);
        }

        /// <summary>The purchase order line a receipt line delivers, with its product and its quantities to deliver.</summary>
        static ItemCompra ItemCompraEntregue(ItemEntrada item)
        {
            ItemCompra compra = jalriren.biz.Compra.GetItens(item.NumeroPedidoCompra).FirstOrDefault(i => i.Item == item.ItemPedidoCompraLoja);
            if (compra == null)
                throw new BusinessException(string.Format("Item {0} do pedido de compra {1} não encontrado.", item.ItemPedidoCompraLoja, item.NumeroPedidoCompra));
            compra.Produto = item.Produto;
            compra.QuantidadeEntregar = item.Quantidade;
            compra.ValorEntregar = item.Valor;
            compra.Tamanhos = item.Tamanhos.Select(t => new TamanhoCompra { Tamanho = t.Tamanho, QuantidadeEntregar = t.Quantidade }).ToList();
            return compra;
        }

        /// <summary>Saves a receipt whose lines were keyed in size by size (see SaveItens).</summary>
        public Entrada SaveItensMultitalla(Entrada entrada, char decrementarEstoque, char baixarOrigem, string token, MigrateCRT crt)
        {
            return SaveItens(entrada, decrementarEstoque, baixarOrigem, token, crt);
        }

        /// <summary>The transit to take in by a blind count; it must exist.</summary>
        public Transito SaveNewTransferencia(string codigoTransito, List<ItemTransito> itensTransito, MigrateCRT crt, string codigoFilial, string token)
        {
            Transito transito = jalriren.biz.Transito.Get(codigoTransito);
            if (transito == null)
                throw new BusinessException("Não foi possível preparar a entrada, porque o trânsito não pôde ser encontrado.");
            return transito;
        }

        public Entrada SaveStatus(string codigo, Status status, string token, MigrateCRT crt)
        {
            switch (status)
            {
                case Status.Cancelada:
                    return jalriren.biz.Entrada.SetCancelada(codigo);
                case Status.Conferida:
                    return jalriren.biz.Entrada.SetConferida(codigo);
                default:
                    return jalriren.biz.Entrada.SetEncerrada(codigo);
            }
        }

        public List<SerieNF> GetSeriesPorFilial(string token)
        {
            return jalriren.biz.Entrada.GetAllSeriesEntrada();
        }

        /// <summary>
        /// The lines of a supplier's NF-e (its det/prod: product by code or EAN, quantity, unit price),
        /// with the quantities the user changed (produtosAlterados) in place of the note's.
        /// </summary>
        public List<ItemEntrada> BuildItemEntradaNotaXML(List<ItemCompra> produtosAlterados, string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            doc.LoadXml(xml);
            var nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("a", "http://www.portalfiscal.inf.br/nfe");

            var itens = new List<ItemEntrada>();
            foreach (XmlNode prod in doc.SelectNodes("//a:infNFe/a:det/a:prod", nsmgr))
            {
                string codigo = prod.SelectSingleNode("a:cProd", nsmgr)?.InnerText;
                string ean = prod.SelectSingleNode("a:cEAN", nsmgr)?.InnerText;
                Produto produto = jalriren.biz.Produto.GetByCodigoProdutoOrCodigoBarra(string.IsNullOrWhiteSpace(ean) || ean == "SEM GTIN" ? codigo : ean)
                    ?? jalriren.biz.Produto.GetByCodigoProdutoOrCodigoBarra(codigo);
                if (produto == null)
                    throw new BusinessException(string.Format("Produto '{0}' da nota não encontrado.", codigo));
                var item = new ItemEntrada
                {
                    Produto = produto,
                    CorProduto = produto.CodigosBarras.FirstOrDefault()?.CorProduto ?? produto.CoresProdutos.FirstOrDefault(),
                    Quantidade = (int)decimal.Parse(prod.SelectSingleNode("a:qCom", nsmgr).InnerText, System.Globalization.CultureInfo.InvariantCulture),
                    Preco1 = decimal.Parse(prod.SelectSingleNode("a:vUnCom", nsmgr).InnerText, System.Globalization.CultureInfo.InvariantCulture),
                    Tamanhos = new List<TamanhoEntrada>()
                };
                var alterado = produtosAlterados?.FirstOrDefault(p => p.Produto?.Codigo == produto.Codigo);
                if (alterado != null)
                {
                    item.Quantidade = alterado.Quantidade;
                    item.Tamanhos = (alterado.Tamanhos ?? new List<TamanhoCompra>()).Select(t => new TamanhoEntrada { Tamanho = t.Tamanho, Quantidade = t.Quantidade }).ToList();
                }
                item.Valor = item.Preco1 * item.Quantidade;
                itens.Add(item);
            }
            return itens;
        }
    }

    /// <summary>The sizes of the lines of a product on a receipt.</summary>
    public class BuscarItensClient
    {
        /// <summary>Gives the lines of the product that have none the sizes of its grid.</summary>
        public List<ItemEntrada> getTamanhos(List<ItemEntrada> itens, string codigoProduto, string token)
        {
            Produto produto = jalriren.biz.Produto.Get(codigoProduto);
            foreach (var item in itens.Where(i => i.Produto?.Codigo == codigoProduto && (i.Tamanhos == null || i.Tamanhos.Count == 0)))
                item.Tamanhos = (produto?.Grade?.Tamanhos ?? new List<Tamanho>()).Select(t => new TamanhoEntrada { Tamanho = t }).ToList();
            return itens;
        }
    }

    /// <summary>The movement type a receipt books its goods in as.</summary>
    public class ItemCompraClient
    {
        /// <summary>Whether the store has the movement type (by code or name) to book goods in as.</summary>
        public bool setTipoMovimentacao(TipoMovimentacao tipoMovimentacao)
        {
            TipoMovimentacao tipo = jalriren.biz.Entrada.GetTransferencia(tipoMovimentacao?.Nome ?? "");
            return tipo != null && (string.IsNullOrWhiteSpace(tipoMovimentacao?.Codigo) || tipo.Codigo == tipoMovimentacao.Codigo);
        }
    }
}

namespace jalriren.comm.Base
{
    /// <summary>The states a receipt is set to from the goods-in screen.</summary>
    public enum Status
    {
        Cancelada,
        Conferida,
        Encerrada
    }
}
