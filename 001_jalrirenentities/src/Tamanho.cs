using System;

namespace jalriren.entities
{
    public class Tamanho
    {
        public string Nome { get; set; }
        /// <summary>
        /// Display position for ordering sizes; the sort happens wherever sizes are listed.
        /// </summary>
        public Int32 Posicao { get; set; }

        /// <summary>Other names the goods-in screens give the size: its name, and its position as text.</summary>
        public string Codigo { get { return Nome; } set { Nome = value; } }
        public string Descricao { get { return Nome; } set { Nome = value; } }
        public string TamanhoNCodigo { get { return Posicao.ToString(); } set { Posicao = value.ToInt32(); } }
    }
}
