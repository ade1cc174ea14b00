/*
 * Till closing of the FechamentoCaixa screen: the till open on this terminal (biz.Caixa.GetCaixa)
 * and saving the counted totals (biz.Caixa.ValidateFechamentoCaixa / SaveFechamentoCaixa).
 */
using System;

namespace jalriren.app.Models
{
    public class caixaBe
    {
        /// <summary>The till open on the current terminal, or null when none is open.</summary>
        public jalriren.entities.Caixa GetCaixaAtivo()
        {
            if (jalriren.biz.Interface.CreateCaixa().GetCaixa() == null)
                return null;
            return jalriren.biz.Caixa.GetCaixa();
        }

        public DirectResponse SaveTotalCaixa(jalriren.entities.Caixa caixa)
        {
            try
            {
                jalriren.biz.Caixa.ValidateFechamentoCaixa(caixa);
                var fechado = jalriren.biz.Caixa.SaveFechamentoCaixa(caixa);
                return DirectResponseHelper.Response(new { caixa = fechado, isValid = true }, true, "Caixa fechado.", TypeResult.Success);
            }
            catch (Exception ex)
            {
                return DirectResponseHelper.Response(null, true, ex.Message, TypeResult.Error);
            }
        }
    }
}
