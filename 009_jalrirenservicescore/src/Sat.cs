/*
 * Reads the logged device responses and, for each one whose result code is "06000", rebuilds its
 * receipt from the pipe-separated fields. The receipt's status is written first. Then the device
 * tables are updated and the receipt is switched to the device number, series and id before its
 * files are rewritten. Main only starts and runs the card-terminal controller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Net.NetworkInformation;
using System.Security.Cryptography.X509Certificates;

using jalriren.entities;
using jalriren.biz;
using jalriren.comm;
using Config = jalriren.biz.Config;
using NotaFiscal = jalriren.biz.NotaFiscal;

namespace jalriren.services.core
{
   public class Sat
    {

       [STAThread]
       static void Main()
       {
           Controllers.TEFPayGo.Start();
           Controllers.TEFPayGo.Run();
       }



     public void AjusteItensLog()
     {
         // The context is started before the configuration and the log items are read.
         Controllers.Config.StartContext();

         var configSat = Config.Get(true);
         List<ItemLogSat> result = NotaFiscal.GetItensLog();
         SerieNF serie = Serie.Get(configSat.SerieNFSAT);
         foreach (var item in result)
         {
             string retorno = item.Retorno;
             var nota = NotaFiscal.Get(item.Numero, item.Serie);
             // Field 1 holds the result code, and any other code leaves the item untouched.
             string resultado = retorno.Split('|')[1];
             if (resultado == "06000")
             {
                 string numero = string.Empty;
                 try
                 {
                     if (nota.NFE == null)
                         nota.NFE = new jalriren.entities.NotaFiscal.NFENotaFiscal();
                     nota.NFE.ProtocoloAutorizacao = "Emissão SAT";
                     // Field 8 holds the access key, with its "CFe" prefix stripped.
                     nota.NFE.Chave = retorno.Split('|')[8].Replace("CFe", "");
                     nota.URLNota = retorno.Split('|')[11];
                     // The number is the 6 characters from index 31 of the key, and the id is the
                     // 9 characters from index 22.
                     numero = nota.NFE.Chave.Substring(31, 6);
                     var id = nota.NFE.Chave.Substring(22, 9);


                     // Field 6 is Base64-encoded XML, decoded with the system default code page.
                     string xmlNota = Encoding.Default.GetString(Convert.FromBase64String(retorno.Split('|')[6]));
                     XmlDocument doc = new XmlDocument();
                     // The default namespace is removed, so the stored InnerXml carries no xmlns.
                     doc.LoadXml(xmlNota.Replace("xmlns=\"http://www.portalfiscal.inf.br/nfe\"", ""));
                     nota.Xml = doc.InnerXml;


                     // The status is written under the receipt's original number and series,
                     // before those are overwritten below.
                     NotaFiscal.UpdateStatusSEFAZ(nota.Numero, nota.Serie?.Codigo, TipoEmissaoNFENotaFiscal.SATNota, StatusNFE.ErroAoAssinar, nota.NFE.Chave, nota.NFE.ProtocoloAutorizacao,
                           string.Format("{0}|100-Autorizado o uso SAT", DateTime.Now), nota.URLNota);

                     if (configSat.TabelaSat || Settings.Aplicacao.Nativo)
                         NotaFiscal.UpdateNFESAT(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numero, doc.InnerXml, id);
                     else
                         NotaFiscal.UpdateLojaNotaFiscalSat(nota.Filial.Codigo, nota.Numero, nota.Serie?.Codigo, numero, doc.InnerXml, id);
                     // The reassignment happens after the table update, so only the file update
                     // sees the new number, series and id.
                     nota.Numero = numero;
                     nota.Serie = serie;
                     nota.IDEquipamentoSAT = id;


                     if (configSat.TabelaSat || Settings.Aplicacao.Nativo)
                         NotaFiscal.UpdateArquivosNotaSAT(nota, nota.Filial.Codigo);
                     else
                         NotaFiscal.UpdateArquivosNota(nota, nota.Filial.Codigo);
                 }                 
                 catch (Exception ex)
                 {
                     // A failure is printed and the loop moves on to the next item.
                     Console.WriteLine(string.Format("Erro ao gerar tabelas sat para nota: {0} - {1} ", nota.Numero, ex.Message));
                 }
             }
         }
     }
    }
}
