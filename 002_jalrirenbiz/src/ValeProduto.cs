/*
 * Talks to a remote gift-voucher service over HTTP POST and records the results locally. Each
 * public wrapper first fetches a fresh bearer token with GetToken, then hands it to an overload
 * that posts a JSON body to the configured endpoint and deserializes the reply into the voucher
 * entity. Card lookups and updates fall back to the local data layer when the remote call throws,
 * and a non-empty Mensagem in the result is raised as an exception. The order-saving methods loop
 * over voucher payments or voucher items, update each card, stamp branch, customer and order on
 * the result, and persist it through Save. Every request sets the process-wide
 * ServicePointManager.Expect100Continue flag to false.
 */
using jalriren.data;
using jalriren.entities;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace jalriren.biz
{
    /// <summary>
    /// Holds no fields, so no token is cached: every public operation starts with its own token
    /// request, one extra round trip each time.
    /// </summary>
    public static class ValeProduto
    {
    /// <summary>
    /// Sends a password grant with Config.CNPJLoja as the user name and the configured client key
    /// as the password, and returns only the access token text cut out of the reply.
    /// </summary>
    public static string GetToken()
        {
            // Process-wide switch: POST bodies are sent at once instead of waiting for a
            // 100-Continue reply, and it stays off for every later request in the application.
            ServicePointManager.Expect100Continue = false;
            IManager jalrirendata = Interface.CreateManager();
            var request = (HttpWebRequest)WebRequest.Create(jalrirendata.Config.ValeProduto.EndPointAPI + "/token");


            // Form body in application/x-www-form-urlencoded layout; the configured values are
            // appended exactly as they are stored.
            var postData = "grant_type=password";
            postData += "&username=" + jalrirendata.Config.CNPJLoja; //CNPJ
            postData += "&password=" + jalrirendata.Config.ValeProduto.ChaveCliente;
            var data = Encoding.UTF8.GetBytes(postData);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = data.Length;
            var stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            // GetResponse throws WebException for error status codes, and the wrappers call
            // GetToken outside their try blocks, so a failed login never reaches the local
            // fallback.
            var response = (HttpWebResponse)request.GetResponse();
            Console.WriteLine(response.StatusDescription);

            stream = response .GetResponseStream();
            var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            // The token is cut from the raw reply text instead of being parsed as JSON: everything
            // before the last occurrence of "\",\"t" is kept, then the first 17 characters are
            // dropped. If the marker is absent, LastIndexOf returns -1 and Substring throws
            // ArgumentOutOfRangeException.
            var token = result.Substring(0, result.LastIndexOf("\",\"t"));
            token = token.Substring(17);
            return token;

        }

    /// <summary>
    /// Remote lookup first, local lookup second: the local copy is used when the service throws or
    /// returns a card whose NumeroCartao is empty.
    /// </summary>
    public static jalriren.entities.ValeProduto ConsultarCartao(string identificador, string codigoCartao)
        {

            var token = GetToken();
            var result = new jalriren.entities.ValeProduto();
            try
            {
                result = ConsultarCartao(token, identificador, codigoCartao);

                if (string.IsNullOrEmpty(result.NumeroCartao))
                {
                    result = ConsultarCartaoLocal(token, identificador, codigoCartao);
                }
            }
            catch
            {
                result = ConsultarCartaoLocal(token, identificador, codigoCartao);
            }
            
            // A null result from whichever source answered becomes "card not found"; a message
            // from either source becomes the exception text.
            if(result == null) throw new Exception("Cartão não encontrado.");
            if (result.Mensagem != string.Empty && result.Mensagem != null) throw new Exception(result.Mensagem);

            return result;
        }
    public static jalriren.entities.ValeProduto ConsultarCartaoLocal(string token, string identificador, string codigoCartao)
        {
            IValeProduto jalrirendata = Interface.CreateValeProduto();
            var result = new jalriren.entities.ValeProduto();

            result = jalrirendata.ConsultarCartaoLocal(identificador, codigoCartao);
            return result;
        }
    /// <summary>
    /// Posts the lookup to the service's ConsultarCartao route; any error status throws, which
    /// makes the public overload switch to the local lookup.
    /// </summary>
    public static jalriren.entities.ValeProduto ConsultarCartao(string token, string identificador, string codigoCartao)
        {

            ServicePointManager.Expect100Continue = false;
            IManager jalrirendata = Interface.CreateManager();
            var request = (HttpWebRequest)WebRequest.Create(jalrirendata.Config.ValeProduto.EndPointAPI + "/ValeProduto/ConsultarCartao");

            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            // The current Windows user's network credentials are offered alongside the bearer
            // header; PreAuthenticate sends them on later requests to the same URI without waiting
            // for a challenge.
            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";
            // Parameter names cross over in the body: identificador goes out as chaveCartao and
            // codigoCartao as numeroCartao.
            var teste = new { numeroCartao = codigoCartao, chaveCartao = identificador };
            var postData = JsonConvert.SerializeObject(teste);

            var data = Encoding.UTF8.GetBytes(postData);
            request.ContentLength = data.Length;
            var stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            var response = (HttpWebResponse)request.GetResponse();
            Console.WriteLine(response.StatusDescription);

            stream = response.GetResponseStream();
            var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            // Newtonsoft matches reply properties to the entity case-insensitively, so a reply
            // without numeroCartao leaves NumeroCartao empty and triggers the local fallback.
            return JsonConvert.DeserializeObject<jalriren.entities.ValeProduto>(result);

        }
        /// <summary>
        /// No local fallback here: any token or HTTP error reaches the caller.
        /// </summary>
        public static List<jalriren.entities.ValeProduto> ConsultarCartoes(DateTime? inicio, DateTime? fim, string numeroCartao, string chaveCartao, string numeroCliente, string nomeCliente, string codigoFilial, bool? aberto)
        {

            var token = GetToken();
            var result = ConsultarCartoes(token, inicio, fim, numeroCartao, chaveCartao, numeroCliente, nomeCliente, codigoFilial, aberto );
            return result;
        }
        /// <summary>
        /// Refuses to reuse a card number that still has an open balance valid from today on.
        /// Example: a card with ValorEmAberto 50 and Vencimento tomorrow makes it throw; one with
        /// ValorEmAberto 0, or one that expired yesterday, passes.
        /// </summary>
        public static void VerificarUsoCartao(jalriren.entities.ValeProduto valeProduto)
        {
            if (valeProduto.NumeroCartao == null || valeProduto.NumeroCartao == string.Empty) throw new Exception("O número do cartão não foi preenchido");
            if (valeProduto.NumeroCartao.Length > 15) throw new Exception("O número do cartão não pode superar 15 caracteres");
            // Only the start date, card number and the open flag are set; every other filter goes
            // out as null.
            var result = ConsultarCartoes(DateTime.Today, null, valeProduto.NumeroCartao, null, null, null, null,true);
            result = result.Where(a => (a.Vencimento >= DateTime.Today && a.ValorEmAberto > 0)).ToList(); // retorna apenas vales com saldo e com vencimento igual ou maior hoje
            // Only the first matching card is reported, even when several qualify.
            if (result != null && result.Count > 0)
                throw new Exception(string.Format("O vale presente {0} já está em uso e possui {1} reais com vencimento para {2}", result.FirstOrDefault().NumeroCartao, result.FirstOrDefault()?.ValorEmAberto, result.FirstOrDefault()?.Vencimento.ToString("dd/MM/yyyy")));
        }
        public static List<jalriren.entities.ValeProduto> ConsultarCartoes(string token,DateTime? inicio, DateTime? fim, string numeroCartao, string chaveCartao, string numeroCliente, string nomeCliente, string codigoFilial, bool? aberto)
        {

            ServicePointManager.Expect100Continue = false;
            IManager jalrirendata = Interface.CreateManager();
            var request = (HttpWebRequest)WebRequest.Create(jalrirendata.Config.ValeProduto.EndPointAPI + "/ValeProduto/ConsultarCartoes");

            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";
            // Every filter is always sent; unset ones are written as JSON null under Newtonsoft's
            // default settings.
            var teste = new { inicio = inicio, fim = fim, numeroCartao = numeroCartao, nomeCliente = nomeCliente, numeroCliente = numeroCliente, codigoFilial = codigoFilial, chaveCartao = chaveCartao, aberto = aberto};
            var postData = JsonConvert.SerializeObject(teste);

            var data = Encoding.UTF8.GetBytes(postData);
            request.ContentLength = data.Length;
            var stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();
            var response = (HttpWebResponse)request.GetResponse();
            Console.WriteLine(response.StatusDescription);

            stream = response.GetResponseStream();
            var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            return JsonConvert.DeserializeObject<List<jalriren.entities.ValeProduto>>(result);

        }
        /// <summary>
        /// Overload for callers that give the card a new key; customer comes before branch here,
        /// and the call below reorders them for the token overload. Any remote failure falls back
        /// to AtualizarCartaoLocal, which receives only the current key, card number and amount.
        /// </summary>
        public static jalriren.entities.ValeProduto AtualizarCartao(string identificadorCartao, string novoIdentificadorCartao, string codigoCartao,decimal Valor, string codigoCliente, string nomeCliente, string codigoFilial)
        {
            IValeProduto jalrirendata = Interface.CreateValeProduto();
            var token = GetToken();
            var result = new jalriren.entities.ValeProduto();
            
            try
            {
                result = AtualizarCartao(token, identificadorCartao, novoIdentificadorCartao, codigoCartao, Valor, codigoFilial, codigoCliente, nomeCliente);
            }
            catch
            {
                result = jalrirendata.AtualizarCartaoLocal( identificadorCartao, codigoCartao, Valor);
            }            
            
            if (result.Mensagem != string.Empty && result.Mensagem != null) throw new Exception(result.Mensagem);
            return result;
        }

        /// <summary>
        /// Same flow but sends an empty new key; six-argument calls bind here, seven-argument ones
        /// bind to the overload above.
        /// </summary>
        public static jalriren.entities.ValeProduto AtualizarCartao(string indentificadorCartao, string codigoCartao, decimal Valor, string codigoFilial, string codigoCliente, string nomeCliente)
        {
            IValeProduto jalrirendata = Interface.CreateValeProduto();
            var token = GetToken();
            var result = new jalriren.entities.ValeProduto();
            
            try
            {
                result = AtualizarCartao(token, indentificadorCartao, "", codigoCartao, Valor, codigoFilial, codigoCliente, nomeCliente);
            }
            catch
            {
                result = jalrirendata.AtualizarCartaoLocal(indentificadorCartao, codigoCartao, Valor);
            }
            if (result.Mensagem != string.Empty && result.Mensagem != null) throw new Exception(result.Mensagem);
            return result;
        }
        /// <summary>
        /// One POST to the AtualizarCartao route with no fallback of its own; an error status
        /// throws WebException back to the wrapper.
        /// </summary>
        public static jalriren.entities.ValeProduto AtualizarCartao(string token, string indentificadorCartao, string novoIndentificadorCartao, string codigoCartao, decimal Valor, string codigoFilial, string codigoCliente, string nomeCliente)
        {

            ServicePointManager.Expect100Continue = false;
            jalriren.entities.ValeProduto result = new jalriren.entities.ValeProduto();
            IManager jalrirendata = Interface.CreateManager();
            var request = (HttpWebRequest)WebRequest.Create(jalrirendata.Config.ValeProduto.EndPointAPI + "/ValeProduto/AtualizarCartao");

            request.Method = "POST";

            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";
            // The same amount goes out as novoValor, valorInicial and valorDebitar, so selling a
            // 100.00 voucher sends 100.00 in all three and the service decides which one applies.
            var updateVale = new { numeroCartao = codigoCartao, chaveCartao = indentificadorCartao,
                novoNumeroCartao = novoIndentificadorCartao,
                novoValor = Valor, valorInicial = Valor, valorDebitar =
                Valor, nomeCliente = nomeCliente, numeroCliente = codigoCliente, numeroFilial = codigoFilial };

            var postData = JsonConvert.SerializeObject(updateVale);

            var data = Encoding.UTF8.GetBytes(postData);

            request.ContentLength = data.Length;
            var stream = request.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            var response = (HttpWebResponse)request.GetResponse();

            stream = response.GetResponseStream();
            var reader = new StreamReader(stream);
            var _result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            return JsonConvert.DeserializeObject<jalriren.entities.ValeProduto>(_result);

        }
        /// <summary>
        /// Returns the service's own true or false; a failed token or request throws instead of
        /// returning false.
        /// </summary>
        public static bool VerificarComunicacao()
        {

            var token = GetToken();
            var result = VerificarComunicacao(token);
            return result;
        }

        public static bool VerificarComunicacao(string token)
        {

            ServicePointManager.Expect100Continue = false;
            IManager jalrirendata = Interface.CreateManager();
            var request = (HttpWebRequest)WebRequest.Create(jalrirendata.Config.ValeProduto.EndPointAPI + "/ValeProduto/VerificarComunicacao");

            request.Method = "POST";
            request.UseDefaultCredentials = true;
            request.PreAuthenticate = true;
            request.Credentials = CredentialCache.DefaultNetworkCredentials;

            request.Headers.Add("Authorization", "Bearer " + token);
            request.ContentType = "application/json; charset=utf-8";
            // No body is written, so the POST carries only the headers.
            var stream = request.GetRequestStream();
            var response = (HttpWebResponse)request.GetResponse();
            Console.WriteLine(response.StatusDescription);

            stream = response.GetResponseStream();
            var reader = new StreamReader(stream);
            var result = reader.ReadToEnd();
            reader.Close();
            stream.Close();
            response.Close();

            // A reply that is not a JSON boolean makes DeserializeObject throw.
            return JsonConvert.DeserializeObject<bool>(result);
            
        }
        /// <summary>
        /// Persists through the data layer only; no remote call is made.
        /// </summary>
        public static void Save(jalriren.entities.ValeProduto valeProduto)
        {
            IValeProduto jalrirendata = Interface.CreateValeProduto();
            jalrirendata.Save(valeProduto);
        }
        /// <summary>
        /// Debits each voucher used to pay an order, then stores it locally under a key built from
        /// the order.
        /// </summary>
        public static void SavePedidoValePagamento(entities.Pedido pedido, List<Pagamento> pagamentos)
        {

            
            try
            {               
                if (pedido.ValorTotalOMNI > 0) return;
                //Verifica se há valor total do OMNI para que este processo não seja executado mais de uma vez.
                pagamentos = pagamentos.Where(a => a.Tipo.Codigo == "R").ToList();

                foreach (var pagamento in pagamentos)
                {

                    var valeProduto = new jalriren.entities.ValeProduto();
                    try
                    {
                        // Six arguments bind to the overload that sends an empty new key; the
                        // card's current key and number come from the payment's Titulo, and the
                        // paid amount is sent.
                        valeProduto = AtualizarCartao(pagamento.Titulo.Identificador, pagamento.Titulo.Numero, pagamento.Valor, pedido.Filial.Codigo, pedido.Cliente.Codigo, pedido.Cliente.Nome);
                    }
                    catch (Exception ex)
                    {
                        // The wrapper already absorbs remote errors, so what arrives here comes
                        // from GetToken, the local fallback or a Mensagem. The string match works
                        // only with the Portuguese framework text for a 404 WebException; under
                        // another UI language every error takes the generic branch.
                        if(ex.Message == "O servidor remoto retornou um erro: (404) Não Localizado.")
                        {
                            throw new Exception("Não é possível efetuar uma venda com vale presente no momento. O servidor está fora do ar"  );
                        }
                        else { throw new Exception("O serviço de vale presente retornou: " + ex.Message); ; }
                    }
                    valeProduto.Cliente = pedido.Cliente;
                    valeProduto.Filial = pedido.Filial;
                    // The chained assignment writes the same key to the saved voucher and back
                    // into the payment's Titulo. Example: branch "01", terminal "2", order 345
                    // gives "01-2345", with no separator between terminal and order number.
                    valeProduto.NovoIdentificador = pagamento.Titulo.Identificador = pedido.Filial.Codigo + "-" + pedido.Terminal + pedido.Numero;
                    Save(valeProduto);

                }
            }
            catch (Exception ex)
            {

                // Wraps the inner message again, so the final text is this prefix followed
                // directly by "O serviço de vale presente retornou: ..." with no space between
                // them.
                throw new Exception("Erro ao salvar o vale produto como forma de pagamento."+ ex.Message);
            }
        }
        /// <summary>
        /// Handles vouchers issued for a return: each negative voucher payment on the generated
        /// order is loaded onto its card and saved.
        /// </summary>
        public static void SavePedidoDevolucaoValeProduto(entities.Pedido pedidogerado)
        {

            var pagamentoVales = pedidogerado.Pagamentos.Where(a => a.Valor < 0 && a.Tipo.Codigo == "R");
            // One variable is reused; each pass replaces it with the service result, and the key
            // set at the top of the loop is the same for every voucher of the order.
            var valeProduto = new jalriren.entities.ValeProduto();
            foreach (var pagamento in pagamentoVales)
            {
                valeProduto.NovoIdentificador = pedidogerado.Filial.Codigo + "-" + pedidogerado.Terminal + pedidogerado.Numero;
                try
                {
                    // Seven arguments bind to the overload that sets a new key: an empty current
                    // key, the order-based new key, and the amount negated, so a -80.00 payment is
                    // sent as 80.00.
                    valeProduto = AtualizarCartao("", valeProduto.NovoIdentificador, pagamento.Titulo.Numero, pagamento.Valor * -1, pedidogerado.Cliente.Codigo, pedidogerado.Cliente.Nome, pedidogerado.Filial.Codigo);

                }
                catch (Exception ex)
                {
                    if (ex.Message == "O servidor remoto retornou um erro: (404) Não Localizado.")
                    {
                        throw new Exception("Não é possível efetuar uma venda com vale presente no momento. O servidor está fora do ar" );
                    }
                    else { throw new Exception("O serviço de vale presente retornou: "+ ex.Message); ; }
                }
                // Overwrites the branch and customer that the service returned with the order's
                // own values, and links the order number before saving.
                valeProduto.Filial = pedidogerado.Filial;
                valeProduto.Cliente = pedidogerado.Cliente;
                valeProduto.Pedido = pedidogerado.Numero;
                Save(valeProduto);
            }
        }
        /// <summary>
        /// Same flow for vouchers sold as order items: every item flagged ValeProduto has its card
        /// loaded with PrecoLiquido and is saved under the order's key.
        /// </summary>
        public static void SavePedidoValeProduto(entities.Pedido pedidogerado)
        {
            var relatorioPedidoVale = pedidogerado.Itens.Where(a => a.ValeProduto);
            var valeProduto = new jalriren.entities.ValeProduto();
            foreach (var item in relatorioPedidoVale)
            {
                valeProduto.NovoIdentificador = pedidogerado.Filial.Codigo + "-" + pedidogerado.Terminal + pedidogerado.Numero;
                try
                {
                   valeProduto = AtualizarCartao("", valeProduto.NovoIdentificador, item.NumeroCartao, item.PrecoLiquido, pedidogerado.Cliente.Codigo, pedidogerado.Cliente.Nome, pedidogerado.Filial.Codigo);

                }
                catch (Exception ex)
                {
                    if(ex.Message == "O servidor remoto retornou um erro: (404) Não Localizado.")
                    {
                        throw new Exception("Não é possível efetuar uma venda com vale presente no momento. O servidor está fora do ar"  );
                    }
                    else { throw new Exception("O serviço de vale presente retornou: " + ex.Message); ; }
                }
                valeProduto.Filial = pedidogerado.Filial;
                valeProduto.Cliente = pedidogerado.Cliente;
                valeProduto.Pedido = pedidogerado.Numero;
                Save(valeProduto);
            }
        }
    }
}
