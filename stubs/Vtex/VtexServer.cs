/*
 * Serves SOAP requests on 127.0.0.1. Start opens one asynchronous accept, and each Atender call
 * asks for the next request before it handles its own. Atender reads the first element of the SOAP
 * body; only FreightCalculateV3 is answered, with the reply CalcularFrete builds from the freight
 * table. Any other operation, and any exception (a missing element, or a table row that does not
 * parse), goes back as a SOAP fault with status 500. Stop closes the listener, and the pending
 * accept then ends quietly.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace jalriren.stubs.vtex
{
    /// <summary>
    /// The SOAP listener of the stand-in: FreightCalculateV3 computed from the freight table file,
    /// read again on every call.
    /// </summary>
    public class VtexServer
    {
        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Tempuri = "http://tempuri.org/";
        static readonly XNamespace Contracts = "http://schemas.datacontract.org/2004/07/Vtex.Commerce.WebApps.AdminWcfService.Contracts";

        readonly string tabela;
        HttpListener listener;

        public VtexServer(string tabela)
        {
            this.tabela = tabela;
        }

        public void Start(int port)
        {
            listener = new HttpListener();
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
            listener.Start();
            listener.BeginGetContext(Atender, null);
        }

        public void Stop()
        {
            listener?.Close();
        }

        void Atender(IAsyncResult ar)
        {
            HttpListenerContext ctx;
            try
            {
                ctx = listener.EndGetContext(ar);
                listener.BeginGetContext(Atender, null);
            }
            catch (Exception) { return; } // listener closed
            int status = 200;
            XElement corpo;
            try
            {
                var operacao = XDocument.Load(ctx.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
                if (operacao.Name != Tempuri + "FreightCalculateV3")
                    throw new InvalidOperationException("Operation not served by the stand-in: " + operacao.Name.LocalName);
                corpo = CalcularFrete(operacao);
            }
            catch (Exception e)
            {
                status = 500;
                corpo = new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message));
            }
            var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap.NamespaceName), new XElement(Soap + "Body", corpo));
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?>" + envelope.ToString(SaveOptions.DisableFormatting));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "text/xml; charset=utf-8";
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        /// <summary>
        /// For each freight type of the CEP's range, the row with the smallest item limit that holds
        /// the order's item count; its value is shared among the SKUs by quantity (the last takes
        /// the rounding rest). No row for the CEP and item count: an empty reply.
        /// </summary>
        XElement CalcularFrete(XElement operacao)
        {
            var skus = operacao.Element(Tempuri + "freightSkuContext").Elements(Contracts + "FreightStockKeepingUnitContextDTO")
                .Select(e => new { RefId = (string)e.Element(Contracts + "StockKeepingUnitRefId"), Quantidade = (int?)e.Element(Contracts + "Quantity") ?? 0 })
                .ToList();
            long cep = long.Parse(new string(((string)operacao.Element(Tempuri + "zipCode") ?? "").Where(char.IsDigit).ToArray()).PadLeft(1, '0'));
            int itens = skus.Sum(s => s.Quantidade);

            var linhas = File.ReadAllLines(tabela)
                .Where(l => l.Trim().Length > 0 && !l.TrimStart().StartsWith("#"))
                .Select(l => l.Split(';'))
                .Select(c => new { De = long.Parse(c[0]), Ate = long.Parse(c[1]), AteItens = int.Parse(c[2]), Tipo = c[3].Trim(), Valor = decimal.Parse(c[4], CultureInfo.InvariantCulture), Prazo = int.Parse(c[5]) })
                .Where(r => r.De <= cep && cep <= r.Ate && itens <= r.AteItens)
                .GroupBy(r => r.Tipo)
                .Select(g => g.OrderBy(r => r.AteItens).First());

            var resultado = new XElement(Tempuri + "FreightCalculateV3Result",
                new XAttribute(XNamespace.Xmlns + "a", Contracts.NamespaceName));
            foreach (var linha in linhas)
            {
                decimal restante = linha.Valor;
                for (int i = 0; i < skus.Count; i++)
                {
                    decimal valor = i == skus.Count - 1 ? restante : Math.Round(linha.Valor * skus[i].Quantidade / itens, 2);
                    restante -= valor;
                    resultado.Add(new XElement(Contracts + "FreightStockKeepingUnitDTO",
                        new XElement(Contracts + "StockKeepingUnitRefId", skus[i].RefId),
                        new XElement(Contracts + "FreightName", linha.Tipo),
                        new XElement(Contracts + "FreightValue", valor.ToString(CultureInfo.InvariantCulture)),
                        new XElement(Contracts + "DaysForFreightDelivery", linha.Prazo)));
                }
            }
            return new XElement(Tempuri + "FreightCalculateV3Response", resultado);
        }
    }
}
