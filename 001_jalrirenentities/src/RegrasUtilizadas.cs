namespace jalriren.entities
{
    /// <summary>
    /// Quantidade de um item já usada por uma regra e o percentual aplicado a ela.
    /// </summary>
    public class RegrasUtilizadas
    {
        public decimal qtdeUtilizada { get; set; }
        public decimal PercentualAplicado { get; set; }
    }
}
