/*
 * Drives wallet payments through a remote API at Config.Shipay.EndPointAPI and records most
 * exchanges locally through the store from Interface.CreateShipay. Login takes two steps.
 * GetTokenProxy posts form-encoded credentials to /token and cuts a bearer token out of the raw
 * reply. GetTokenShipay then posts the branch code to /Shipay/login under that bearer and returns
 * the pair of tokens. The order, status and cancel methods post JSON with the proxy token as
 * bearer and the API token inside the body. On a paid or cancelled answer, Cancel, GetStatus and
 * ResolvePayPendente update the local record, reload the order and rebuild the manager's payment
 * state from it. The wallet region repeats the login chain but returns empty values instead of
 * throwing or logging.
 */
namespace jalriren.biz
{
    using jalriren.data;
    using jalriren.entities;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Text;
    using System.Threading.Tasks;
    using jalriren.nativedata;

    /// <summary>
    /// Holds no static fields. Tokens travel only inside the ShipayApi and ShipayResult objects
    /// that callers pass from one call to the next, and each request opens its own HttpClient or
    /// WebRequest.
    /// </summary>
    public static class Shipay
    {

        /// <summary>
        /// Runs the two login steps in the order they depend on: the proxy token from GetTokenProxy
        /// must exist before GetTokenShipay can send it as bearer. Here pedido and codFilial only
        /// label the log rows. Either step throws when configuration is missing or the login is
        /// refused, so a caller gets a filled ShipayApi or an exception, never a partial result.
        /// </summary>
        public static async Task<ShipayApi> GetAuthShipay(string pedido, string codFilial)
        {
            var tokenApiProxy = GetTokenProxy(pedido, codFilial);
            return await GetTokenShipay(tokenApiProxy, pedido, codFilial);
        }

