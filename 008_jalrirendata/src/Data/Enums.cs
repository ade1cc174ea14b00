namespace jalriren.data.Data
{
    public enum OrdenadorNotaFiscal
    {
        DataCrescente,
        DataDecrescente,
        NumeroCrescente,
        NumeroDecrescente
    }

    public enum Logical
    {
        And,
        Or
    }

    public enum Conditional
    {
        Equal,
        NotEqual,
        Bigger,
        BiggerEqual,
        Smaller,
        SmallerEQual,
        Null,
        NotNull,
        // Other names the data layers give to the equality of a where item.
        EqualsTo = Equal,
        Qualquer = Equal,
        And = Equal,
        AND = Equal
    }

    /// <summary>
    /// Daruma and Sweda share the value 30, so they compare equal. Converting 30 back to a name may
    /// yield either one.
    /// </summary>
    public enum PrinterLengthLine
    {
        Daruma = 30,
        Sweda = 30,
        Diebold = 42
    }
}
