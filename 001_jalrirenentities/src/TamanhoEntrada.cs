using System;

namespace jalriren.entities
{
	/// <summary>
	/// Entry quantity for one size, paired with its limit; both default to zero.
	/// </summary>
	public class TamanhoEntrada
	{
		public Tamanho Tamanho { get; set; }

		public int Quantidade { get; set; }

		public int Limite { get; set; }

		/// <summary>
		/// The size's position (Tamanho.Posicao) under the name the goods-in screens use; they send it as a
		/// number or as text. Null while no size is set.
		/// </summary>
		public object TamanhoNCodigo { get { return Tamanho?.Posicao; } set { if (value == null) Tamanho = null; else (Tamanho = Tamanho ?? new Tamanho()).Posicao = value.ToInt32(); } }

		public System.DateTime? DataEntregaPlanejada { get; set; }

		public bool Ativo { get; set; }
	}
}
