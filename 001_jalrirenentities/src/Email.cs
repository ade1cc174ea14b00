/*
 * Carries three strings, Destinatario, Assunto and Conteudo, read and written through NoInlining
 * accessors. EnviarEmail has an empty body and reads none of them, so its effect does not depend
 * on what is set.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace jalriren.entities
{
	public class Email
	{
		public string Destinatario
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Assunto
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		public string Conteudo
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnviarEmail()
		{
		}
	}
}
