/*
 * The till (caixa) open on this terminal, for the screens that check it before they move stock.
 */
namespace jalriren.services.core.Helpers
{
    public static class CaixaHelper
    {
        /// <summary>The till open on the current terminal (biz.Caixa.GetCaixa), or null when none is open.</summary>
        public static jalriren.entities.Caixa GetCaixa()
        {
            if (jalriren.biz.Interface.CreateCaixa().GetCaixa() == null)
                return null;
            return jalriren.biz.Caixa.GetCaixa();
        }
    }
}
