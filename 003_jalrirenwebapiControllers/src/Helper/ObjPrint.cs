using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace jalriren.webapi.Helper
{
    /// <summary>
    /// Fontes da impressora do terminal POS (nomes das fontes do aplicativo, enviados por nome).
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Fontes
    {
        DEFAULT,
        DEFAULT_BOLD,
        SANS_SERIF,
        MONOSPACE
    }

    /// <summary>
    /// Alinhamento da linha impressa no terminal POS.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Alinhamentos
    {
        LEFT,
        CENTER
    }

    /// <summary>
    /// Tipos de código de barras que o terminal POS imprime.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum BarCodes
    {
        QR_CODE,
        CODE_128
    }

    /// <summary>
    /// Código de barras (ou QR code) a imprimir com o conteúdo da linha.
    /// </summary>
    public class BarCodeSettings
    {
        public BarCodes Tipo { get; set; }
        public int Altura { get; set; }
        public int Largura { get; set; }

        public BarCodeSettings()
        {
        }

        public BarCodeSettings(BarCodes tipo, int altura, int largura)
        {
            Tipo = tipo;
            Altura = altura;
            Largura = largura;
        }
    }

    /// <summary>
    /// Uma linha do comprovante enviado à impressora do terminal POS: texto com fonte, alinhamento e
    /// tamanho, ou código de barras, ou o logo da loja.
    /// </summary>
    public class ObjPrint
    {
        public Fontes Fonte { get; set; }
        public Alinhamentos Alinhamento { get; set; }
        public int Tamanho { get; set; }
        public int AvancarLinhaAntes { get; set; }
        public int AvancarLinhaDepois { get; set; }
        public string Conteudo { get; set; }

        public bool Negrito { get; set; }
        public bool Italico { get; set; }
        public bool Sublinhado { get; set; }

        public bool ImpressaoBarcode { get; set; }
        public BarCodeSettings Barcode { get; set; }

        public bool ImpressaoLogo { get; set; }
        public int LogoAltura { get; set; }
        public int LogoLargura { get; set; }

        public ObjPrint()
        {
        }

        public ObjPrint(Fontes fonte, Alinhamentos alinhamento, int tamanho, int avancarLinhaAntes, int avancarLinhaDepois, string conteudo)
        {
            Fonte = fonte;
            Alinhamento = alinhamento;
            Tamanho = tamanho;
            AvancarLinhaAntes = avancarLinhaAntes;
            AvancarLinhaDepois = avancarLinhaDepois;
            Conteudo = conteudo;
        }
    }
}
