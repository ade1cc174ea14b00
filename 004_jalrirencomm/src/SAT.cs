/*
 * Gives callers one vendor-neutral set of SAT calls. IsNativo reads the configured model
 * identifier through GetModeloSAT and classifies it by its prefix. The send, status, cancel and
 * session-number methods copy the parameter lists of the per-vendor DllImport classes, so a single
 * call site can serve every model. Replies come back as IntPtr, a pointer to a native string, not
 * as a managed string. GetModeloSAT is private and feeds only IsNativo.
 */
using System;
using System.Web;
using jalriren.data;

namespace jalriren.comm
{
    public class SAT
    {
        /// <summary>
        /// Retorna verdadeiro se o SAT instalado e configurado no AC for da Sweda, Dimep, Bematech ou Emulador
        /// Em outros modelos, o mecanismo de impressão comum será utilizado (não-nativo)
        /// </summary>
        public static bool IsNativo
        {
            get
            {
                // Every decision below depends on this identifier; a null or empty identifier ends
                // the check at once with false.
                var r = GetModeloSAT();
                
                if (string.IsNullOrEmpty(r)) return false;
                
                // Lowercasing makes the prefix tests case-insensitive: for example "DP-1000"
                // becomes "dp-1000" and is accepted by the "dp" test.
                r = r.ToLower();

                // Prefixes are tested in order and the first match decides; the five prefixes here
                // return true and the three after them return false.
                if (r.StartsWith("sw")) return true;
                if (r.StartsWith("dp")) return true;
                if (r.StartsWith("be")) return true;
                if (r.StartsWith("em")) return true;
                if (r.StartsWith("sat")) return true;
                if (r.StartsWith("vi")) return false;
                if (r.StartsWith("cf")) return false;
                if (r.StartsWith("mp")) return false;

                // An identifier that matches none of the eight prefixes counts as native; for
                // example "ta-01" falls through to here and yields true.
                return true;
            }
        }

        public static string ConverterToUTF8(string dados)
        {
            return Utf8TO.ToUtf8(dados);
        }

        /// <summary>
        /// Recupera a configuração do SAT instalada no AC, caso o SAT seja detectado.
        /// </summary>
        /// <returns>Null, caso contrário, retorna dados de configuração no .</returns>
        public static IConfig GetConfig()
        {
            // A configuração do terminal fica na sessão em "Terminal" (Manager.CreateConfig).
            return HttpContext.Current?.Session?["Terminal"] as IConfig;
        }

        /// <summary>
        /// Envia os dados para o SAT gravar, conferir e enviar para os servidores da receita.
        /// Esse SAT pode ser dos modelos Tanca, Sweda, Dimep, Bematech e Emulador.
        /// </summary>
        /// <param name="sessao">Dados de sessão, apropriado a cada modelo.</param>
        /// <param name="cod">Código de ativação do SAT.</param>
        /// <param name="dados">Dados no formato XML do cupom fiscal.</param>
        /// <returns>Retorna uma string com o código e mensagem devolvidos pelo SAT.</returns>
        public static IntPtr EnviarDadosVenda(int sessao, string cod, string dados)
        {
            // IntPtr.Zero is the null pointer, so a caller that turns the reply into text must
            // test for it before marshalling.
            switch (GetFabricante())
            {
                case Fabricante.Sweda: return SATSweda.EnviarDadosVenda(sessao, cod, dados);
                case Fabricante.Dimep: return SATDimep.EnviarDadosVenda(sessao, cod, dados);
                case Fabricante.Bematech: return SATBematech.EnviarDadosVenda(sessao, cod, dados);
                case Fabricante.Care: return SATCare.EnviarDadosVenda(sessao, cod, dados);
                default: return SATEmulador.EnviarDadosVenda(sessao, cod, dados);
            }
        }

