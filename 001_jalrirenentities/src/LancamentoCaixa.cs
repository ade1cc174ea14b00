/*
 * Pure data holder with auto-implemented properties and no logic: a Guid ID, Codigo, Historico and
 * Periodo strings, an Emissao date, decimal amounts, flags, and references to Filial, Terminal,
 * two Vendedor roles, a TipoLancamentoCaixa and a MotivoCancelamento.
 */
using System;

namespace jalriren.entities
{
    public class LancamentoCaixa
    {
        public Guid ID
        {
            get;
            set;
        }

        public String Codigo
        {
            get;
            set;
        }

        /// <summary>
        /// Filial, Terminal, both Vendedor references and Tipo are virtual so a derived type can
        /// override them; MotivoCancelamento is not.
        /// </summary>
        public virtual Filial Filial
        {
            get;
            set;
        }

        public virtual Terminal Terminal
        {
            get;
            set;
        }

        public DateTime Emissao
        {
            get;
            set;
        }

        public virtual Vendedor CaixaVendedor
        {
            get;
            set;
        }

        public virtual Vendedor Gerente
        {
            get;
            set;
        }

        /// <summary>
        /// Entrada and Saida are independent decimals, both 0 on a new instance; no code here ties
        /// them to each other or to ValorCancelado.
        /// </summary>
        public Decimal Entrada
        {
            get;
            set;
        }

        public Decimal Saida
        {
            get;
            set;
        }

        public String Historico
        {
            get;
            set;
        }

        public Boolean Divergente
        {
            get;
            set;
        }

        public virtual TipoLancamentoCaixa Tipo
        {
            get;
            set;
        }

        public Decimal ValorCancelado
        {
            get;
            set;
        }

        public String Periodo
        {
            get;
            set;
        }

        public MotivoCancelamento MotivoCancelamento
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so CanceladoEm can hold no value at all, unlike Emissao, which reads
        /// DateTime.MinValue if never set.
        /// </summary>
        public DateTime? CanceladoEm
        {
            get;
            set;
        }

        public int QuantidadeClientes
        {
            get;
            set;
        }

        public DateTime? Digitacao
        {
            get;
            set;
        }
    }
}
