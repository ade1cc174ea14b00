/*
 * Holds seven settable values (two Guids, four strings and a DataEnvio timestamp) with no
 * validation or defaults beyond the type defaults. Every accessor and method carries NoInlining,
 * so the JIT keeps each as its own call rather than folding it into callers. No member reads or
 * changes another, so the properties can be set in any order.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace jalriren.entities
{
	public class ControleLembrarSenha
	{
		public Guid Codigo
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Email
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public Guid Hash
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Efetivado
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Vendedor
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Nome
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public DateTime DataEnvio
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		/// <summary>
		/// Returns null for any url, including null, and reads no property, so callers must check
		/// the result before using it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string CreateEmail(string url)
		{
			return null;
		}

		/// <summary>
		/// Has an empty body, so calling it leaves Nome and every other property as they were.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void FormatName()
		{
		}

		/// <summary>
		/// Ignores strString and returns null whatever is passed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string FormatName(string strString)
		{
			return null;
		}
	}
}
