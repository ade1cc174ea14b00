/*
 * Pairs a string code with a string name, with no checks or behavior.
 */
namespace jalriren.entities
{
    public class Setor
    {
        public string Codigo { get; set; }
        public string Nome { get; set; }
    }
}
