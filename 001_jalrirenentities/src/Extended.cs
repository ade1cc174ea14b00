/*
 * Shapes the web app's product screen answers with: a printed label's data, a chart point, stock of
 * a barcode at a branch, a colour with its price per size, and the exchange parameters it reads.
 */
using System.Collections.Generic;

namespace jalriren.entities.extended
{
    public class PrintResult
    {
        public string Data { get; set; }
    }

    public class DataChart
    {
        public int Mes { get; set; }
        public string StrMes { get; set; }
        public decimal Valor { get; set; }
        public int Qtd { get; set; }
    }

    public class EstoqueFilial
    {
        public Filial Filial { get; set; }
        public CodigoBarra CodigoBarra { get; set; }
        public int Qtd { get; set; }
    }

    /// <summary>
    /// A colour of a product with its price in one price table: Valor for the first size, Precos per size.
    /// </summary>
    public class Cor
    {
        public string ID { get; set; }
        public string Nome { get; set; }
        public decimal Valor { get; set; }
        public List<PrecoTamanho> Precos { get; set; }
    }

    public class PrecoTamanho
    {
        public Tamanho Tamanho { get; set; }
        public decimal Valor { get; set; }
    }

    public class ParametroTrocaProduto
    {
        public bool TrocaTabelaPreco { get; set; }
    }

    public class Parametro
    {
        public bool PrecoMaxTablet { get; set; }
    }
}
