namespace jalriren.biz
{
    /// <summary>
    /// Sugestões de transferência entre filiais, sobre a camada de dados escolhida (ISugestaoTransferencia).
    /// </summary>
    public static class SugestaoTransferencia
    {
        public static entities.SugestaoTransferencia Get(string codigo)
        {
            data.ISugestaoTransferencia data = Interface.CreateSugestaoTransferencia();
            return data.Get(codigo);
        }

        public static void Close(string codigo, string codigoFilialDestino)
        {
            data.ISugestaoTransferencia data = Interface.CreateSugestaoTransferencia();
            data.Close(codigo, codigoFilialDestino);
        }
    }
}
