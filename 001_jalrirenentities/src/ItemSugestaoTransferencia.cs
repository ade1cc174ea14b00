/*
 * Holds one line of a SugestaoTransferencia, linking two Filial records, a Produto, a CorProduto
 * and a Saida, with a quantity and a list of TamanhoSugestaoTransferencia entries.
 */
using System.Collections.Generic;

namespace jalriren.entities
{
	public class ItemSugestaoTransferencia
	{
		public virtual SugestaoTransferencia SugestaoTransferencia
		{
			get;
			set;
		}

		public virtual Filial Filial
		{
			get;
			set;
		}

		public virtual Filial FilialDestino
		{
			get;
			set;
		}

		public virtual Produto Produto
		{
			get;
			set;
		}

		public virtual CorProduto CorProduto
		{
			get;
			set;
		}

		public virtual Saida Saida
		{
			get;
			set;
		}

		public bool IndicaLancamentoLoja
		{
			get;
			set;
		}

		public int Quantidade
		{
			get;
			set;
		}

		/// <summary>
		/// This list is null until it is assigned, because no list is created here.
		/// </summary>
		public virtual List<TamanhoSugestaoTransferencia> Tamanhos
		{
			get;
			set;
		}
	}
}
