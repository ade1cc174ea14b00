namespace jalriren.services.core.Controllers
{
    /// <summary>
    /// Configuração da emissão de NFC-e, como nos demais controladores (X.Config): quem chama a emissão
    /// pelo InvoiCyFramework (NFCe_InvoiCyFramework) a preenche antes, com biz.Config.Get().
    /// </summary>
    public static class NFCe
    {
        public static jalriren.entities.Config Config { get; set; }
    }
}
