namespace jalriren.app.Helper {
    /// <summary>
    /// Explicit values fix each member's number, so reordering members changes nothing.
    /// </summary>
    public enum JsonResponseStatus {
        Êxito = 0,
        Falha = -1,
        LicenciamentoPendente = -2,
        Confirm = 2,
        AvisoLicenciamento = 1,
        FalhaConnection = -3
    }
}
