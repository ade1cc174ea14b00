/*
 * Declares a product record where every property has a getter and setter, plus lookup methods that
 * return only void or bool. Because of that, a caller reads lookup results from this object's
 * properties after the call, not from a return value.
 */
using jalriren.entities;

namespace jalriren.data
{    
    public interface IPedidoProduto
    {
        string Barra { get; set; }                
        string CorProduto { get; set; }        
        double CustoProduto { get; set; }        
        string DescCorProd { get; set; }        
        double DescPrecoItem { get; set; }        
        string DescProd { get; set; }        
        string GradeProduto { get; set; }        
        string GrdProduto { get; set; }        
        bool Inativo { get; set; }        
        string Ponteiro { get; set; }        
        /// <summary>
        /// Prices, cost and DescPrecoItem are double, not decimal, so values such as 0.1 are held
        /// only approximately. IPedido members that take decimal amounts need an explicit
        /// conversion.
        /// </summary>
        double PrecoProduto { get; set; }        
        string Produto { get; set; }        
        string TamProduto { get; set; }
        string REFNFE { get; set; }
        string TicketTrocaOrigem { get; set; }
        string FilialTrocaOrigem { get; set; }        
        bool VariaCor { get; set; }        
        bool VariaCustoCor { get; set; }        
        bool VariaCustoTam { get; set; }        
        bool VariaTam { get; set; }
        bool ValeProduto { get; set; }
        string NumeroCartao { get; set; }

        void ClearItem();
        void GetCustoProd();
        void GetPrecoProd();
        void GetPrecoProd(string tabPreco);
        bool GetProd(string pQuery);       
        /// <summary>
        /// The overloads take zero to three strings and report success as bool. The parameterless
        /// one has no input of its own, so it must draw on state already set, such as Barra.
        /// </summary>
        bool GetProdBipado();
        bool GetProdBipado(string pBarra);
        bool GetProdBipado(string pProd, string pCor);
        bool GetProdBipado(string pProd, string pCor, string pTam);
        bool ValidProduto(string pProduto);
        bool VerificaInatividadeProduto(string produto);
    }
}
