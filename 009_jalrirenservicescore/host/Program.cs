/*
 * Host de console dos serviços em segundo plano (jalriren.services.core). Os serviços a rodar vêm de
 * appSettings "Servicos" (nomes dos controladores separados por vírgula, ex.: "TEFPayGo,EmissaoSAT").
 * Cada um é iniciado uma vez (Start) e depois executado em ciclo (Run) a cada "Intervalo" segundos,
 * todos na mesma thread: o contexto (HttpContext falso com a sessão e a conexão) que Config.StartContext
 * cria vale para a thread que o criou. Um serviço cujo Start falha é tentado de novo no ciclo seguinte.
 * "ForcarInicio" (ou o argumento /forcar) assume os serviços registrados em outra máquina (EmissaoSAT,
 * NFeDevolucao); "Impressora" é passada aos serviços que a recebem no Start; "Ciclos" limita o número
 * de ciclos (0 ou ausente: sem fim).
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using jalriren.services.core.Controllers;

namespace jalriren.services.host
{
    class Program
    {
        /// <summary>
        /// Sob o Mono, o primeiro HttpContext (o falso de Config.StartContext) troca a configuração do
        /// processo pela leitora de web.config, que fora de um servidor web não acha nada; o host cria esse
        /// primeiro contexto aqui e devolve a configuração deste executável.
        /// </summary>
        static void ManterConfiguracaoDoExecutavel()
        {
            var campo = typeof(ConfigurationManager).GetField("configSystem", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic);
            if (campo == null)
                return;
            var configuracao = campo.GetValue(null);
            System.Web.HttpContext.Current = jalriren.services.core.Helper.FakeHttpContext();
            System.Web.HttpContext.Current = null;
            campo.SetValue(null, configuracao);
        }

        class Servico
        {
            public string Nome;
            public Action Start;
            public Action Run;
            public bool Iniciado;
        }

        [STAThread]
        static int Main(string[] args)
        {
            ManterConfiguracaoDoExecutavel();
            var forcar = ConfigurationManager.AppSettings["ForcarInicio"].ToBoolean() || args.Any(a => a.Equals("/forcar", StringComparison.OrdinalIgnoreCase));
            var impressora = ConfigurationManager.AppSettings["Impressora"] ?? string.Empty;
            var intervalo = ConfigurationManager.AppSettings["Intervalo"].ToInt32(10);
            var ciclos = ConfigurationManager.AppSettings["Ciclos"].ToInt32(0);

            var disponiveis = Servicos(forcar, impressora);
            var nomes = (ConfigurationManager.AppSettings["Servicos"] ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(a => a.Trim())
                .Where(a => a.Length > 0)
                .ToList();

            if (nomes.Count == 0)
            {
                Console.WriteLine("Nenhum serviço configurado (appSettings \"Servicos\"). Disponíveis: " + string.Join(", ", disponiveis.Keys));
                return 1;
            }

            var servicos = new List<Servico>();
            foreach (var nome in nomes)
            {
                Servico servico;
                if (!disponiveis.TryGetValue(nome, out servico))
                {
                    Console.WriteLine("Serviço desconhecido: " + nome + ". Disponíveis: " + string.Join(", ", disponiveis.Keys));
                    return 1;
                }
                servicos.Add(servico);
            }

            for (int ciclo = 1; ciclos <= 0 || ciclo <= ciclos; ciclo++)
            {
                foreach (var servico in servicos)
                {
                    try
                    {
                        if (!servico.Iniciado)
                        {
                            Log(servico.Nome, "iniciando");
                            servico.Start();
                            servico.Iniciado = true;
                        }

                        servico.Run();
                    }
                    catch (Exception ex)
                    {
                        Log(servico.Nome, (servico.Iniciado ? "erro: " : "não iniciou: ") + ex);
                    }
                }

                if (ciclos <= 0 || ciclo < ciclos)
                    Thread.Sleep(TimeSpan.FromSeconds(intervalo));
            }

            return 0;
        }

        static void Log(string servico, string mensagem)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}", DateTime.Now, servico, mensagem);
        }

        /// <summary>Os controladores que o host sabe iniciar, com o Start e o Run de cada um.</summary>
        static Dictionary<string, Servico> Servicos(bool forcar, string impressora)
        {
            var lista = new[]
            {
                new Servico { Nome = "TEF", Start = () => TEF.Start(), Run = () => TEF.Run() },
                new Servico { Nome = "TEFCancel", Start = () => TEFCancel.Start(impressora), Run = () => TEFCancel.Run() },
                new Servico { Nome = "TEFPayGo", Start = () => TEFPayGo.Start(), Run = () => TEFPayGo.Run() },
                new Servico { Nome = "TEFPayGoCancel", Start = () => TEFPayGoCancel.Start(), Run = () => TEFPayGoCancel.Run() },
                new Servico { Nome = "EmissaoSAT", Start = () => EmissaoSAT.Start(forcar, impressora), Run = () => EmissaoSAT.Run(false) },
                new Servico { Nome = "SendXmlSat", Start = () => SendXmlSat.Start(impressora), Run = () => SendXmlSat.Run() },
                new Servico { Nome = "NFeDevolucao", Start = () => NFeDevolucao.Start(forcar), Run = () => NFeDevolucao.Run(false) },
                new Servico { Nome = "NFeDevolucaoProcessoEmissaoSAT", Start = () => NFeDevolucaoProcessoEmissaoSAT.Start(), Run = () => NFeDevolucaoProcessoEmissaoSAT.Run() },
                new Servico { Nome = "ImpressaoNFCe", Start = () => ImpressaoNFCe.Start(), Run = () => ImpressaoNFCe.Run() },
                new Servico { Nome = "ImpressaoTEF", Start = () => ImpressaoTEF.Start(), Run = () => ImpressaoTEF.Run() },
                new Servico { Nome = "SlipPreTroca", Start = () => SlipPreTroca.Start(), Run = () => SlipPreTroca.Run() },
                new Servico { Nome = "SlipPreVenda", Start = () => SlipPreVenda.Start(impressora), Run = () => SlipPreVenda.Run() },
                new Servico { Nome = "Troca", Start = () => Troca.Start(), Run = () => Troca.Run() },
                new Servico { Nome = "SlipValeProduto", Start = () => SlipValeProduto.Start(impressora), Run = () => SlipValeProduto.Run() },
                new Servico { Nome = "SlipFechamentoCaixa", Start = () => SlipFechamentoCaixa.Start(impressora), Run = () => SlipFechamentoCaixa.Run() },
                new Servico { Nome = "Consignacao", Start = () => Consignacao.Start(impressora), Run = () => Consignacao.Run() },
                new Servico { Nome = "ImpressaoSlipOMNI", Start = () => ImpressaoSlipOMNI.Start(impressora), Run = () => ImpressaoSlipOMNI.Run() },
                new Servico { Nome = "ImpressaoEtiqueta", Start = () => ImpressaoEtiqueta.Start(impressora), Run = () => ImpressaoEtiqueta.Run() },
                new Servico { Nome = "ImpressaoEtiquetaAPI", Start = () => ImpressaoEtiquetaAPI.Start(impressora), Run = () => ImpressaoEtiquetaAPI.Run() },
                new Servico { Nome = "MotorDesconto", Start = () => MotorDesconto.Start(), Run = () => MotorDesconto.Run() },
                new Servico { Nome = "UpdatePrice", Start = () => UpdatePrice.Start(), Run = () => UpdatePrice.run() }
            };

            return lista.ToDictionary(a => a.Nome, StringComparer.OrdinalIgnoreCase);
        }
    }
}
