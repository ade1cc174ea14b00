namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Status gravado em FilaNotificacaoNotaFiscal pela emissão (biz grava 1 no erro de emissão e 4 na
    /// rejeição/reimpressão; com 4 uma NF-e modelo 55 volta para a fila de impressão).
    /// </summary>
    public enum Motivo
    {
        erroemissao = 1,
        reimpressao = 4
    }

    public static class Enumeradores
    {
        /// <summary>
        /// Status das notificações gravadas pelos serviços de impressão (mesma coluna STATUS que Motivo):
        /// 2 falha na impressora/porta, 3 falha na impressão do CF-e, 4 nota a reimprimir.
        /// </summary>
        public enum EnumNotificacao
        {
            ErroImpressao = 2,
            ImpressaoCF = 3,
            ImpressaoNotaFiscal = 4
        }
    }

    /// <summary>
    /// Situação de impressão do vale (ValeImpresso): a fila lê os pendentes (0) e os que falharam (3).
    /// </summary>
    public enum Imprimir
    {
        Sim = 1,
        Falha = 3
    }
}
