namespace jalriren.webapi.Helper
{
    /// <summary>
    /// Situação devolvida nas respostas da API (mesmos valores de jalriren.app.Helper.JsonResponseStatus).
    /// </summary>
    public enum JsonResponseStatus
    {
        Êxito = 0,
        Falha = -1,
        LicenciamentoPendente = -2,
        Confirm = 2,
        AvisoLicenciamento = 1,
        FalhaConnection = -3
    }
}
