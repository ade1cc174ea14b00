namespace jalriren.biz
{
    /// <summary>
    /// Valores do parâmetro TipoDescontoOperacao (Config), que escolhe o desconto sugerido na
    /// venda; as letras são as mesmas do campo "tipo" devolvido por Pedido.GetRegraDesconto.
    /// </summary>
    public static class TipoDesconto
    {
        /// <summary>Desconto da operação da loja para o tipo de varejo do cliente.</summary>
        public const string Cliente = "C";

        /// <summary>Desconto e limites da operação de venda configurada.</summary>
        public const string Operacao = "O";

        /// <summary>O maior entre o desconto do cliente e o da operação.</summary>
        public const string ComparacaoMaior = "M";

        /// <summary>Não sugere valor; só indica se o desconto pode ser alterado.</summary>
        public const string NaoSugerirValor = "N";
    }
}
