/*
 * Holds one Inventario record with no behavior of its own: its Filial and Setor, descriptive and
 * responsible-person text, issue date, quantity, status flags, optional later dates and the
 * ItemInventario lines that belong to it.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
	public class Inventario
	{
		public Guid Id { get; set; }

		public string Codigo { get; set; }

		public virtual Filial Filial { get; set; }

		public string Descricao { get; set; }

		public string Responsavel { get; set; }

		public DateTime Emissao { get; set; }

		public string ArquivoContagem { get; set; }

		public int Quantidade { get; set; }

		/// <summary>
		/// These five flags each start true on a new instance, so anything meant to be false must
		/// be set explicitly.
		/// </summary>
		public bool TodosProdutos { get; set; } = true;

		public bool IndicaNativo { get; set; } = true;

		public bool ValidoFinalizado { get; set; } = true;

		public string Notas { get; set; }

		public bool EstoqueAjustado { get; set; } = true;

		public bool Cancelar { get; set; } = true;

		/// <summary>
		/// Nullable, so null can stand for a date not yet recorded, whereas Emissao defaults to
		/// DateTime.MinValue.
		/// </summary>
		public DateTime? DataAjuste { get; set; }

		public DateTime? DataSaldo { get; set; }

		public DateTime? DataFinalizacao { get; set; }

		public string ResponsavelAjuste { get; set; }

		public Setor Setor { get; set; }

		/// <summary>
		/// Not initialized, so it is null until assigned.
		/// </summary>
		public virtual List<ItemInventario> Itens { get; set; }
	}
}
