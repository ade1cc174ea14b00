using System.IO;
using System.Text;

namespace jalriren.biz
{
    /// <summary>
    /// Grava uma planilha .xls simples (formato BIFF2 do Excel: registros BOF, células de texto
    /// LABEL e numéricas NUMBER, e EOF) no stream recebido. Uso: BeginWrite, WriteCell por célula
    /// (linha e coluna a partir de 0), EndWrite. O stream fica aberto para quem o criou.
    /// </summary>
    public class ExcelWriter
    {
        private readonly BinaryWriter _writer;
        private static readonly Encoding _encoding = Encoding.GetEncoding("iso-8859-1");

        public ExcelWriter(Stream stream)
        {
            _writer = new BinaryWriter(stream, _encoding);
        }

        /// <summary>Início da planilha (registro BOF de uma worksheet).</summary>
        public void BeginWrite()
        {
            WriteRecordHeader(0x0009, 4);
            _writer.Write((ushort)0x0002);
            _writer.Write((ushort)0x0010);
        }

        /// <summary>Fim da planilha (registro EOF).</summary>
        public void EndWrite()
        {
            WriteRecordHeader(0x000A, 0);
            _writer.Flush();
        }

        /// <summary>Célula de texto (até 255 caracteres, o limite do registro LABEL).</summary>
        public void WriteCell(int row, int col, string value)
        {
            byte[] texto = _encoding.GetBytes(value ?? string.Empty);
            int tamanho = texto.Length > 255 ? 255 : texto.Length;

            WriteRecordHeader(0x0004, 8 + tamanho);
            WriteCellHeader(row, col);
            _writer.Write((byte)tamanho);
            _writer.Write(texto, 0, tamanho);
        }

        /// <summary>Célula numérica (registro NUMBER, valor IEEE de 8 bytes).</summary>
        public void WriteCell(int row, int col, double value)
        {
            WriteRecordHeader(0x0003, 15);
            WriteCellHeader(row, col);
            _writer.Write(value);
        }

        private void WriteRecordHeader(int tipo, int tamanho)
        {
            _writer.Write((ushort)tipo);
            _writer.Write((ushort)tamanho);
        }

        private void WriteCellHeader(int row, int col)
        {
            _writer.Write((ushort)row);
            _writer.Write((ushort)col);
            // Atributos da célula (3 bytes): sem proteção, formato e fonte padrão.
            _writer.Write((byte)0);
            _writer.Write((byte)0);
            _writer.Write((byte)0);
        }
    }
}
