/*
 * Store parameters that the product screen reads (biz.Config.GetParametro): pricing consultations at
 * the highest price table (PrecoMaxTablet), switching price tables on an exchange (TrocaTabelaPreco),
 * and the percentage a lot promotion takes off a label's price (PromoPrecoLote).
 */
using System;
using jalriren.entities.extended;

namespace jalriren.services.service
{
    public class ParametroService
    {
        public Parametro Get()
        {
            return new Parametro { PrecoMaxTablet = Valor("PrecoMaxTablet").ToBoolean() };
        }

        internal static string Valor(string parametro)
        {
            return jalriren.biz.Config.GetParametro(parametro).ValorAtual?.Trim();
        }
    }

    public class TrocaProdutoService
    {
        public ParametroTrocaProduto Get()
        {
            return new ParametroTrocaProduto { TrocaTabelaPreco = ParametroService.Valor("TrocaTabelaPreco").ToBoolean() };
        }
    }

    public class ParametroPrecoLoteService
    {
        public decimal AplicarPromoPrecoLote(decimal preco)
        {
            return preco * (1 - ParametroService.Valor("PromoPrecoLote").ToDecimal() / 100);
        }
    }
}
