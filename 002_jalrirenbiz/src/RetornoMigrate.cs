namespace jalriren
{
    /// <summary>
    /// Resultado de um envio à InvoiCy (Migrate): código e mensagem do envio, situação do
    /// documento na SEFAZ e os arquivos devolvidos.
    /// </summary>
    public class RetornoMigrate
    {
        public string CodigoEnvio { get; set; }
        public string MensagemEnvio { get; set; }
        public string CodigoSituacao { get; set; }
        public string MensagemSituacao { get; set; }
        public string ChaveAcesso { get; set; }
        public string Protocolo { get; set; }
        public string PDFBase64 { get; set; }
        public string PDFDownload { get; set; }
        public string XMLAssinado { get; set; }
        public string XMLEnviado { get; set; }
        public string QRCode { get; set; }
        public string Modelo { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
    }

    /// <summary>
    /// Resultado de um cancelamento enviado à InvoiCy (Migrate).
    /// </summary>
    public class RetornoCancelamentoMigrate
    {
        public string CodigoEnvio { get; set; }
        public string MensagemEnvio { get; set; }
        public string CodigoSituacao { get; set; }
        public string MensagemSituacao { get; set; }
        public string Protocolo { get; set; }
        public string XMLEnviado { get; set; }
        public string Modelo { get; set; }
        public string Numero { get; set; }
        public string Serie { get; set; }
    }
}
