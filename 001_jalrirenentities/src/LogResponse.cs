using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Resposta da validação de início de serviço: liberado, ou a máquina/caminho que já o executa.
    /// </summary>
    public class LogResponse
    {
        public bool ServicoLiberado { get; set; }
        public string Maquina { get; set; }
        public string CaminhoFisico { get; set; }
        public List<LogResponseItem> ItensConflito { get; set; }
    }
}
