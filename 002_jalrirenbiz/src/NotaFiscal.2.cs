/*
 * Issues a fiscal note and returns its XML, formats XML returned by the note interface, and clears
 * customer details that do not match the stored customer. When Config.IsNativo is set, the note is
 * loaded, each item gets the reference key and the XML is built locally; otherwise the object from
 * Interface.CreateNotaFiscal does the work and returns a tuple of text and a success flag.
 */
using jalriren.data;
using jalriren.entities;
using jalriren.libvloja;
using System;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Web.Services;
using System.Xml;
using System.Xml.Serialization;

namespace jalriren.biz
{
    public partial class NotaFiscal
    {
        public static string EmitirNotaFiscal(string nfnumero, string serie, string filial, string referencia)
        {
            INotaFiscal notafiscal = Interface.CreateNotaFiscal();

            if (Config.IsNativo)
            {
                entities.NotaFiscal nota = Get(nfnumero, serie);

                // Every item receives the same reference key before the XML is generated.
                nota.Itens.ForEach(a => a.ChaveReferencia = referencia);

                return GerarXMLEnvio(nota, true);
            }

            else
            {
                Tuple<string, bool> retorno = notafiscal.EmitirNota(nfnumero, serie, filial, referencia);

                // On failure Item1 holds the message, which is raised as the exception text.
                if (!retorno.Item2)
                    throw new Exception(retorno.Item1);

                return retorno.Item1;
            }
        }

        public static string GetXmlSefaz(string nfnumero, string serie, string filial)
        {
            INotaFiscal notafiscal = Interface.CreateNotaFiscal();
            Tuple<string, bool> retorno = notafiscal.EmitirNota(nfnumero, serie, filial);

            string xml = retorno.Item1;
            bool retValido = retorno.Item2;

            string xmlFormato = "";

            // A false flag or blank XML leaves the result as an empty string.
            if (retValido && !string.IsNullOrWhiteSpace(xml))
            {
                MemoryStream ms = new MemoryStream();
                XmlTextWriter writer = new XmlTextWriter(ms, System.Text.Encoding.Unicode);
                XmlDocument document = new XmlDocument();


                try
                {
                    document.LoadXml(xml);
                    writer.Formatting = Formatting.Indented;
                    document.WriteContentTo(writer);
                    writer.Flush();
                    ms.Flush();
                    // The stream is rewound so the reader starts at the indented output rather
                    // than its end.
                    ms.Position = 0;

                    StreamReader sReader = new StreamReader(ms);
                    string xmlformatado = sReader.ReadToEnd();

                    xmlFormato = xmlformatado;
                }
                catch (XmlException) { }

                ms.Close();
                writer.Close();
            }

            return xmlFormato;
        }

        private static void ClienteConsumidor(entities.NotaFiscal nota)
        {
            entities.Cliente cfpapont = Cliente.Get(nota.Cliente.Codigo);

            // CPFs are compared by digits only, so "123.456.789-09" matches "12345678909"; a
            // missing record or a different CPF blanks the name and address.
            if (cfpapont == null || Regex.Replace(nota.Cliente.CPF, "[^\\d]", "") != Regex.Replace(cfpapont.CPF, "[^\\d]", ""))
            {
                nota.Cliente.Nome = string.Empty;
                nota.Cliente.NomeCompleto = string.Empty;
                nota.Cliente.Endereco = new entities.Endereco();
            }
        }
    }
}
