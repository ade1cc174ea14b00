/*
 * Data holder pairing a Guid ID with Codigo and Nome strings, an IndicaTipoMovimentacao value and
 * an Ativo flag.
 */
using System;

namespace jalriren.entities
{
    public class TipoLancamentoCaixa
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

        public String Nome
        {
            get;
            set;
        }

        public IndicaTipoMovimentacao TipoMovimentacao
        {
            get;
            set;
        }

        /// <summary>
        /// False on a new instance until set.
        /// </summary>
        public Boolean Ativo
        {
            get;
            set;
        }
    }
}
