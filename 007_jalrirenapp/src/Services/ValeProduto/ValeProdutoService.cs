/*
 * Product / gift vouchers of the current account through the voucher API (endpoint in the DB
 * config, Config.ValeProduto), over the existing calls of biz.ValeProduto: token, one card with
 * its store, and the card search with the stores and the number of cards found.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace jalriren.services.core.ValeProduto
{
    public class ValeProdutoService
    {
        private readonly Conta conta;

        public ValeProdutoService(Conta conta)
        {
            this.conta = conta;
        }

        public string GetToken()
        {
            return jalriren.biz.ValeProduto.GetToken();
        }

        public Tuple<jalriren.entities.ValeProduto, jalriren.entities.Filial> ConsultarCartao(string codigoCartao)
        {
            var cartao = jalriren.biz.ValeProduto.ConsultarCartao(null, codigoCartao);
            var filial = string.IsNullOrWhiteSpace(cartao?.CodigoFilial) ? null : jalriren.biz.Filial.Get(cartao.CodigoFilial);
            return Tuple.Create(cartao, filial);
        }

        public Tuple<List<jalriren.entities.ValeProduto>, List<jalriren.entities.Filial>, int> ConsultarCartoes(DateTimePeriod datas, string codigoCartao, string chaveCartao, string numeroCliente, string nomeCliente, string codigoFilial, bool? aberto)
        {
            var cartoes = jalriren.biz.ValeProduto.ConsultarCartoes(datas?.De, datas?.Ate, codigoCartao, chaveCartao, numeroCliente, nomeCliente, codigoFilial, aberto)
                ?? new List<jalriren.entities.ValeProduto>();
            var filiais = jalriren.biz.Filial.GetAll();
            return Tuple.Create(cartoes, filiais, cartoes.Count);
        }
    }
}
