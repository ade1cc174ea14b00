namespace jalriren.services.core.PayGo
{
    /// <summary>Nome do membro de E_PWOPER de cada operação dos serviços (Enum.Parse).</summary>
    public static class Operations
    {
        public const string Vender = "PWOPER_SALE";

        public const string Cancelar = "PWOPER_SALEVOID";
    }
}
