/*
 * Pure data holder with auto-implemented properties and no logic: a Codigo, two Filial references,
 * links to a TabelaPreco, TipoMovimentacao and Terceiro, an Emissao date, NotaFiscal and Saida
 * references, stored totals and a list of ItemTransito entries.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class Transito
    {
        public String Codigo
        {
            get;
            set;
        }

        public virtual Filial Filial
        {
            get;
            set;
        }

        public virtual TabelaPreco TabelaPreco
        {
            get;
            set;
        }

        public virtual Filial FilialOrigem
        {
            get;
            set;
        }

        public virtual TipoMovimentacao TipoMovimentacao
        {
            get;
            set;
        }

        public virtual Terceiro Terceiro
        {
            get;
            set;
        }

        public DateTime Emissao
        {
            get;
            set;
        }

        /// <summary>
        /// Transferencia and Saida are not virtual, unlike the other reference properties here.
        /// </summary>
        public NotaFiscal Transferencia
        {
            get;
            set;
        }

        public Saida Saida
        {
            get;
            set;
        }

        public String Responsavel
        {
            get;
            set;
        }

        public String Notas
        {
            get;
            set;
        }

        /// <summary>
        /// Quantidade and Valor are stored, not computed from Itens, so nothing here keeps them in
        /// step with the list.
        /// </summary>
        public Int32 Quantidade
        {
            get;
            set;
        }

        public Decimal Valor
        {
            get;
            set;
        }

        public Decimal FatorPreco
        {
            get;
            set;
        }

        public Boolean IndicaLancamentoLoja
        {
            get;
            set;
        }

        /// <summary>
        /// Null on a new instance, since nothing initializes it; a list must be assigned before
        /// items are added.
        /// </summary>
        public virtual List<ItemTransito> Itens
        {
            get;
            set;
        }
    }
}
