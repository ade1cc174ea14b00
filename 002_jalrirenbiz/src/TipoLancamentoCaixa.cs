namespace jalriren.biz
{
    /// <summary>
    /// Tipos de lançamento de caixa, sobre a camada de dados escolhida (ITipoLancamentoCaixa).
    /// </summary>
    public static class TipoLancamentoCaixa
    {
        public static entities.TipoLancamentoCaixa Get(string codigo)
        {
            data.ITipoLancamentoCaixa data = Interface.CreateTipoLancamentoCaixa();
            return data.Get(codigo);
        }
    }
}
