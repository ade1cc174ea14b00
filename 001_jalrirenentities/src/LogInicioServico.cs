using System.Collections.Generic;

namespace jalriren.entities
{
    /// <summary>
    /// Instância de um serviço que inicia: máquina, caminho físico, serviço e as configurações que atende.
    /// </summary>
    public class LogInicioServico
    {
        public string Maquina { get; set; }
        public string CaminhoFisico { get; set; }
        public string Servico { get; set; }
        public List<string> Configuracao { get; set; }
    }
}
