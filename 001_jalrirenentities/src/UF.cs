namespace jalriren.entities
{
    /// <summary>
    /// A state (Estado) named by its code, the abbreviation (Sigla).
    /// </summary>
    public class UF : Estado
    {
        public string Codigo { get { return Sigla; } set { Sigla = value; } }
    }
}
