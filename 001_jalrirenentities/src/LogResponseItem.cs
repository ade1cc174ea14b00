namespace jalriren.entities
{
    /// <summary>
    /// Configuração de serviço em conflito: a máquina e o caminho que já a executam.
    /// </summary>
    public class LogResponseItem
    {
        public bool ServicoLiberado { get; set; }
        public string Maquina { get; set; }
        public string CaminhoFisico { get; set; }
        public string Configuracao { get; set; }
    }
}
