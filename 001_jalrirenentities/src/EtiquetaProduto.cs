/*
 * Plain data holder for one product label, made of settable properties for codes, name, prices,
 * discounts, promotion dates and a barcode list, plus a Clone that copies the instance.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
	public class EtiquetaProduto : ICloneable
	{
		/// <summary>
		/// MemberwiseClone makes a shallow copy: value fields and strings are copied, but
		/// TabelaPreco and CodigobarraList stay the same objects, so changing the list through a
		/// clone also changes the original's list.
		/// </summary>
		public object Clone()
		{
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

		public string CodigoBarraReferencia { get; set; }
		public TabelaPreco TabelaPreco { get; set; }
		public bool Estoque { get; set; }
		public string Descricao { get; set; }
		/// <summary>
		/// Nullable, unlike PrecoPromocionalDe and PrecoPromocionalPor, so null can mean no
		/// promotion price is set.
		/// </summary>
		public decimal? PromocaoPreco { get; set; }
		public DateTime? Periodoiniciotroca { get; set; }
		public DateTime? Periodofimtroca { get; set; }
		public string Print_Description { get; set; }
		public List<CodigoBarra> CodigobarraList { get; set; }
		public int ContadorEtiqueta { get; set; }
		public decimal PrecoReferencia { get; set; }
		public int Sequencia { get; set; }
		public decimal PrecoPromocionalDe { get; set; }
		public decimal PrecoPromocionalPor { get; set; }
	}
}
