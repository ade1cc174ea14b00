/*
 * Declares a holder of order quantities and amounts, all as double. ValorTotLiq is the only
 * get-only value, so the implementation produces it. SetTotPed and SetTotPedTEF return nothing, so
 * their effect must appear in these properties or elsewhere.
 */
using System.Web;

namespace jalriren.data
{    
    public interface IPedidoTotal
    {
        HttpContext Context { set; }
        double PercForma { get; set; }        
        double PercOper { get; set; }        
        double QtdeTotal { get; set; }        
        double QtdeTroca { get; set; }        
        double ValorDescForma { get; set; }        
        double ValorDescOper { get; set; }
        double ValorAcresOper { get; set; }
        double ValorTotal { get; set; }
        double ValorTotLiq { get; }
        double ValorTroca { get; set; }

        void SetTotPed();
        void SetTotPedTEF(string pedido);
    }
}
