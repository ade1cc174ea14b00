/*
 * Talks to a loyalty HTTP API whose base address is read from the manager's Fidelidade
 * configuration. GetToken posts a password-grant form built from the store's CNPJ and the
 * configured client key, then cuts the access token out of the raw reply text by position. Every
 * other method sends a synchronous JSON POST with that token as a Bearer header, reads the whole
 * reply as a string and returns it. Only GetCliente deserializes the reply. The class keeps no
 * fields, so every call creates its own manager and request. GetInfo fetches a token only when
 * none is passed. EstornoCreditoCliente, SendCliente and GetCliente always fetch a fresh one,
 * while SetResgate, SetCreditoTroco and SetCredito use whatever token the caller supplies.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;
using uint16_t = System.IntPtr;
using char_ptr = System.IntPtr;
using resposta = System.IntPtr;
using System.Web;
using jalriren.entities.Fidelidade;

namespace jalriren.biz
{
    public static class Fidelidade
    {
        /// <summary>
        /// Returns the bearer token used by the other methods; each call makes a new round trip to
        /// the token endpoint.
        /// </summary>
        public static string GetToken()
        {
            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/token");
            request.Method = "POST";
            // Username is the store CNPJ with '.', '/' and '-' removed, e.g. "12.345.678/0001-90"
            // becomes "12345678000190". If CNPJLoja is null, the ?. chain yields null and the
            // concatenation leaves the username empty.
            String str = "grant_type=password&username=" + manager.Config.CNPJLoja?.Replace(".", string.Empty)?.Replace("/", string.Empty)?.Replace("-", string.Empty) + "&password=" + manager.Config.Fidelidade.ChaveCliente;
            byte[] byteArray = Encoding.UTF8.GetBytes(str);


            request.ContentType = "application/x-www-form-urlencoded";
            // ContentLength must equal the byte count of the UTF-8 body and be set before the
            // request stream is opened.
            request.ContentLength = byteArray.Length;
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            // For HttpWebRequest, a non-success HTTP status surfaces here as a WebException, so no
            // token text is parsed in that case.
            WebResponse response = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)response).StatusDescription);
            dataStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            response.Close();
            // Keeps the text before the last occurrence of `","t` and then drops its first 17
            // characters, so this depends on the exact field order and spacing of the reply.
            // Example: with the marker at index 40, the token is characters 17 through 39 (23
            // characters). If the marker is absent, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            string token = responseFromServer.Substring(0, responseFromServer.LastIndexOf("\",\"t"));
            token = token.Substring(17);
            return token;
        }

        /// <summary>
        /// Returns the raw balance JSON for a CPF. A null or empty token triggers a fresh GetToken
        /// call first.
        /// </summary>
        public static string GetInfo(string token, string cpf)
        {
            if (string.IsNullOrEmpty(token)) token = GetToken();

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/saldo/ObterSaldo");

            // Strips '.', '/' and '-' so that " 123.456.789-09" becomes " 123456789-09"-free
            // digits, i.e. " 12345678909". A null cpf stays null here and then throws
            // NullReferenceException at the Trim below.
            cpf = cpf?.Replace(".", string.Empty)?.Replace("/", string.Empty)?.Replace("-", string.Empty);


            request.Method = "POST";

            // Besides the Bearer header, the process's default Windows credentials are attached
            // and offered pre-emptively.
            request.UseDefaultCredentials = true;

            request.PreAuthenticate = true;

            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            request.Headers.Add("Authorization", "Bearer " + token);

            request.ContentType = "application/json; charset=utf-8";

            // The body is assembled by hand, e.g. {"cpf":"12345678909"}; the value is inserted
            // without JSON escaping.
            String str = "{\"cpf\":\"" + cpf.Trim() + "\"}";

            byte[] byteArray = Encoding.UTF8.GetBytes(str);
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
            return responseFromServer;

        }

        /// <summary>
        /// Registers a redemption against a CPF and returns the raw reply. The caller must supply a
        /// valid token, because none is fetched here.
        /// </summary>
        public static string SetResgate(string token, string cpf, string pedido, decimal valorResgate, decimal valorVenda)
        {

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/saldo/registrarresgate");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            // Anonymous-type property names become the JSON keys exactly as spelled, so casing and
            // names must match what the endpoint expects. The CPF is trimmed but, unlike in
            // GetInfo, not stripped of punctuation.
            var Data = new { cpf = cpf.Trim(), operacaodecaoId = pedido, valorResgate = valorResgate, valorVenda = valorVenda };
            string json = JsonConvert.SerializeObject(Data);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse resposta = request.GetResponse();
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);

            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();
            return responseFromServer;
        }

        /// <summary>
        /// Reverses the credit tied to an order (fiscal coupon) for this store, always with a
        /// freshly fetched token.
        /// </summary>
        public static string EstornoCreditoCliente(string Pedido)
        {
            string token = GetToken();

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/saldo/EstornarCreditoPedido");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            // ServicePointManager is process-wide, so disabling Expect: 100-continue here also
            // affects every later request in the process.
            System.Net.ServicePointManager.Expect100Continue = false;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";


            // The hand-built JSON pairs the order with the store code from configuration, e.g.
            // {"CupomFiscal":"123","CodigoFilial":"01"}.
            string json = "{\"CupomFiscal\":\"" + Pedido + "\",\"CodigoFilial\":\"" + manager.Config.CodLoja + "\"}";


            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse resposta = request.GetResponse();
            Console.WriteLine(((HttpWebResponse)resposta).StatusDescription);
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);
            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();
            return responseFromServer;

        }

        /// <summary>
        /// Posts a change-to-credit record and returns the raw reply, using the caller's token.
        /// </summary>
        public static string SetCreditoTroco(string token, string cpf, string pedido, decimal valorTroco, string mensagem)
        {

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/saldo/gerarcreditoparatroco");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            // The order number is sent twice, as PEDIDO and as ID_OPERACAO_DECAO, and the store
            // code comes from configuration rather than from a parameter.
            var Data = new { CPF = cpf.Trim(), VALOR_TROCO = valorTroco, CODIGO_LOJA = manager.Config.CodLoja, PEDIDO = pedido, ID_OPERACAO_DECAO = pedido, MENSAGEM = mensagem };
            string json = JsonConvert.SerializeObject(Data);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse resposta = request.GetResponse();
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);

            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();
            return responseFromServer;

        }

        /// <summary>
        /// Sends the same endpoint and the same payload shape as SetCreditoTroco.
        /// </summary>
        public static string SetCredito(string token, string cpf, string pedido, decimal valorTroco, string mensagem)
        {

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/saldo/gerarcreditoparatroco");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            var Data = new { CPF = cpf.Trim(), VALOR_TROCO = valorTroco, CODIGO_LOJA = manager.Config.CodLoja, PEDIDO = pedido, ID_OPERACAO_DECAO = pedido, MENSAGEM = mensagem };
            string json = JsonConvert.SerializeObject(Data);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse resposta = request.GetResponse();
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);

            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();
            return responseFromServer;

        }


        /// <summary>
        /// Maps a local customer to the loyalty customer shape, posts it with a fresh token and
        /// returns the raw reply.
        /// </summary>
        public static string SendCliente(jalriren.entities.Cliente cliente)
        {

            // The ?. accesses mean a missing address, city, state or phone leaves those fields
            // null instead of throwing. Pais is fixed to "BR", and a null PessoaFisica is sent as
            // true.
            jalriren.entities.Fidelidade.ClienteFidelidade Cliente = new jalriren.entities.Fidelidade.ClienteFidelidade
            {

                Aniversario = cliente.Aniversario,
                Bairro = cliente.Endereco?.Bairro,
                Cep = cliente.Endereco?.CEP,
                Cidade = cliente.Endereco?.Cidade?.Nome,
                ParticipaFidelidade = cliente.Fidelidade,
                Numero = cliente.Endereco?.Linha2,
                Telefone = cliente.Telefone?.Numero,
                ClienteVarejo = cliente.NomeCompleto,
                CodigoCliente = cliente.Codigo,
                CPF = cliente.CPF,
                Ddd = cliente.Telefone?.DDD,
                Email = cliente.Email,
                Endereco = cliente.Endereco?.Linha1,
                Pais = "BR",
                PfPj = cliente.PessoaFisica ?? true,
                Uf = cliente.Endereco?.Estado?.Sigla


            };



            // The token is requested only after the mapping above succeeds.
            string token = GetToken();

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/Cliente/SaveCliente");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            string json = JsonConvert.SerializeObject(Cliente);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse resposta = request.GetResponse();
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);

            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();

            return responseFromServer;

        }

        /// <summary>
        /// Fetches one loyalty customer by code and deserializes the reply into ClienteFidelidade.
        /// </summary>
        public static jalriren.entities.Fidelidade.ClienteFidelidade GetCliente(string codigocliente)
        {

            string token = GetToken();

            jalriren.data.IManager manager = Interface.CreateManager();

            WebRequest request = WebRequest.Create(manager.Config.Fidelidade.EndPointAPI + "/Cliente/GetCliente");
            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;
            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";

            // The body is a bare JSON string rather than an object, e.g. code 123 is sent as "123"
            // including the quotes.
            string Data = codigocliente;
            string json = JsonConvert.SerializeObject(Data);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            request.ContentLength = byteArray.Length;

            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse resposta = request.GetResponse();
            dataStream = resposta.GetResponseStream();
            StreamReader reader = new StreamReader(dataStream);

            string responseFromServer = reader.ReadToEnd();
            reader.Close();
            dataStream.Close();
            resposta.Close();

            return JsonConvert.DeserializeObject<jalriren.entities.Fidelidade.ClienteFidelidade>(responseFromServer);

        }

    }
}
