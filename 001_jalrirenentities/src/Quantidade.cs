using System;

namespace jalriren.entities
{
    /// <summary>
    /// A size's quantity counted in a goods in (or out), at a price table and state: a TamanhoEntrada
    /// (its Quantidade, Ativo) with when and where it was counted.
    /// </summary>
    public class Quantidade : TamanhoEntrada
    {
        public string Codigo { get; set; }

        public DateTime Data { get; set; }

        public EntradaSaida EntradaSaida { get; set; }

        public TabelaPreco TabelaPreco { get; set; }

        public UF UF { get; set; }
    }

    public enum EntradaSaida
    {
        Entrada,
        Saida
    }
}
