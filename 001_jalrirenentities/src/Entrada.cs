using System;

using System.Collections.Generic;

namespace jalriren.entities {
	public class Entrada
	{
		public string Codigo { get; set; }

		public virtual Filial Filial { get; set; }

		public virtual TabelaPreco TabelaPreco { get; set; }

		public virtual Filial FilialOrigem { get; set; }

		public virtual TipoMovimentacao TipoMovimentacao { get; set; }

		public virtual Terceiro Terceiro { get; set; }

		public DateTime Emissao { get; set; }

		/// <summary>
		/// Nullable, unlike Emissao; null means no movement date has been recorded.
		/// </summary>
		public DateTime? DataMovimentacao { get; set; }

		public string errorInfo { get; set; }

		public bool IndicaConferida { get; set; }

		public int QuantidadeNaoConferida { get; set; }

		public decimal ValorNaoConferido { get; set; }

		public bool IndicaEncerrada { get; set; }

		public bool IndicaCancelada { get; set; }

		public virtual NotaFiscal NotaFiscal { get; set; }

		public virtual Saida Saida { get; set; }

		public string Responsavel { get; set; }

		public string Notas { get; set; }

		public bool SemProdutos { get; set; }

		public int Quantidade { get; set; }

		public decimal Valor { get; set; }

		public decimal FatorPreco { get; set; }

		public int Por { get; set; }

		public int PedidoStatusLoja { get; set; }

		/// <summary>
		/// Stays null until assigned, since the constructor sets no default date.
		/// </summary>
		public DateTime? DataBaixaPedido { get; set; }

		public StatusMovimentacao Status { get; set; }

		/// <summary>
		/// The constructor leaves this list null, so callers must assign it before adding items or
		/// iterating over them.
		/// </summary>
		public virtual List<ItemEntrada> Itens { get; set; }

		public Entrada()
		{
		}

		/// <summary>The carrier that brought the goods, and how the receipt is entered in the book.</summary>
		public virtual Transportadora Transportadora { get; set; }

		public virtual EnderecoLivro EnderecoLivro { get; set; }

		/// <summary>When the goods arrived (planned delivery of the sizes received).</summary>
		public virtual Evento Evento { get; set; }

		/// <summary>The transit (transfer from another store) this receipt takes in.</summary>
		public virtual Transito Transito { get; set; }
	}
}
