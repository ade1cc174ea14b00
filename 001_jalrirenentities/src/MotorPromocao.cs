/*
 * Plain data holder for a promotion: identifiers, titles, validity dates, integer type codes and
 * four child collections of consumers, rules, payment forms and stores, with no logic of its own.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
	public class MotorPromocao
	{
		/// <summary>
		/// The four collections are virtual and never initialised here, so they stay null until a
		/// caller or a subclass sets them.
		/// </summary>
		public virtual ICollection<MotorPromocaoConsumidor> MotorPromocaoConsumidor { get; set; }

		public virtual ICollection<MotorPromocaoRegras> MotorPromocaoRegras { get; set; }

		public virtual ICollection<MotorPromocaoFormaPgto> MotorPromocaoFormaPgto { get; set; }

		public virtual ICollection<MotorPromocaoLojas> MotorPromocaoLojas { get; set; }

		public bool Ativo { get; set; }

		public string EndPointApi { get; set; }

		public bool OffLine { get; set; }

		public Guid ID { get; set; }

		public Guid CampanhaID { get; set; }

		public string Codigo { get; set; }

		public string Descricao { get; set; }

		public int FormasPgtoPermitidasTipo { get; set; }

		public int LojasPermitidasTipo { get; set; }

		public string TextoPromocional { get; set; }

		public string Titulo { get; set; }

		public DateTime ValidadeAte { get; set; }

		public DateTime ValidadeDe { get; set; }

		public int Aniversario { get; set; }

		public int BeneficioAniversario { get; set; }

		public int TipoDescontoAniversario { get; set; }
	}
}
