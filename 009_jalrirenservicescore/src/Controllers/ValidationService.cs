using System;
using System.Collections.Generic;
using System.Linq;
using jalriren.entities;
using jalriren.services.core.Utils;
using Settings = jalriren.biz.Settings;

namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Garante que um serviço roda numa só máquina/pasta: registra a instância em InstanciaServico
    /// (biz.LOG.ValidaServicoLiberado). Quando outra instância já o tem, lança DuplicateServiceException,
    /// a não ser que o início seja forçado, que passa o serviço para esta máquina (biz.LOG.IniciarForcado).
    /// </summary>
    public static class ValidationService
    {
        public static void Validate(Servicos servico, bool forcar)
        {
            var log = new LogInicioServico
            {
                Maquina = Environment.MachineName,
                CaminhoFisico = AppDomain.CurrentDomain.BaseDirectory,
                Servico = servico.ToString(),
                // A emissão é registrada por terminal emissor; os demais serviços, pelo serviço só.
                Configuracao = servico == Servicos.EmitirNotaFiscalMigrate ? Settings.Terminal.Emissao.GetAll() : new List<string>()
            };

            if (forcar)
            {
                jalriren.biz.LOG.IniciarForcado(log);
                return;
            }

            var resposta = jalriren.biz.LOG.ValidaServicoLiberado(log);
            if (resposta.ServicoLiberado)
                return;

            string mensagem;
            if (resposta.ItensConflito != null && resposta.ItensConflito.Any())
                mensagem = string.Join(Environment.NewLine, resposta.ItensConflito.Select(item =>
                    string.Format("O serviço {0} ({1}) já está em execução na máquina {2}, pasta {3}.", log.Servico, item.Configuracao, item.Maquina, item.CaminhoFisico)));
            else
                mensagem = string.Format("O serviço {0} já está em execução na máquina {1}, pasta {2}.", log.Servico, resposta.Maquina, resposta.CaminhoFisico);

            throw new DuplicateServiceException(mensagem);
        }
    }
}
