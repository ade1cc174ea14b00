namespace jalriren.entities
{
    using System.Collections.Generic;

    public class ItemNotaFiscal
    {
        public string Item { get; set; }

        public string CST { get; set; }

        public string CCLASSTRIB { get; set; }

        public string CST_IBS_CBS { get; set; }

        public float ReducaoAliquota { get; set; }

        public string CodigoBeneficio { get; set; }

        public string CodigoCest { get; set; }

        public string Numero { get; set; }

        public int Subitem { get; set; }

        public string ChaveReferencia { get; set; }

        public string ClassificacaoFiscal { get; set; }

        public string Codigo { get; set; }

        public string Nome { get; set; }

        public int Quantidade { get; set; }

        public decimal PrecoUnitario { get; set; }

        public decimal Desconto { get; set; }

        public decimal Montante { get; set; }

        public string Unidade { get; set; }

        public string NumeroPedido { get; set; }

        public string CFOP { get; set; }

        public string ExcecaoImposto { get; set; }

        public string Referencia { get; set; }

        public string GTIN { get; set; }

        public virtual List<ImpostoItemNotaFiscal> Impostos { get; set; }

        public decimal ImpostoMunicipal { get; set; }

        public decimal ImpostoEstadual { get; set; }

        public decimal ImpostoFederal { get; set; }

        public decimal ValorFrete { get; set; }
    }
}
