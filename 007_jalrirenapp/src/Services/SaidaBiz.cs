/*
 * Outgoing stock movements (saídas) for the Saida screens: list, cart, save, cancel/close and the
 * outgoing fiscal note, over jalriren.biz.Saida, biz.Produto, biz.Naturezas, biz.NotaFiscal and
 * the store parameters (biz.Config.GetParametro).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities.support;

namespace jalriren.biz.support
{
    public class SaidaBiz
    {
        public jalriren.entities.Saida Get(string codigo)
        {
            return jalriren.biz.Saida.Get(codigo);
        }

        /// <summary>
        /// One page (page from 1, pageSize lines) of the movements that match the filters, with
        /// the total count of the same filters. filial is the origin branch: the data layer always
        /// takes the configured one.
        /// </summary>
        public ResultadoPaginado<jalriren.entities.Saida> GetAll(string chaves, string codigo, string filial, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, string sortExpression, int page, int pageSize)
        {
            int skip = page > 0 ? (page - 1) * pageSize : 0;

            return new ResultadoPaginado<jalriren.entities.Saida>
            {
                Page = page,
                PageSize = pageSize,
                Total = Count(chaves, codigo, filial, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte),
                Items = jalriren.biz.Saida.GetAll(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte, sortExpression, skip, pageSize),
            };
        }

        public int Count(string chaves, string codigo, string filial, string filialDestino, string terceiro, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte)
        {
            return jalriren.biz.Saida.Count(chaves, codigo, filialDestino, terceiro, emissaoDe, emissaoAte, valorTotalDe, valorTotalAte);
        }

        public jalriren.entities.Saida PrepareNew()
        {
            return jalriren.biz.Saida.PrepareNew();
        }

        public jalriren.entities.Saida PrepareNewItem(jalriren.entities.Saida saida, string codigoProduto, string codigoBarra)
        {
            return jalriren.biz.Saida.PrepareNewItem(saida, codigoProduto, codigoBarra);
        }

        /// <summary>Takes out of the cart the lines of the same product, colour and grade as item.</summary>
        public List<jalriren.entities.ItemSaida> RemoveItemSaida(List<jalriren.entities.ItemSaida> itens, jalriren.entities.ItemSaida item)
        {
            if (itens == null)
                return new List<jalriren.entities.ItemSaida>();

            itens.RemoveAll(a => a.Produto?.Codigo == item.Produto?.Codigo
                                 && a.CorProduto?.Codigo == item.CorProduto?.Codigo
                                 && a.Grade == item.Grade);
            return itens;
        }

        public jalriren.entities.Saida Calculate(jalriren.entities.Saida saida)
        {
            return jalriren.biz.Saida.Calculate(saida);
        }

        public List<jalriren.entities.ItemSaida> RecalculaPrecos(string codigo, List<jalriren.entities.ItemSaida> lista)
        {
            return jalriren.biz.Saida.RecalculaPrecos(codigo, lista);
        }

        public jalriren.entities.Saida Save(jalriren.entities.Saida item)
        {
            return jalriren.biz.Saida.Save(item);
        }

        public jalriren.entities.Saida SaveNewSugestao(jalriren.app.Models.SaidaBe saida)
        {
            return jalriren.biz.Saida.SaveNewSugestao(saida, saida.itensSugestaoTransferencia);
        }

        public jalriren.entities.Saida SetCancelada(string codigo)
        {
            return jalriren.biz.Saida.SetCancelada(codigo);
        }

        public jalriren.entities.Saida SetEncerrada(string codigo)
        {
            return jalriren.biz.Saida.SetEncerrada(codigo);
        }

        /// <summary>
        /// Manual processing of the card pre-authorisations (acquirer Stone) linked to the movement
        /// by its tokens. With no linked token there is nothing to process. The acquirer's service
        /// is not part of this system, so a linked pre-authorisation is refused.
        /// </summary>
        public void ProcessacaoManualPreAut(jalriren.app.Models.SaidaBe item, bool devolucao = false)
        {
            string token = devolucao ? item.LINKED_TOKEN_DEV : item.LINKED_TOKEN_STONE;

            if (string.IsNullOrWhiteSpace(token) || token == "null")
                return;

            throw new BusinessException("Não foi possível processar a pré-autorização: o serviço da adquirente não está disponível.");
        }

        /// <summary>
        /// Marks the fiscal note of a movement for sending and sends it to SEFAZ
        /// (biz.NotaFiscal.EnviarNfeSefaz).
        /// </summary>
        public void AtualizaTagEnvioSefaz(string nfnumero, string serie, string filial)
        {
            jalriren.biz.NotaFiscal.EnviarNfeSefaz(nfnumero, serie, filial);
        }

        /// <summary>
        /// Generates the outgoing fiscal note of the movement (romaneio); transportadora is the
        /// carrier's code.
        /// </summary>
        public jalriren.entities.Saida GerarNotaSaida(string filial, string romaneio, string serie, string natureza, DateTime data, string volume, string informacaoAdicional, string transportadora, decimal? peso, string tipoFrete, decimal? frete, string indicaParcelamento)
        {
            return jalriren.biz.Saida.GerarNotaSaida(filial, romaneio, serie, natureza, data, volume, informacaoAdicional,
                new jalriren.entities.Transportadora { Codigo = transportadora }, peso, tipoFrete, frete ?? decimal.Zero);
        }

        /// <summary>
        /// Entry of the installments (parcelas) of the note of the movement context.Values["Codigo"]
        /// when the note was generated without them. No data layer in this system records note
        /// installments, so it is refused.
        /// </summary>
        public void EntradaParcelasNota(ContextItem context)
        {
            throw new BusinessException(string.Format("A entrada das parcelas da nota do romaneio '{0}' não está disponível.", context.Values["Codigo"]));
        }
    }

    /// <summary>One page of a paged query with the total of the query.</summary>
    public class ResultadoPaginado<T>
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public int Total { get; set; }
        public List<T> Items { get; set; }
    }

    public class ProdutoBiz
    {
        /// <summary>The products with this code (CMD = código da mercadoria).</summary>
        public List<jalriren.entities.Produto> GetByCMD(string codigo)
        {
            var produto = jalriren.biz.Produto.Get(codigo);
            return produto == null ? new List<jalriren.entities.Produto>() : new List<jalriren.entities.Produto> { produto };
        }

        /// <summary>The product of a barcode; null when the barcode is unknown.</summary>
        public jalriren.entities.Produto GetByCodigoBarra(string codigoBarra)
        {
            var barra = jalriren.biz.Produto.GetCodigoBarra(codigoBarra);
            return barra?.Produto == null ? null : jalriren.biz.Produto.Get(barra.Produto.Codigo);
        }
    }

    public class NaturezaBiz
    {
        public List<jalriren.entities.NaturezaOperacao> GetNaturezasSaidas()
        {
            return jalriren.biz.Naturezas.GetNaturezasSaidas();
        }

        public List<jalriren.entities.NaturezaOperacao> GetNaturezaByRomaneioSaida(string romaneioSaida)
        {
            return jalriren.biz.Naturezas.GetNaturezasByRomaneioSaida(romaneioSaida);
        }
    }

    /// <summary>Store options: the store parameters (biz.Config.GetParametro) by name.</summary>
    public class OpcoesBiz
    {
        public Opcao Get(string nome)
        {
            var parametro = jalriren.biz.Config.GetParametro(nome);
            return parametro == null ? null : new Opcao { nome = nome, valor = parametro.ValorAtual };
        }
    }

    public class Opcao
    {
        public string nome { get; set; }
        public string valor { get; set; }
    }
}

namespace jalriren.biz.Library
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public static class Validadores
    {
        /// <summary>
        /// Checks the card pre-authorisations (acquirer Stone) of the receipts. The acquirer's
        /// service is not part of this system, so a receipt that carries a pre-authorisation is
        /// refused with the given error code.
        /// </summary>
        public static void ValidarTransacoesPreAutorizacao(List<jalriren.app.Models.RecebimentoBe> recebimentos, string codigoErro)
        {
            if (recebimentos != null && recebimentos.Any(a => a.idPreAutorizacao != null))
                throw new BusinessException(string.Format("{0}: a pré-autorização não pôde ser validada junto à adquirente.", codigoErro));
        }
    }
}
