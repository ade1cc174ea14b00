using System;

namespace jalriren.entities
{
	/// <summary>
	/// Label data for one printed product label. Clone gives a shallow copy, so a label can be
	/// reused as a template and changed per copy.
	/// </summary>
	public class EtiquetaProduto : ICloneable
	{
		public object Clone()
		{
			// MemberwiseClone copies every field; all of them are strings, numbers, dates or a
			// bool, so copies share no mutable state.
			return MemberwiseClone();
		}

		public string ID { get; set; }

		public string CodigoBarra { get; set; }

		public string CodigoReferenciaFabricante { get; set; }

		public string CodigoReferencia { get; set; }

		public int Dimensao { get; set; }

		public string CodigoProduto { get; set; }

		public DateTime DataEmissao { get; set; }

		public string NomeProduto { get; set; }

		public string Cor { get; set; }

		public string Grade { get; set; }

		public int Quantidade { get; set; }

		public decimal Preco { get; set; }

		public decimal Desconto { get; set; }

		public string Terminal { get; set; }

		public string TipoTecido { get; set; }

		public bool IndicaUsarReferenciaCodigo { get; set; }
	}
}
