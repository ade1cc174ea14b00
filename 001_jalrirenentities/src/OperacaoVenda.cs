/*
 * Describes a kind of sale operation: a code and name, flags for editing customers, discounts,
 * price tables and prices, discount limits with separate manager values, a default price table,
 * and the payment conditions it allows.
 */
#region Using Directives

using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;

#endregion

namespace jalriren.entities
{
    public class OperacaoVenda
    {
        public Guid ID { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public bool PermiteCadastrarCliente { get; set; }

        public bool PermiteAlterarDesconto { get; set; }

        public bool PermiteAlterarTabelaPreco { get; set; }

        public bool PermiteAlterarPreco { get; set; }

        public bool PermiteAlterarPrecoBruto { get; set; }

        /// <summary>
        /// Discount values here are double, while ItemVenda keeps money and discounts as decimal,
        /// so mixing them needs an explicit conversion.
        /// </summary>
        public double Desconto { get; set; }

        public double LimiteDesconto { get; set; }

        public double LimiteDescontoGerente { get; set; }

        public double LimiteDescontoItem { get; set; }

        public double LimiteDescontoItemGerente { get; set; }

        /// <summary>
        /// UsaTabelaPadrao is separate from TabelaPadrao, and nothing here ties the two together.
        /// </summary>
        public bool UsaTabelaPadrao { get; set; }

        /// <summary>
        /// Tabela de Preço padrão da Operação de Venda 
        /// </summary>
        public virtual TabelaPreco TabelaPadrao { get; set; }

        /// <summary>
        /// CondicoesPagamento has no initializer, so it stays null until set.
        /// </summary>
        public virtual List<CondicaoPagamentoOperacaoVenda> CondicoesPagamento { get; set; }


        public double DescontoFidelidade { get; set; }

    }
}
