namespace jalriren.entities
{
    /// <summary>
    /// How a movement takes the stock down: normally, or not at all.
    /// </summary>
    public enum TipoBaixaOperacao
    {
        Normal,
        SemBaixa
    }
}
