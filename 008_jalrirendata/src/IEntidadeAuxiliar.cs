/*
 * Declares lookups for auxiliary entities used elsewhere, mostly as whole-list reads. The Save
 * methods take full lists, so each call passes the complete set rather than one row.
 * GetAllAdministradora has three overloads: no filter, a bool flag, or rede, parcelas, bandeira
 * and tipopagamento.
 */
using System.Collections.Generic;
using jalriren.entities;

namespace jalriren.data
{
    public interface IEntidadeAuxiliar
    {
        List<Administradora> GetAllAdministradora();
        List<Administradora> GetAllAdministradora(string rede, int parcelas, string nomebandeira, string tipopagamento);
        List<Administradora> GetAllAdministradora(bool indicaDebito);
        List<OperadoraCartao> GetAllOperadoraCartao();
        void SaveOperadoraCartao(List<OperadoraCartao> operadora);
        List<CondicaoPagamento> GetAllCondicaoPagamento();
        List<CondicaoPagamento> GetAllCondicaoPagamentoConfig();
        List<Estado> GetAllEstado();
        List<MotivoCancelamento> GetAllMotivoCancelamento();
        List<TipoCliente> GetAllTipoCliente();
        List<TipoPagamento> GetAllTipoPagamento();
        List<Setor> GetAllSetor();
        void SaveFormaPagamento(List<CondicaoPagamento> tiposPagamento);
        void SaveTipoPagamento(List<TipoPagamento> tiposPagamento);
        /// <summary>
        /// Returns a double, the same numeric type as the discount settings in IConfig, so values
        /// combine with those without a cast.
        /// </summary>
        double GetPaymentOperationDiscount(string codForma, string tipoPgto, string operacao);
        /// <summary>
        /// The method name contains the character ç. C# accepts that in identifiers, so callers
        /// must type the name exactly.
        /// </summary>
        int GetConfiguraçãoTamanho();
        /// <summary>
        /// Trazer as Transportadoras cadastradas na tabela transportadora
        /// </summary>
        /// <returns></returns>
        List<Transportadora> GetAllTransportadora();

        /// <summary>
        /// Each of these three lookups takes a single string key and returns one object.
        /// </summary>
        ItemFiscal GetItemFiscal(string codigo);
        Transportadora GetTransportadora(string codigo);
        ConsumivelSefaz GetConsumivelDados(string produto);
    }
}