        /// <summary>
        /// Mails a payment link as HTML through the server in Settings.SMTP. The SMTP user serves
        /// as both the login and the sender address. Every exception is caught and turned into
        /// false, whether it comes from a malformed mailto, a refused login or an unreachable host.
        /// True only means that Send returned without throwing.
        /// </summary>
        public static bool SendEmail(string subject, string mailto, string urlpagamento)
        {
            try
            {
                System.Net.Mail.SmtpClient netMailsam
                    = new System.Net.Mail.SmtpClient(Settings.SMTP.Host, Settings.SMTP.Port);
                netMailsam.UseDefaultCredentials = false;
                netMailsam.Credentials = new System.Net.NetworkCredential(Settings.SMTP.User, Settings.SMTP.Pass);
                netMailsam.EnableSsl = Settings.SMTP.EnableSsl;

                // The body is one concatenated string. urlpagamento is placed in the inner table
                // cell next to the label Url, and the footer shows the current year taken from the
                // local clock.
                var htmlbody = "<style>@import url(http://fonts.googleapis.com/css?family=Roboto:400,400italic,700,700italic,300,300italic);</style>" +
                 "<table border='0' cellspacing='0' cellpadding='0' style='width:100%;'>" +
                 "   <tbody>" +
                 "       <tr>" +
                 "           <td style='text-align:center;'>" +
                 "               <table border='0' cellspacing='0' cellpadding='0' style=\"font-family:'roboto',sans-serif;min-width:350px;max-width:600px;font-size:13px;text-align:left;margin:auto;\">" +
                 "                   <tbody>" +
                 "                       <tr>" +
                 "                           <td style='padding:10px;'>" +
                 "                               <img style='min-height:20px;max-height:20px;' src='http://resources.selrozo.example/logos/calvoza-dark.png' alt='...' />" +
                 "                               <img style='min-height:20px;max-height:20px;float:right;' src='http://resources.selrozo.example/logos/SELROZO.png' alt='...' />" +
                 "                           </td>" +
                 "                       </tr>" +
                 "                       <tr>" +
                 "                           <td bgcolor='#F7786B' style='background:#F7786B;color:#fff;padding:30px 20px 10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>" +
                 "                               <h2>Url</h2>" +
                 "                           </td>" +
                 "                       </tr>" +
                 "                       <tr>" +
                 "                           <td style='background:#fafafa;border:solid 1px #f0f0f0;border-bottom:solid 1px #c0c0c0;padding:10px 20px;box-shadow:0 3px 3px rgba(0,0,0,.3);'>" +
                 "                               <table border='0' cellspacing='0' cellpadding='0' style='width:100%'>" +                            
                 "                                   <tr><td>" +
                 "                                       Link de Pagamento <br /><br />" +
                 "                                   </td></tr>" +
                 "                                   <tr><td>" +
                 "                                       <table>" +
                 "                                           <tr><td>Url </td><td>" + urlpagamento + "</td></tr>" +
                 "                                       </table>" +
                 "                                   </td></tr>" +                          
                 "                               </table>" +
                 "                           </td>" +
                 "                       </tr>" +
                 "                       <tr>" +
                 "                           <td style='color:#CCC;padding:10px 40px;text-align:center;font-size:10px;'>" +
                 "                               SELROZO Sistemas &copy; " + DateTime.Now.Year.ToString() + " ." +
                 "                           </td>" +
                 "                       </tr>" +
                 "                   </tbody>" +
                 "               </table>" +
                 "           </td>" +
                 "       </tr>" +
                 "   </tbody></table>";

                System.Net.Mail.MailMessage oMsg = new System.Net.Mail.MailMessage
                {
                    Subject = subject,
                    IsBodyHtml = true,
                    Body = htmlbody,
                    From = new System.Net.Mail.MailAddress(Settings.SMTP.User, "Calvoza"),
                };
                // MailAddressCollection.Add throws FormatException for a malformed address, so a
                // bad mailto ends in the catch below and the method returns false.
                oMsg.To.Add(mailto);
                netMailsam.Send(oMsg);
                netMailsam.Dispose();
                return true;
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Builds an order for valorapagar on the chosen wallet, posts it to ExecuteOrder and
        /// stores a local record with status Aberta. The new record's ID is copied into the result
        /// as shipay_id. The result's order_id and shipay_id are the values that GetStatus and
        /// Cancel need later. It throws before any request when no customer matches cpf or the
        /// customer has no full name.
        /// </summary>
        public static async Task<ShipayResult> ExecuteOrder(ShipayApi shipay, jalriren.entities.Pedido pedido, decimal valorapagar, string wallet, string cpf)
        {
            var data = Interface.CreateShipay();
            var cliente = biz.Cliente.GetByCPF(cpf);
            var itensPedido = jalriren.biz.Pedido.GetItens(pedido.Numero);
            // These checks must come before the order is built, because the buyer's name fields
            // are derived from NomeCompleto.
            if (cliente == null) throw new Exception("Para realizar processo de pagamento necessário cliente cadastrado com cpf " + cpf + ".");
            if (string.IsNullOrEmpty(cliente.NomeCompleto)) throw  new Exception("Para realizar processo de pagamento com carteira digital,  necessário nome do usuário. ");

            // This assigns the caller's ShipayApi object, so it still carries this order after the
            // method returns. Names are split on single spaces: "Ana Maria Souza" gives first_name
            // Ana and last_name Souza, and a one-word name fills both fields with that word. When
            // Telefone is null, phone becomes "+55" followed by three spaces. The single item is
            // priced at the full valorapagar and takes its title from the first order item's
            // product, or null when the order has no items.
            shipay.order = new Order
            {
                order_ref = string.Format("Cod {0}", pedido),
                wallet = wallet.ToLower(),
                total = valorapagar,
                buyer = new Buyer()
                {
                    cpf = cpf,
                    first_name = cliente.NomeCompleto.Split(' ').First(),
                    last_name = cliente.NomeCompleto.Split(' ').Last(),
                    email = cliente.Email ?? "",
                    phone = "+55 " + cliente.Telefone?.DDD + "  " + cliente.Telefone?.Numero,
                },
                items = new List<Item>()
                {
                    new Item() { quantity =1, unit_price = valorapagar , item_title =  itensPedido.FirstOrDefault()?.Produto?.Nome }
                }
            };

            // The whole ShipayApi is serialized, including both tokens, so the API receives
            // access_token in the body while the proxy token goes in the header.
            string jsonContent = JsonConvert.SerializeObject(shipay);
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var _manager = Interface.CreateManager();
            using (var client = new HttpClient())
            {
                // The bearer is the proxy token from /token and not access_token. Every call in
                // this class follows the same split.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipay.access_token_proxy);

                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + 
                    "/Shipay//ExecuteOrder", contentString))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    // order_id from this response is stored on the local record below, and later
                    // status and cancel calls key on it.
                    var result = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                    //Log
                    var strRequest = JsonConvert.SerializeObject(shipay);
                    var strResponse = JsonConvert.SerializeObject(result);
                    // The insert must come before the log, because the log row and the returned
                    // shipay_id both reference the ID that Add assigns.
                    var shipayAdd = data.Add(new jalriren.entities.Shipay()
                    {
                        CodigoFilialOrigem = pedido.Filial.Codigo,
                        Operador = pedido.Vendedor.Codigo,
                        Pedido = pedido.Numero,
                        Status = StatusShipay.Aberta,
                        Valor = valorapagar,
                        Wallet = wallet,
                        Terminal = pedido.Terminal,
                        OrderID = result.order_id
                    });
                    result.shipay_id = shipayAdd.ID.ToString();
                    // The request is logged after it has been sent, with the order and the tokens
                    // as serialized above, and the log is tagged Venda.
                    data.AddLogShipay(strRequest, strResponse, pedido.Filial.Codigo, pedido.Numero, StatusLogShipay.Venda, shipayAdd.ID.ToString());
                    return result;
                }
            }
        }

