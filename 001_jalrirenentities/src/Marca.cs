namespace jalriren.entities
{
    /// <summary>
    /// A product brand as the client screen shows it: its name, its position (Ordem, from 1) in the
    /// client's brand-preference hash, and whether the client prefers it (with the tile size).
    /// </summary>
    public class Marca
    {
        public string Nome { get; set; }
        public int Ordem { get; set; }
        public bool Selected { get; set; }
        public string Size { get; set; }
    }
}
