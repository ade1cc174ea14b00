/*
 * Sends bonus-related sale data from an order to a CRM service as JSON over HTTP POST, and checks
 * an order against a CRM voucher reply. GetAuthentication reads the company record, returns null
 * unless IntegradorFinalizadora is 2, posts an authentication body and maps the reply into a
 * CustomerCRM. CancelarBonus filters the order through several guards, builds a PadraoCRMBonus
 * with the order's items and one payment, and passes it to ConsultaCRMBonus. ConsultaCRMBonus
 * authenticates again, posts to the URL from that reply with the token headers and copies reply
 * fields back into the request object. ValidaFinalizaCompra throws when an item or the voucher
 * value does not fit the reply, and otherwise stamps the voucher discount on each item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using jalriren.data;
using jalriren.entities;
using System.Net;
using System.Data;
using Newtonsoft.Json;
using System.IO;

namespace jalriren.biz
{
    public static class CRMBonus
    {
        /// <summary>
        /// Returns without sending at each guard: no authentication, a payment method that does not
        /// issue bonus, no matching product, or no pre-sale id; otherwise it sends the request and
        /// ignores the reply.
        /// </summary>
        public static void CancelarBonus(CustomerCRM authenticationCRM, Pedido pedido)
        {
            if (authenticationCRM == null)
                return;

            if (!pedido.Finalizadora.EmiteBonus)
                return;


            // Joins the order's receipts to its products on Identificador = UnitId and takes the
            // first product with a voucher discount, CancelaRecebeBonus true and RecebeBonus
            // false; only whether one exists is used afterwards.
            var erco = (from objP in pedido.Recebimentos1252Cli
                                    join p in pedido.Produtos on objP.Identificador equals p.UnitId
                                    where
                                     p.TotalDescontoVoucher > 0 && p.CancelaRecebeBonus == true && p.RecebeBonus == false
                                    select p).FirstOrDefault();

            if (erco==null)
            {
                return;
            }


            // The pre-sale id becomes json.ticket below, so an id of 0 stops before anything is
            // built.
            if (pedido.Header.IdPreVenda == 0)
                return;

            PadraoCRMBonus json = new PadraoCRMBonus();

            json.document = pedido.Cpf;
            json.companyGroupId = authenticationCRM.companyGroupId;
            json.companyId = authenticationCRM.companyId;
            json.storeId = Convert.ToInt32(pedido.PontoDeVenda.IdLojaCRM);
            json.ticket = Convert.ToInt32(pedido.Header.IdPreVenda);
            json.coupon = pedido.Header.Docto;
            json.invoiceAmount = Convert.ToDecimal(pedido.Header.TotalLiquido.ToString());
            // Fixed ticket status for every request built by this method.
            json.ticketStatus = 2;
            Operator operador = new Operator();
            json.Operator = operador;
            json.Operator.cashier = Convert.ToInt32(pedido.Header.NumeroOperador.ToString());
            json.Operator.clerk = Convert.ToInt32(pedido.Header.Vendedor01.CodigoExterno.ToString());
            ServicosDados srvDados = new ServicosDados();
            // Loads every campaign once with an empty filter so each item's campaign is looked up
            // in memory.
            List<Campanhas> lst = srvDados.ListaCampanhas(new FiltroCampanha());
            // Item sequence counter; the first item gets 1.
            int cont = 0;
            foreach (ItemPedidoVenda item in pedido.Itens01)
            {
                cont++;
                Items items = new Items();

                // campaignId stays unset unless the product has CampanhaBonus 1, a nonzero
                // CampanhaID and that id is found in the loaded list.
                if (item.Produto.CampanhaBonus == 1)
                {
                    if (item.Produto.CampanhaID != 0)
                    {
                        Campanhas cp = lst.FirstOrDefault(c => c.CampanhaID.Equals(item.Produto.CampanhaID));
                        if (cp != null)
                            items.campaignId = cp.campaignId;
                    }
                }
                items.storeItemCode = item.Produto.CodigoBarras;

                items.storeItemId = item.Produto.ProdutoID;
                items.itemId = item.Produto.itemId;
                items.itemAmount = item.Quantidade;
                items.itemValue = item.Produto.Preco;
                // Paid value is quantity times the unit price minus the per-unit share of the four
                // discounts; with quantity 2, price 10 and discounts totalling 4, this gives 2 ×
                // (10 − 2) = 16.
                items.itemPaidValue = item.Quantidade * (item.Produto.Preco - (((item.DescontoGerencialTotal + item.DescontoupTotal + item.DescontoupLinhaTotal + item.DescontoLinhaTotal) / item.Quantidade)));
                // The same four discounts are summed here, so itemValue × itemAmount −
                // itemDiscountValue equals itemPaidValue.
                items.itemDiscountValue = item.DescontoGerencialTotal + item.DescontoupTotal + item.DescontoupLinhaTotal + item.DescontoLinhaTotal;
                items.itemSequence = cont;
                items.itemStatus = 1;
                json.Items.Add(items);
            }
            // A single payment entry carries the whole net total under the order's payment method.
            List<PaymentCRM> lsttend = new List<PaymentCRM>();
            PaymentCRM paymentCRM = new PaymentCRM();
            paymentCRM.paymentTypeValue = pedido.Finalizadora.CT_LG_CODIGO_LEGADO;
            paymentCRM.clerk = Convert.ToInt32(pedido.Header.Vendedor01.CodigoExterno.ToString());
            paymentCRM.paymentDescription = pedido.Finalizadora.CT_LG_TITULO;
            paymentCRM.paymentAmount = pedido.Header.TotalLiquido;
            paymentCRM.paymentIssueCoupon = false;

            lsttend.Add(paymentCRM);
            json.paymentCRM = lsttend;
            ConsultaCRMBonus(json, pedido);

            return;
        }
        /// <summary>
        /// Returns null when the company is not set to integrator 2 or when any step throws;
        /// exceptions are written to the console and to the trace.
        /// </summary>
        public static CustomerCRM GetAuthentication()
        {
            try
            {
                ServicosDados srvDados = new ServicosDados();
                Empresa empresa = srvDados.PegaEmpresa();

                if (empresa.IntegradorFinalizadora != 2)
                {
                    return null;
                }


                // The authentication endpoint is the company's CRM base URL plus
                // "/Authentication".
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(empresa.UrlBaseCRM+"/Authentication");
                Authentication auth = new Authentication();
                auth.ip = "192.168.0.100";
                auth.port = 8080;
                auth.initials = "XYZ";
                // Uses local time in the current culture's default string format.
                auth.shipmentDate = DateTime.Now.ToString();

                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";

                string jsonpost = JsonConvert.SerializeObject(auth);

                // ASCII gives one byte per character, and characters outside ASCII are sent as
                // '?'.
                byte[] bytes = Encoding.ASCII.GetBytes(jsonpost);

                // ContentLength has to be set before GetRequestStream is called.
                request.ContentLength = bytes.Length;

                Stream newStream = request.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);
                newStream.Close();
                string valor = "";
                HttpWebResponse response;
                // GetResponse throws a WebException on error status codes, which lands in the
                // catch below.
                response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8); /// aqui é preenchido com o retorno
                valor = sr.ReadToEnd();
                CustomerCRM customerCRM = new CustomerCRM();
                // The reply is read as a dynamic object, so properties absent from the JSON come
                // back null.
                dynamic dynObj = JsonConvert.DeserializeObject(valor);
                customerCRM.name = dynObj.name;
                customerCRM.returnCode = dynObj.returnCode;
                customerCRM.returnDescription = dynObj.returnDescription;
                customerCRM.initials = dynObj.initials;
                customerCRM.authorizationToken = dynObj.authorizationToken;
                customerCRM.oauthToken = dynObj.oauthToken;
                customerCRM.customerAuthorizationToken = dynObj.customerAuthorizationToken;
                customerCRM.url = dynObj.url;
                customerCRM.salesNote = dynObj.salesNote;
                customerCRM.contributorCRM = dynObj.contributorCRM;
                
                return customerCRM;


            }
            catch (System.Exception ex)
            {
                Console.WriteLine("\nException Caught!");
                Console.WriteLine("Message :{0} ", ex.Message);
                new jalriren.biz.Diagnostico().GerarTrace(String.Format("\r\n\r\nExcecao ao consultar CRM. [{0}]", ex.ToString()));
                return null;

            }
        }
        /// <summary>
        /// Copies two tokens from the authentication reply into the request headers; this has to
        /// happen before the request stream is opened.
        /// </summary>
        public static void Authentication(WebRequest request, CustomerCRM customerCRM)
        {
            request.Headers["x-api-key"] = customerCRM.customerAuthorizationToken;
            request.Headers["Authorization"] = customerCRM.oauthToken;

        }
        /// <summary>
        /// Returns the same object filled with reply fields, or null when authentication yields
        /// null or any step throws.
        /// </summary>
        public static PadraoCRMBonus ConsultaCRMBonus(PadraoCRMBonus padraoCRMBonus, Pedido pedido)
        {
            try
            {


                // Authenticates again on every call instead of reusing the CustomerCRM the caller
                // may hold.
                CustomerCRM customerCRM = jalriren.biz.CRMBonus.GetAuthentication();

                if (customerCRM == null)
                {
                    return null;
                }

                // The target URL is the url field returned by authentication, not the company base
                // URL.
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(customerCRM.url);
                string jsonpost = JsonConvert.SerializeObject(padraoCRMBonus);

                Authentication(request, customerCRM);


                request.ProtocolVersion = HttpVersion.Version11;
                request.KeepAlive = true;
                request.Method = "POST";
                request.ContentType = "application/json";

                byte[] bytes = Encoding.ASCII.GetBytes(jsonpost);

                request.ContentLength = bytes.Length;

                Stream newStream = request.GetRequestStream();
                newStream.Write(bytes, 0, bytes.Length);

                newStream.Close();

                string valor = "";



                HttpWebResponse response;
                FF.Util.Diagnostics.Log(typeof(jalriren.biz.CRMBonus), "HttpResponse CRM Bonus");

                response = (HttpWebResponse)request.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream(), Encoding.UTF8); /// aqui é preenchido com o retorno

                valor = sr.ReadToEnd();
                dynamic dynObj = JsonConvert.DeserializeObject(valor);
                padraoCRMBonus.returnCode = dynObj.returnCode;
                padraoCRMBonus.returnDescription = dynObj.returnDescription;
                padraoCRMBonus.userDescription = dynObj.userDescription;
                padraoCRMBonus.ticket = dynObj.ticket;
                padraoCRMBonus.coupon = dynObj.coupon;
                padraoCRMBonus.customerAuthorizationToken = dynObj.customerAuthorizationToken;
                // oauthToken is filled from the reply's oauthUser property.
                padraoCRMBonus.oauthToken = dynObj.oauthUser;
                padraoCRMBonus.activityCode = dynObj.activityCode;
                padraoCRMBonus.salesNote = dynObj.salesNote;
               
                return padraoCRMBonus;

            }
            catch (System.Exception)
            {

                // On any failure it authenticates again and calls CancelarBonus with the same
                // order, which builds a request and posts it through this method.
                jalriren.biz.CRMBonus.CancelarBonus(jalriren.biz.CRMBonus.GetAuthentication(), pedido);

                return null;

            }


        }
        /// <summary>
        /// Runs a full authentication round trip only to return the OAuth token, or null when
        /// authentication yields null.
        /// </summary>
        public static string GetToken()
        {
            CustomerCRM customerCRM = jalriren.biz.CRMBonus.GetAuthentication();
            if (customerCRM == null)
                return null;
            return customerCRM.oauthToken;
        }
        /// <summary>
        /// A null reply or a null UnitIdPrincipal skips every check; otherwise NDException is
        /// thrown for the first item whose itemId is not in the main cart, or when the first
        /// voucher's discount exceeds the net total.
        /// </summary>
        public static void ValidaFinalizaCompra(PadraoCRMBonus padraoCRMBonus, Pedido pedido)
        {
            if (padraoCRMBonus == null)
                return;

            if (padraoCRMBonus.UnitIdPrincipal == null)
            {
                return;
            }

             
            
            foreach (ItemPedidoVenda item in pedido.Itens01)
            {
                if (!padraoCRMBonus.UnitIdPrincipal.Contains(item.Produto.itemId))
                {

                    string[] msg = { String.Format("O item [{0}] - [{1}] não pertence ao carrinho principal", item.Produto.CodigoBarras, item.Produto.NomeProduto) };
                    throw new jalriren.nativedata.NDException(msg);

                }

                if (padraoCRMBonus.Voucher[0].ValorDesconto > pedido.Header.TotalLiquido)
                {
                    string[] msg2 = {"O Valor do Voucher é maior que o Total da Nota. Utilize um cupom maior ou remova produtos da nota"};
                    throw new jalriren.nativedata.NDException(msg2);
                }

                // Each item receives the full discount of the first voucher, not a share of it.
                item.DescontoVoucher = padraoCRMBonus.Voucher[0].ValorDesconto;
            }

        }
    }
}
