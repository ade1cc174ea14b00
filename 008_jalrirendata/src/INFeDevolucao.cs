/*
 * Return-note contract in which each record is keyed by ticket, branch code, sale date and item.
 * That key is passed to emission, status updates, PDF update and note lookup.
 */
using System;
using System.Collections.Generic;

using jalriren.entities;

namespace jalriren.data
{
	 
	public interface INFeDevolucao
	{

        string GetReferecias(string nfNumero, string serie, string codfilial);
        List<NFeDevolucao> GetNFeDevolucaoProcessoEmissaoSAT();
        List<NFeDevolucao> GetNFeDevolucao();
        /// <summary>
        /// Returns a string paired with a bool, the same Tuple shape the emission methods of
        /// INotaFiscal use.
        /// </summary>
        Tuple<string, bool> EmitirNota(string ticket, string codigofilial, System.DateTime datavenda, string item);
        void UpdateStatusEnviada(string ticket, string codigofilial, System.DateTime datavenda, string item, int status, string xml, string pdf);
        void UpdatePendenteEnvio(string ticket, string codigofilial, System.DateTime datavenda, string item);
        void UpdateErroEnvio(string ticket, string codigofilial, System.DateTime datavenda, string item, string motivo);
        NotaFiscal GetNota(string ticket, string codigofilial, System.DateTime datavenda, string item);
        void UpdatePDF(string ticket, string codigofilial, System.DateTime datavenda, string item, string pdfbase64);
	}
}