        /// <summary>
        /// Asks the API to cancel order_id. When the answer is Permitido, Cancelado or Estornado,
        /// it cancels the local record shipyId, reopens the order and rebuilds the payment state.
        /// The exchange is logged as Estorno whatever the status. The return value says only
        /// whether the local changes ran, not what the API answered.
        /// </summary>
        public static async Task<bool> Cancel(ShipayApi shipay, string shipyId, jalriren.entities.Pedido pedido, string order_id)
        {
            var data = Interface.CreateShipay();
            var shipayResult = new ShipayResult()
            {
                access_token = shipay.access_token,
                access_token_proxy = shipay.access_token_proxy,
                filial = pedido.Filial.Codigo,
                order_id = order_id,
            };

            string jsonContent = JsonConvert.SerializeObject(shipayResult);
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var _manager = Interface.CreateManager();
            // This stays false unless one of the three accepted statuses arrives, so any other API
            // answer is reported as false to the caller.
            var statusProcess = false;
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay/CancelOrder", contentString))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                    if (result.status == ShipayStatusResult.Permitido || 
                        result.status == ShipayStatusResult.Cancelado || 
                        (result.status == ShipayStatusResult.Estornado))
                    {
                        // The local record is cancelled before the order is reloaded, so the
                        // reload reflects the cancelled payment in Pagamentos and Pago.
                        data.CancelarShipay(shipyId, order_id, pedido.Numero);
                        var pedidoAtualizado = Pedido.Get(pedido.Numero);
                        var manager = Interface.CreateManager();
                        // The config is recreated before the order is reopened, and the order is
                        // reopened before the payment fields are set. The parcel values below are
                        // written into the manager's current state, so this order has to be kept.
                        manager.RecreateConfig();
                        manager.Pedido.ReOpenOrder(pedido.Numero, false);
                        manager.Payment.Parcels = pedidoAtualizado.Pagamentos.Count();
                        manager.Payment.SetParcels(pedidoAtualizado.CondicaoPagamento.Codigo);
                        manager.Payment.ParcTot = (double)pedidoAtualizado.Pago;
                        // The open parcel is whatever remains unpaid. For example, Total 100 and
                        // Pago 60 give ParcTot 60 and a current parcel of 40.
                        manager.Payment.CurrentParcel.Value = (double)pedidoAtualizado.Total - (double)pedidoAtualizado.Pago;
                        statusProcess = true;
                    }
                    // The log stores the raw request JSON and the raw response body, not
                    // re-serialized objects as in ExecuteOrder.
                    data.AddLogShipay(jsonContent, responseBody, pedido.Filial.Codigo, pedido.Numero, StatusLogShipay.Estorno, shipyId);
                    return statusProcess ;
                }
            }
        }

        /// <summary>
        /// Cancels order_id through the CancelIgnoredOrder endpoint without sending a branch code.
        /// On Permitido or Cancelado it passes order_id and codPedido to the store's
        /// CancelIgnoredOrder. Nothing is logged or returned, so callers cannot tell from here
        /// whether the cancel took effect. HTTP failures propagate as exceptions.
        /// </summary>
        public static async Task CancelIgnoredOrder(ShipayApi shipay, string order_id, string codPedido)
        {
            var data = Interface.CreateShipay();
            var shipayResult = new ShipayResult()
            {
                access_token = shipay.access_token,
                access_token_proxy = shipay.access_token_proxy,
                order_id = order_id,
            };

            string jsonContent = JsonConvert.SerializeObject(shipayResult);
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var _manager = Interface.CreateManager();

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay/CancelIgnoredOrder", contentString))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                    if (result.status == ShipayStatusResult.Permitido || result.status == ShipayStatusResult.Cancelado)
                    {
                        data.CancelIgnoredOrder(order_id,codPedido);
                    }
                }
            }
        }

        /// <summary>
        /// Cancels every stored payment for ticket. It logs in once with the first record's order
        /// and branch and reuses that token pair for all records. It returns false only when no
        /// record exists and true otherwise, whatever each record's outcome. An exception on any
        /// record stops the loop and reaches the caller, leaving the later records untouched.
        /// </summary>
        public static async Task<bool> CancelAllShipayByTicket(string ticket)
        {
            var _manager = Interface.CreateManager();
            var data = Interface.CreateShipay();
            var shipays = data.GetShipayByTicket(ticket);
            if (shipays.Count == 0) return false;
            // FirstOrDefault cannot yield null here because the count was checked just above. Both
            // values come from the same first record.
            var shipayAuth = await GetAuthShipay(shipays.FirstOrDefault()?.Pedido, shipays.FirstOrDefault()?.CodigoFilialOrigem);
            foreach (jalriren.entities.Shipay shipay in shipays)
            {
                var shipayResult = new ShipayResult()
                {
                    access_token = shipayAuth.access_token,
                    access_token_proxy = shipayAuth.access_token_proxy,
                    filial = shipay.CodigoFilialOrigem,
                    order_id = shipay.OrderID,
                };

                string jsonContent = JsonConvert.SerializeObject(shipayResult);
                var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                    using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay/CancelOrder", contentString))
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        var result = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                        // Only Permitido and Cancelado count here, while Cancel also accepts
                        // Estornado, so an Estornado answer leaves this record open locally but
                        // still logged.
                        if (result.status == ShipayStatusResult.Permitido || result.status == ShipayStatusResult.Cancelado)
                        {
                            data.CancelarShipay(shipay.ID.ToString(), shipay.OrderID, shipay.Pedido);
                            var pedidoAtualizado = Pedido.Get(shipay.Pedido);
                            var manager = Interface.CreateManager();
                        }
                        // Each record is logged under its own ID and branch, whether or not the
                        // local cancel ran.
                        data.AddLogShipay(jsonContent, responseBody, shipay.CodigoFilialOrigem, shipay.Pedido, StatusLogShipay.Estorno, shipay.ID.ToString());
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Polls the status of one order. When the API answers Pago, it logs the answer as
        /// IpFinanceiro, closes the local record as Pago and rebuilds the order's payment state.
        /// The API status is returned in every case. shipayId must parse as a Guid, otherwise
        /// Guid.Parse throws FormatException after the log row has already been written.
        /// </summary>
        public static async Task<ShipayStatusResult> GetStatus(string order_id, string shipayId, ShipayApi shipay, jalriren.entities.Pedido pedido, decimal valor, string wallet)
        {
            var data = Interface.CreateShipay();
            var shipayResult = new ShipayResult()
            {
                access_token = shipay.access_token,
                access_token_proxy = shipay.access_token_proxy,
                filial = pedido.Filial.Codigo,
                order_id = order_id,
            };

            string jsonContent = JsonConvert.SerializeObject(shipayResult);
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var _manager = Interface.CreateManager();

            using (var client = new HttpClient())
            {
                // Each poll is capped at four seconds. HttpClient signals the overrun by throwing
                // TaskCanceledException, which reaches the caller.
                client.Timeout = (new TimeSpan(0, 0, 4));
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay//GetStatusOrder", contentString))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var shipayResultApi = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                    if (shipayResultApi.status == ShipayStatusResult.Pago)
                    {
                        var strRequest = JsonConvert.SerializeObject(shipayResult);
                        var strResponse = JsonConvert.SerializeObject(shipayResultApi);
                        data.AddLogShipay(strRequest, strResponse, pedido.Filial.Codigo, pedido.Numero, StatusLogShipay.IpFinanceiro, shipayId);
                        // OrderID comes from the API response while valor and wallet come from the
                        // caller, so these arguments must match the order that was created.
                        data.CloseTransection(new jalriren.entities.Shipay() {
                            CodigoFilialOrigem= pedido.Filial.Codigo ,
                            Operador = pedido?.Operador?.Codigo ?? "" ,
                            OrderID = shipayResultApi.order_id,
                            Pedido = pedido.Numero,
                            Status = StatusShipay.Pago ,
                            ID = Guid.Parse(shipayId) ,
                            Valor = valor,
                            Wallet = wallet,
                            Terminal = pedido.Terminal
                        } );
                        // The order is reloaded after CloseTransection so that Pagamentos and Pago
                        // include this payment. With Total 100 and Pago now 100, the current
                        // parcel is set to 0.
                        var pedidoAtualizado = Pedido.Get(pedido.Numero);                      
                        var manager = Interface.CreateManager();
                        manager.RecreateConfig();
                        manager.Pedido.ReOpenOrder(pedidoAtualizado.Numero, false);
                        manager.Payment.Parcels = pedidoAtualizado.Pagamentos.Count();
                        manager.Payment.SetParcels(pedidoAtualizado.CondicaoPagamento.Codigo);
                        manager.Payment.ParcTot = (double)pedidoAtualizado.Pago;
                        manager.Payment.CurrentParcel.Value = (double)pedidoAtualizado.Total - (double)pedidoAtualizado.Pago;
                    }
                    return shipayResultApi.status;
                }
            }
        }

        /// <summary>
        /// Logs in with the proxy token and returns a ShipayApi that carries both tokens and the
        /// branch. The branch code sent and stored is Config.Get().Filial.Codigo, while codFilial
        /// and pedido only label the log row. A 401 answer throws a no-permission message. Other
        /// HTTP failures propagate from PostAsync or from deserialization.
        /// </summary>
        private static async Task<ShipayApi> GetTokenShipay(string tokenApiProxy, string pedido , string codFilial)
        {
            var data = Interface.CreateShipay();
            string jsonContent = JsonConvert.SerializeObject(new ShipayApi() { filial = Config.Get().Filial.Codigo });
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenApiProxy);
                var _manager = Interface.CreateManager();
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI
                    + "/Shipay/login", contentString))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        throw new Exception("Desculpa , filial não tem permissão de uso da shipay !");
                    }
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ShipayApi>(responseBody);
                    // These are filled locally after deserialization, so every later call can read
                    // the proxy token and branch from this one object.
                    result.access_token_proxy = tokenApiProxy;
                    result.filial = Config.Get().Filial.Codigo;
                    //Log
                    var strRequest = JsonConvert.SerializeObject(jsonContent);
                    var strResponse = JsonConvert.SerializeObject(result);
                    data.AddLogShipay(strRequest, strResponse, codFilial, pedido, StatusLogShipay.Login, null);
                    return result;
                }
            }
        }

        /// <summary>
        /// Fetches the proxy token. The configuration checks run in order (Ativo, then EndPointAPI,
        /// then ChaveCliente), and the first failing check throws its message. The username is
        /// built from store settings and the password is the client key. Both the reply and any
        /// failure are logged with the password masked, and failures are rethrown.
        /// </summary>
        private static string GetTokenProxy(string pedido, string codFilial)
        {
            var data = Interface.CreateShipay();
            var _manager = Interface.CreateManager();
            if (!_manager.Config.Shipay.Ativo)
                throw new Exception("Para utilizar pagamento com carteira virtual necessário ativar a opção shipay ativa nas configuração do pos.");
            if (string.IsNullOrEmpty(_manager.Config.Shipay.EndPointAPI))
                throw new Exception("Para utilizar pagamento com carteira virtual necessário definir endereço do end-point nas propiedades extendida do Banco de dados .");
            if (string.IsNullOrEmpty(_manager.Config.Shipay.ChaveCliente))
                throw new Exception("Para utilizar pagamento com carteira virtual necessário definir a chave do cliente no painel de configuração do pos.");

            // The CNPJ loses dots, slashes and hyphens, then the parts are joined with the exact
            // spacing shown. For example, CNPJ 12.345.678/0001-90, branch 01 and terminal 3 start
            // the string as "12345678000190|01 | 3 | ", followed by IndicaProducao and two spaces.
            string userName = string.Format("{0}|{1} | {2} | {3}  ",
                _manager.Config.CNPJLoja?
                .Replace(".", string.Empty)?
                .Replace("/", string.Empty)?
                .Replace("-", string.Empty), codFilial, _manager.Config.Terminal, _manager.Config.Shipay.IndicaProducao);

            WebRequest request = WebRequest.Create(_manager.Config.Shipay.EndPointAPI + "/token");
            string postData = "grant_type=password&username=" + userName + "&password=" + _manager.Config.Shipay.ChaveCliente;
            // Only this masked copy reaches the log, so the client key is never stored with the
            // request.
            string postDataLog = "grant_type=password&username=" + userName + "&password=***";

            try
            {
                request.Method = "POST";
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                WebResponse response = request.GetResponse();
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                response.Close();
                //Log
                var strRequest = JsonConvert.SerializeObject(postDataLog);
                var strResponse = JsonConvert.SerializeObject(responseFromServer);
                data.AddLogShipay(strRequest, strResponse, codFilial, pedido, StatusLogShipay.TokenProxy, null);

                // The token is cut from the raw reply text rather than parsed: it keeps the text
                // before the last occurrence of the marker "," followed by t, then drops its first
                // 17 characters. If the marker is absent, LastIndexOf gives -1, Substring throws
                // ArgumentOutOfRangeException, and the catch logs and rethrows it.
                var strTokenApi = responseFromServer.Substring(0, responseFromServer.LastIndexOf("\",\"t"));
                strTokenApi = strTokenApi.Substring(17);
                return strTokenApi;
            }
            catch (Exception msg)
            {
                //Log
                var strRequest = JsonConvert.SerializeObject(postDataLog);
                var strResponse = JsonConvert.SerializeObject(msg.Message);
                data.AddLogShipay(strRequest, strResponse, codFilial, pedido, StatusLogShipay.TokenProxy, null);

                // Only this exact message text is replaced by the contract message. Any other
                // exception is rethrown unchanged, and the comparison depends on the wording of
                // the runtime's message.
                if (msg.Message== "O servidor remoto retornou um erro: (400) Solicitação Incorreta.")
                    throw new Exception("Desculpas ,Contrato fora de vigência  .");
                throw msg;
            }
        }
        /// <summary>
        /// Opens and immediately closes a read stream on url. It returns true when the open
        /// succeeds and false on any exception. WebClient throws for an error status such as 404 as
        /// well as for an unreachable host, so both give false.
        /// </summary>
        public static bool CheckForInternetConnection(string url)
        {
            try
            {
                using (var client = new WebClient())
                using (client.OpenRead(url))
                {
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Settles a payment left pending for the order. It returns nenhum with an empty Shipay
        /// when the feature is off, nothing is pending, or any exception occurs. It returns
        /// SemInternet with the pending record when the endpoint cannot be opened. Otherwise it
        /// logs in and queries the status: Pago closes the record and gives Efetivado, and any
        /// other status cancels the order and gives Estornado.
        /// </summary>
        public static async Task<Tuple<jalriren.entities.Shipay , StatusPayContingencia>> ResolvePayPendente(jalriren.entities.Pedido pedido)
        {
            try
            {
                var data = Interface.CreateShipay();
                var _manager = Interface.CreateManager();
                // UsaCalvoZaPay is an extra switch that only this method checks. The other methods
                // look at Ativo and EndPointAPI alone.
                if (!_manager.Config.Shipay.Ativo
                    || string.IsNullOrWhiteSpace(_manager.Config.Shipay.EndPointAPI) || !_manager.Config.UsaCalvoZaPay)
                    return Tuple.Create(new jalriren.entities.Shipay(), StatusPayContingencia.nenhum);
                var shipay = data.GetPaysPendente(pedido.Numero , pedido.Filial.Codigo);
                if (shipay == null) return Tuple.Create(new jalriren.entities.Shipay(), StatusPayContingencia.nenhum); ;
                // The pending record is returned only in this case, so a caller can keep it and
                // retry once a connection exists. The other outcomes return a blank Shipay.
                if (!CheckForInternetConnection(_manager.Config.Shipay.EndPointAPI)) return Tuple.Create(shipay, StatusPayContingencia.SemInternet);

                // Login failures here throw and land in the final catch, which turns them into
                // nenhum.
                string tokenApiProxy = GetTokenProxy(pedido.Numero, pedido.Filial.Codigo);
                var payResult = await GetTokenShipay(tokenApiProxy, pedido.Numero, pedido.Filial.Codigo);
                string userName = string.Format("{0}|{1} | {2}  | {3} ",
                          _manager.Config.CNPJLoja?
                          .Replace(".", string.Empty)?
                          .Replace("/", string.Empty)?
                          .Replace("-", string.Empty), pedido.Filial.Codigo, _manager.Config.Terminal, _manager.Config.Shipay.IndicaProducao);

                WebRequest request = WebRequest.Create(_manager.Config.Shipay.EndPointAPI + "/token");
                string postData = "grant_type=password&username=" + userName + "&password=" + _manager.Config.Shipay.ChaveCliente;
                var shipayResult = new ShipayResult()
                {
                    access_token = payResult.access_token,
                    access_token_proxy = payResult.access_token_proxy,
                    filial = pedido.Filial.Codigo,
                    order_id = shipay.OrderID,
                };

                string jsonContent = JsonConvert.SerializeObject(shipayResult);
                var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
                contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

                using (var client = new HttpClient())
                {
                    // This poll allows eight seconds, twice the limit in GetStatus. A timeout
                    // throws and ends in the catch as nenhum.
                    client.Timeout = (new TimeSpan(0, 0, 8));
                    client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                    using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay//GetStatusOrder", contentString))
                    {
                        string responseBody = await response.Content.ReadAsStringAsync();
                        var shipayResultApi = JsonConvert.DeserializeObject<ShipayResult>(responseBody);
                        if (shipayResultApi.status == ShipayStatusResult.Pago)
                        {
                            var strRequest = JsonConvert.SerializeObject(shipayResult);
                            var strResponse = JsonConvert.SerializeObject(shipayResultApi);
                            data.AddLogShipay(strRequest, strResponse, pedido.Filial.Codigo,
                                pedido.Numero, StatusLogShipay.IpFinanceiro, shipay.ID.ToString());
                            // Value and wallet come from the pending record, unlike GetStatus,
                            // which takes them from its caller.
                            data.CloseTransection(new jalriren.entities.Shipay()
                            {
                                CodigoFilialOrigem = pedido.Filial.Codigo,
                                Operador = pedido?.Operador?.Codigo ?? "",
                                OrderID = shipay.OrderID,
                                Pedido = pedido.Numero,
                                Status = StatusShipay.Pago,
                                ID = shipay.ID,
                                Valor = shipay.Valor,
                                Wallet = shipay.Wallet,
                                Terminal = pedido.Terminal
                            });
                            var pedidoAtualizado = Pedido.Get(pedido.Numero);
                            var manager = Interface.CreateManager();
                            manager.RecreateConfig();
                            manager.Pedido.ReOpenOrder(pedidoAtualizado.Numero, false);
                            manager.Payment.Parcels = pedidoAtualizado.Pagamentos.Count();
                            manager.Payment.SetParcels(pedidoAtualizado.CondicaoPagamento.Codigo);
                            manager.Payment.ParcTot = (double)pedidoAtualizado.Pago;
                            manager.Payment.CurrentParcel.Value = (double)pedidoAtualizado.Total - (double)pedidoAtualizado.Pago;
                            return Tuple.Create(new jalriren.entities.Shipay(), StatusPayContingencia.Efetivado); ;
                        }
                        // Any status other than Pago leads to Cancel, and Estornado is returned
                        // even when Cancel reports false.
                        var result = await Cancel(payResult, shipay.ID.ToString(),pedido, shipay.OrderID);
                        return Tuple.Create(new jalriren.entities.Shipay(), StatusPayContingencia.Estornado);;
                    }
                }
            }
            catch (Exception)
            {               
                // Every exception ends here, including login failures, timeouts and errors inside
                // Cancel, so a caller sees nenhum without learning which step failed.
                return Tuple.Create(new jalriren.entities.Shipay(), StatusPayContingencia.nenhum);
            }
        }

        #region  Metodos de Carteira       

        /// <summary>
        /// Fetches the proxy token like the overload above, but takes the branch from Config.Get()
        /// and writes no log. It returns an empty string instead of throwing when the configuration
        /// is incomplete or any step fails, including the token extraction by marker and offset.
        /// </summary>
        private static string GetTokenProxy()
        {
            var data = Interface.CreateShipay();
            var _manager = Interface.CreateManager();
            var _config = Config.Get();
            if (!_manager.Config.Shipay.Ativo || 
                string.IsNullOrEmpty(_manager.Config.Shipay.EndPointAPI) || 
                string.IsNullOrEmpty(_manager.Config.Shipay.ChaveCliente))
                return string.Empty;

            string userName = string.Format("{0}|{1} | {2} | {3}  ",
                  _manager.Config.CNPJLoja?
                  .Replace(".", string.Empty)?
                  .Replace("/", string.Empty)?
                  .Replace("-", string.Empty), _config.Filial.Codigo, _manager.Config.Terminal, _manager.Config.Shipay.IndicaProducao);

            WebRequest request = WebRequest.Create(_manager.Config.Shipay.EndPointAPI + "/token");
            string postData = "grant_type=password&username=" + userName + "&password=" + _manager.Config.Shipay.ChaveCliente;

            try
            {
                request.Method = "POST";
                byte[] byteArray = Encoding.UTF8.GetBytes(postData);
                request.ContentType = "application/x-www-form-urlencoded";
                request.ContentLength = byteArray.Length;
                Stream dataStream = request.GetRequestStream();
                dataStream.Write(byteArray, 0, byteArray.Length);
                dataStream.Close();
                WebResponse response = request.GetResponse();
                Console.WriteLine(((HttpWebResponse)response).StatusDescription);
                dataStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                reader.Close();
                dataStream.Close();
                response.Close();
                 
                var strRequest = JsonConvert.SerializeObject(postData);
                var strResponse = JsonConvert.SerializeObject(responseFromServer);

                var strTokenApi = responseFromServer.Substring(0, responseFromServer.LastIndexOf("\",\"t"));
                strTokenApi = strTokenApi.Substring(17);
                return strTokenApi;
            }
            catch (Exception )
            {                
                return string.Empty;
            }
        }

        /// <summary>
        /// Logs in with the proxy token and returns only access_token. A 401 answer gives an empty
        /// string, while network failures and unreadable bodies still throw.
        /// </summary>
        private static async Task<string> GetTokenShipay(string tokenApiProxy)
        {
            var data = Interface.CreateShipay();
            string jsonContent = JsonConvert.SerializeObject(new ShipayApi() { filial = Config.Get().Filial.Codigo });
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", tokenApiProxy);
                var _manager = Interface.CreateManager();
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay/login", contentString))
                {
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        return string.Empty;
                    }
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<ShipayApi>(responseBody);
                    return result.access_token;
                }
            }
        }

        /// <summary>
        /// Lists the available wallets. If either login step yields an empty token it returns an
        /// empty list without sending anything. The wallet request allows ten seconds, and timeouts
        /// or network failures propagate to the caller. An empty response body deserializes to null
        /// rather than an empty list.
        /// </summary>
        public static async Task<List<Wallet>> GetWallet()
        {
            string tokenProxy = GetTokenProxy();
            if (string.IsNullOrEmpty(tokenProxy)) return new List<Wallet>();
            string tokenShipay = await GetTokenShipay(tokenProxy);
            if (string.IsNullOrEmpty(tokenShipay)) return new List<Wallet>();
            var data = Interface.CreateShipay();
            var shipayResult = new ShipayResult()
            {
                access_token = tokenShipay,
                access_token_proxy = tokenProxy,
            };
            string jsonContent = JsonConvert.SerializeObject(shipayResult);
            var contentString = new StringContent(jsonContent, Encoding.UTF8, "application/json");
            contentString.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");
            var _manager = Interface.CreateManager();
            using (var client = new HttpClient())
            {
                client.Timeout = new TimeSpan(0, 0, 10);
                // Only the two tokens are sent, with no branch or order, so the list is whatever
                // the API returns for this login.
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", shipayResult.access_token_proxy);
                using (var response = await client.PostAsync(_manager.Config.Shipay.EndPointAPI + "/Shipay//GetWallet", contentString))
                {
                    string responseBody = await response.Content.ReadAsStringAsync();
                    var result = JsonConvert.DeserializeObject<List<Wallet>>(responseBody);
                    
                    return result;
                }
            }

        }

        #endregion
    }
}
