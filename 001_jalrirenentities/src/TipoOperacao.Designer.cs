namespace jalriren.entities
{
    public class TipoOperacao
    {
        public string Codigo { get; set; }

        public string Descricao { get; set; }

        public string Tipo { get; set; }
    }
}