        /// <summary>
        /// Consulta o status operacional do SAT, seja ele Tanca, Sweda, Dimep, Bematech ou Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, apropriado a cada modelo</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        public static IntPtr ConsultarStatusOperacional(int sessao, string cod)
        {
            switch (GetFabricante())
            {
                case Fabricante.Sweda: return SATSweda.ConsultarStatusOperacional(sessao, cod);
                case Fabricante.Dimep: return SATDimep.ConsultarStatusOperacional(sessao, cod);
                case Fabricante.Bematech: return SATBematech.ConsultarStatusOperacional(sessao, cod);
                case Fabricante.Care: return SATCare.ConsultarStatusOperacional(sessao, cod);
                default: return SATEmulador.ConsultarStatusOperacional(sessao, cod);
            }
        }

        /// <summary>
        /// Recuperar o identificador do modelo do SAT configurado no AC.
        /// </summary>
        private static string GetModeloSAT()
        {
            // A null result here makes IsNativo report false.
            return GetConfig()?.ModeloSAT?.Trim();
        }

        private enum Fabricante { Sweda, Dimep, Bematech, Care, Emulador }

        /// <summary>
        /// Escolhe a DLL do fabricante pelo modelo configurado (parâmetro ModeloSAT), com os mesmos
        /// prefixos de IsNativo.
        /// </summary>
        private static Fabricante GetFabricante()
        {
            var r = GetModeloSAT();
            if (string.IsNullOrEmpty(r))
                throw new InvalidOperationException("Modelo do SAT não configurado (ModeloSAT).");

            r = r.ToLower();
            if (r.StartsWith("sw")) return Fabricante.Sweda;
            if (r.StartsWith("dp") || r.StartsWith("dimep")) return Fabricante.Dimep;
            if (r.StartsWith("be")) return Fabricante.Bematech;
            if (r.StartsWith("em")) return Fabricante.Emulador;
            if (r.StartsWith("sat") || r.Contains("care")) return Fabricante.Care;

            throw new NotSupportedException("Modelo de SAT sem DLL nativa: " + r);
        }

        /// <summary>
        /// Cancela as últimas vendas realizadas. A validação da assinatura do QRCode será executada no aplicativo SAT.
        /// Esse SAT pode ser dos modelos Tanca, Sweda, Dimep, Bematech e Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, apropriado a cada modelo</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <param name="chave">Chave de acesso da CFe a ser cancelada</param>
        /// <param name="dadoscancel">Dados de aquisição para o cancelamento</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        public static IntPtr CancelarUltimaVenda(int sessao, string cod, string chave, string dadoscancel)
        {
            switch (GetFabricante())
            {
                case Fabricante.Sweda: return SATSweda.CancelarUltimaVenda(sessao, cod, chave, dadoscancel);
                case Fabricante.Dimep: return SATDimep.CancelarUltimaVenda(sessao, cod, chave, dadoscancel);
                case Fabricante.Bematech: return SATBematech.CancelarUltimaVenda(sessao, cod, chave, dadoscancel);
                case Fabricante.Care: return SATCare.CancelarUltimaVenda(sessao, cod, chave, dadoscancel);
                default: return SATEmulador.CancelarUltimaVenda(sessao, cod, chave, dadoscancel);
            }
        }

        /// <summary>
        /// Consulta o número de sessão atual. Esse SAT pode ser dos modelos Tanca, Sweda, Dimep, Bematech e Emulador.
        /// </summary>
        /// <param name="sessao">Dados da sessão, apropriado a cada modelo</param>
        /// <param name="cod">Código de ativação do SAT</param>
        /// <param name="csessao">Número da sessão</param>
        /// <returns>Retorna uma string com o código e a mensagem respondidos pelo SAT.</returns>
        public static IntPtr ConsultarNumeroSessao(int sessao, string cod, int csessao)
        {
            switch (GetFabricante())
            {
                case Fabricante.Sweda: return SATSweda.ConsultarNumeroSessao(sessao, cod, csessao);
                case Fabricante.Dimep: return SATDimep.ConsultarNumeroSessao(sessao, cod, csessao);
                case Fabricante.Bematech: return SATBematech.ConsultarNumeroSessao(sessao, cod, csessao);
                case Fabricante.Care: return SATCare.ConsultarNumeroSessao(sessao, cod, csessao);
                default: return SATEmulador.ConsultarNumeroSessao(sessao, cod, csessao);
            }
        }
    }
}
