/*
 * Holds a stock entry note as serializable auto-properties: the links to branch, supplier,
 * invoice, price table and movement type, plus status, dates and users. Quantidade and Valor hold
 * the totals that the business layer's Calculate sums from Itens.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{

	[Serializable]
	public partial class Entrada
	{
		#region Properties

		public System.String Codigo
		{
			get; set;
		}
		public TabelaPreco TabelaPreco
		{
			get; set;
		}
		public NotaFiscal NotaFiscal
		{
			get; set;
		}
		public Saida Saida
		{
			get; set;
		}
		public System.String Filial1
		{
			get; set;
		}
		public Terceiro Terceiro
		{
			get; set;
		}
		public Filial Filial
		{
			get; set;
		}
		public Filial FilialOrigem
		{
			get; set;
		}
		public System.DateTime Emissao
		{
			get; set;
		}
		public System.DateTime? DataMovimentacao
		{
			get; set;
		}
		public StatusMovimentacao Status
		{
			get; set;
		}
		public System.String Notas
		{
			get; set;
		}
		public System.Int32 Quantidade
		{
			get; set;
		}
		public System.Int32 QuantidadeNaoConferida
		{
			get; set;
		}
		public System.DateTime? DataConferido
		{
			get; set;
		}
		public System.DateTime? DataEncerrado
		{
			get; set;
		}
		public System.String UsuarioConferido
		{
			get; set;
		}
		public System.String UsuarioEncerrado
		{
			get; set;
		}
		public System.String Responsavel
		{
			get; set;
		}
		public decimal ValorNaoConferido
		{
			get; set;
		}
		public decimal Valor
		{
			get; set;
		}
		public TipoMovimentacao TipoMovimentacao
		{
			get; set;
		}
		/// <summary>
		/// Filled by a separate query in the business layer's Get; Calculate and Save treat null as
		/// an empty list.
		/// </summary>
		public List<ItemEntrada> Itens
		{
			get; set;
		}
		#endregion
	}
}
