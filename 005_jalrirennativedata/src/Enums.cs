namespace jalriren.nativedata
{
    /// <summary>
    /// Situação gravada em [Status] de CPedidoVarejo (VP) e CVendaVarejo (VE), nos mesmos valores
    /// de entities.StatusPedido.
    /// </summary>
    public enum PedidoStatus
    {
        VPAberto = entities.StatusPedido.Aberto,
        VEFinalizada = entities.StatusPedido.Concluído,
        VPPago = entities.StatusPedido.Faturado
    }

    /// <summary>
    /// Situação gravada em TransitStore.StatusMovimentacao, nos valores de entities.StatusMovimentacao.
    /// </summary>
    public enum TStatusMovimentacao
    {
        Criado = entities.StatusMovimentacao.Pendente,
        Encerrado = entities.StatusMovimentacao.Encerrada
    }

    /// <summary>
    /// Número do modelo do documento fiscal ([NumeroModeloFiscal] da espécie da série).
    /// </summary>
    public enum NumeroModeloFiscal
    {
        NFe = 55,
        SAT = 59,
        NFCe = 65
    }
}
