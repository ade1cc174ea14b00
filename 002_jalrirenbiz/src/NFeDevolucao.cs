/*
 * Forwards operations on notes keyed by ticket, branch, sale date and item to an INFeDevolucao
 * service, which Interface creates for each call. EmitirNota is the only method that behaves
 * differently by back end. With the non-native back end it returns the service's tuple directly.
 * With the native one, a successful tuple's first value is taken as the saved note's id, and the
 * note is reloaded here and turned into send XML.
 */
using System;
using System.Collections.Generic;
using jalriren.data;
using jalriren.entities;
using jalriren.libvloja;
namespace jalriren.biz
{
    public class NFeDevolucao
    {
        public static List<entities.NFeDevolucao> GetNFeDevolucao()
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            return service.GetNFeDevolucao();
        }

        /// <summary>
        /// Calls the service's GetNFeDevolucaoProcessoEmissaoSAT, whose name differs from this
        /// wrapper's.
        /// </summary>
        public static List<entities.NFeDevolucao> GetNFeDevolucaoProcessoSAT()
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            return service.GetNFeDevolucaoProcessoEmissaoSAT();
        }

        public static string GetReferecias(string nfNumero, string serie, string codfilial)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            return service.GetReferecias(nfNumero, serie, codfilial);
        }

        public static entities.NotaFiscal GetNota(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            return service.GetNota(ticket, codigofilial, datavenda, item);
        }

        /// <summary>
        /// Callers always get back (text, ok). On native success, text is the XML from
        /// GerarXMLEnvio with its second argument set to true. If loading, filtering or XML
        /// building throws, text is the exception message and ok is false. A false tuple from the
        /// service is passed back untouched.
        /// </summary>
        public static Tuple<string, bool> EmitirNota(string ticket, string codigofilial, DateTime datavenda, string item)        
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            if (!Config.IsNativo)
            {
                return service.EmitirNota(ticket, codigofilial, datavenda, item);
            }
            else
            {
                var tupleNotaSalvar = service.EmitirNota(ticket, codigofilial, datavenda, item);
                if (tupleNotaSalvar.Item2)
                {
                    try
                    {
                        // Item1 of a successful save is converted with ToGuid and used to reload
                        // the full note, items included.
                        var nota = NotaFiscal.Get(tupleNotaSalvar.Item1.ToGuid());

                        if (Config.Get().NFETrocaPorItem)
                        {
                            // With NFETrocaPorItem on, only lines whose Item equals the requested
                            // item remain. For example, item "2" on a note with items "1" and "2"
                            // leaves one line, so the XML covers just that item.
                            nota.Itens.RemoveAll(a => a.Item != item);
                        }

                        string xml = NotaFiscal.GerarXMLEnvio(nota, true);                        
                        return new Tuple<string, bool>(xml, true);
                    }
                    catch (Exception ex) 
                    {
                        return new Tuple<string, bool>(ex.Message, false);
                    }
                }
                else
                {
                    return tupleNotaSalvar;
                }
            }
        }

        public static void UpdatePDF(string ticket, string codigofilial, DateTime datavenda, string item, string pdfbase64)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            service.UpdatePDF(ticket, codigofilial, datavenda, item, pdfbase64);

        }

        public static void UpdateStatusEnviada(string ticket, string codigofilial, DateTime datavenda, string item, int status, String xml, string pdf)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            service.UpdateStatusEnviada(ticket, codigofilial, datavenda, item, status, xml, pdf);

        }

        public static void UpdatePendenteEnvio(string ticket, string codigofilial, DateTime datavenda, string item)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            service.UpdatePendenteEnvio(ticket, codigofilial, datavenda, item);

        }

        public static void UpdateErroEnvio(string ticket, string codigofilial, DateTime datavenda, string item, string motivo)
        {
            INFeDevolucao service = Interface.CreateNFeDevolucao();
            service.UpdateErroEnvio(ticket, codigofilial, datavenda, item, motivo);

        }
    }
}
