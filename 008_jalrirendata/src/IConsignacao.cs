/*
 * Declares operations on Consignacao records and their items. These cover searching, item changes,
 * saving, closing, conversion, issuing outgoing and return invoices, and printing receipts. Save
 * and close return a Consignacao, so callers should continue with the returned object. Printing is
 * tracked separately: GetImpressaoPendente lists pending ImpressaoConsignacao entries, and
 * UpdateImpresso takes a Guid.
 */
using System;
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IConsignacao
    {
        /// <summary>
        /// status is a plain int, not nullable, so every search must name a status. The dates and
        /// totals are nullable bounds.
        /// </summary>
        List<Consignacao> GetConsignacao(string chaves, string codigo, string cliente, DateTime? emissaoDe, DateTime? emissaoAte, decimal? valorTotalDe, decimal? valorTotalAte, int status);
        /// <summary>
        /// Takes the whole Consignacao plus one product code and returns a list of items.
        /// TrocarTabelaPreco below has the same shape.
        /// </summary>
        List<ConsignacaoItem> AddItem(Consignacao itens, string codigoProduto);
        List<ConsignacaoItem> TrocarTabelaPreco(Consignacao consignacao, string codigoProduto);
        List<TipoConsignacao> GetAllTiposConsignacao();
        Consignacao SaveConsignacao(Consignacao consignacao);
        Consignacao Get(string codigo);
        string SaveEvent(string codigo, string textoEvento);
        Consignacao EncerrarConsignacao(Consignacao consignacao);
        string ConverterConsignacao(Consignacao consignacao, List<ConsignacaoItem> listaprevenda);

        /// <summary>
        /// GerarNotaFiscalRetorno has the same shape, with its last parameter named frete instead
        /// of tipofrete. Both take an int volume count and a nullable peso, and both return a
        /// string.
        /// </summary>
        string GerarNotaFiscalSaida(Consignacao consignacao, NaturezaOperacao naturezaoperacao,
            SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string tipofrete);
        string GerarNotaFiscalRetorno(Consignacao consignacao, NaturezaOperacao naturezaoperacao,
            SerieNF serie, int volumes, Transportadora transportadora, decimal? peso, string frete);
        void ImprimirComprovanteRemessa(Consignacao consignacao);
        void ImprimirComprovanteRetorno(Consignacao consignacao);
        List<ImpressaoConsignacao> GetImpressaoPendente(string terminais);
        void UpdateImpresso(Guid id);
    }
}
