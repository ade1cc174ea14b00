/*
 * Holds one queued record as plain auto-properties with no logic; every field is a string except
 * the two dates.
 */
using System;

namespace jalriren.entities
{
	public class FilaNotasCancelamento
	{
		public string Filial
		{
			get;
			set;
		}

		public string NFNumero
		{
			get;
			set;
		}

		public string SerieNF
		{
			get;
			set;
		}

		public string CodSerieSintegra
		{
			get;
			set;
		}

		public string ChaveNFE
		{
			get;
			set;
		}

		public string ProtocoloAutorizacao
		{
			get;
			set;
		}

		public string Justificativa
		{
			get;
			set;
		}

		public string Resultado
		{
			get;
			set;
		}

		/// <summary>
		/// Nullable, so it can stay null, while DataInclusao is a plain DateTime and defaults to
		/// DateTime.MinValue when unset.
		/// </summary>
		public DateTime? DataProcessamento
		{
			get;
			set;
		}

		public DateTime DataInclusao
		{
			get;
			set;
		}

		public string Terminal
		{
			get;
			set;
		}
	}
}
