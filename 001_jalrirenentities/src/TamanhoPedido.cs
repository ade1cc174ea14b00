/*
 * Holds the quantity of one size within an order line, along with its barcode; ItemPedido.Tamanhos
 * holds a list of these, and Quantidade defaults to 0.
 */
namespace jalriren.entities
{
    public class TamanhoPedido
    {
        private string _codigoBarra;
        private Tamanho _tamanho;
        private int _quantidade;

        public string CodigoBarra
        {
            get { return _codigoBarra; }
            set { _codigoBarra = value; }
        }
        public Tamanho Tamanho
        {
            get { return _tamanho; }
            set { _tamanho = value; }
        }

        public int Quantidade
        {
            get { return _quantidade; }
            set { _quantidade = value; }
        }
    }
}
