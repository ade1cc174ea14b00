/*
 * Carries one export invoice's data as mutable properties that store and return values unchanged,
 * with no validation or derived fields; nothing is initialized, so strings and the list start
 * null.
 */
using System;
using System.Collections.Generic;

namespace jalriren.entities
{
    public class NotaFiscalExportacao
    {

		string numero;

		public string Numero 
		{
		   get { return numero; }
		   set { numero = value; }
		}

		string filial;

		public string Filial 
		{
		   get { return filial; }
		   set { filial = value; }
		}

		string nomeFilial;

		public string NomeFilial 
		{
		   get { return nomeFilial; }
		   set { nomeFilial = value; }
		}

		string serie;

		public string Serie 
		{
		   get { return serie; }
		   set { serie = value; }
		}

		/// <summary>
		/// DateTime is a value type, so Emissao is never null and reads DateTime.MinValue until
		/// set.
		/// </summary>
		DateTime dataEmissao;

		public DateTime Emissao 
		{
		   get { return dataEmissao; }
		   set { dataEmissao = value; }
		}

		string chaveNFE;

		public string ChaveNFE 
		{
		   get { return chaveNFE; }
		   set { chaveNFE = value; }
		}

		string xml;

		public string Xml 
		{
		   get { return xml; }
		   set { xml = value; }
		}

		string nomeLoja;

		public string NomeLoja 
		{
		   get { return nomeLoja; }
		   set { nomeLoja = value; }
		}

		string nomeCliente;

		public string NomeCliente 
		{
		   get { return nomeCliente; }
		   set { nomeCliente = value; }
		}

		string cnpjCliente;

		public string CnpjCliente 
		{
		   get { return cnpjCliente; }
		   set { cnpjCliente = value; }
		}

		/// <summary>
		/// The total is a string, so parsing and number formatting are left to callers.
		/// </summary>
		string total;

		public string Total 
		{
		   get { return total; }
		   set { total = value; }
		}

		string troca;

		public string Troca 
		{
		   get { return troca; }
		   set { troca = value; }
		}

		/// <summary>
		/// The setter keeps the caller's list reference, so later changes to that list show through
		/// Impostos.
		/// </summary>
		List<ImpostoItemNotaFiscal> impostos;

		public List<ImpostoItemNotaFiscal> Impostos 
		{
		   get { return impostos; }
		   set { impostos = value; }
		}

    }
}
